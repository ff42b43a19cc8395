/*
 * A Xamarin.Forms page whose cancel handler pops the page off the navigation stack with animation.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AreaMapDownlaod : ContentPage
	{
		public AreaMapDownlaod ()
		{
			// Builds the page from its XAML, compiled at build time.
			InitializeComponent ();
		}

		void DownloadClicked(object sender, EventArgs e)
		{
		}

		void CancelClicked(object sender, EventArgs e)
		{
			// close the page
			Navigation.PopAsync(true);
		}
	}
}
