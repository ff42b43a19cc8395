/*
 * A Xamarin.Forms page that edits the shared view model's current waypoint style. A picker chooses
 * the style, and two reused ColorPicker pages set its text and background colours. Leaving the
 * page saves the style and closes the window. InitAsync must run after construction, because it
 * hooks the colour events, falls back to the first style and sets the binding context.
 */
using System;

using Xamarin.Forms;

using OMN3Core.Interfaces.CoreWindows;
using Xamarin.Forms.Xaml;
using OMN3.ViewModels;
using System.Threading.Tasks;

namespace OMN3.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WaypointStyle : ContentPage
	{
		public SMViewModel SMVM => Utils.StaticDataNew.SMViewModel;

		/// <summary>
		/// Both picker pages are built with this page and pushed again on each tap.
		/// </summary>
		readonly ColorPicker _BackgroundColorPickerPage = new ColorPicker();
		readonly ColorPicker _ColorPickerPage = new ColorPicker();

		public WaypointStyle()
		{
			InitializeComponent();
		}
		public async Task InitAsync()
		{
			_ColorPickerPage.ColorSelected += ColorSelected;
			_BackgroundColorPickerPage.ColorSelected += BackgroundColorSelected;
			// A missing style, or one with an empty name, falls back to WpStylesObs[0], so that
			// list must hold at least one entry here.
			if (SMVM.CurrentWpStyle == null || string.IsNullOrEmpty(SMVM.CurrentWpStyle.Name))
			{
				await SMVM.SetCurrentWpStyle(SMVM.WpStylesObs[0]);
			}
			StylePicker.SelectedItem = SMVM.CurrentWpStyle;
			BindingContext = this;
		}
		void ColorCellTapped(object sender, EventArgs e)
		{
			// Pass the current Page the current color
			_ColorPickerPage.CurrentColor = SMVM.TextColor;
			App.SharedApp.MainPage.Navigation.PushAsync(_ColorPickerPage, false);
		}
		void BackgroundColorCellTapped(object sender, EventArgs e)
		{
			// The tap does nothing while UseBackground is off.
			if (SMVM.UseBackground)
			{
				// Pass the current Page the current color
				_BackgroundColorPickerPage.CurrentColor = SMVM.BackgroundColor;
				App.SharedApp.MainPage.Navigation.PushAsync(_BackgroundColorPickerPage, false);
			}
		}
		void ColorSelected(object sender, ColorEventArgs e)
		{
			SMVM.TextColor = e.CurrentColor;
			ColorView.BackgroundColor = SMVM.TextColor;
			// Binds the swatch to SMVM.TextColor so it follows the view model's later changes, not
			// just this pick.
			ColorView.SetBinding(BackgroundColorProperty, new Binding("TextColor"));
			ColorView.BindingContext = SMVM;
		}
		void BackgroundColorSelected(object sender, ColorEventArgs e)
		{
			SMVM.BackgroundColor = e.CurrentColor;
			BgColorView.BackgroundColor = SMVM.BackgroundColor;
			BgColorView.SetBinding(BackgroundColorProperty, new Binding("BackgroundColor"));
			BgColorView.BindingContext = SMVM;
		}
		protected override bool OnBackButtonPressed()
		{
			// The save is not awaited; Close runs right after it starts. Returning true stops the
			// default back navigation.
			SMVM.SaveWpStyleAsync();
			Startup.ServiceProvider.GetService<ISMWpWindow>().Close();
			return true;
		}
		public void OnCancel(object sender, EventArgs e)
		{
			// Cancel takes the same save-and-close path as the back button.
			SMVM.SaveWpStyleAsync();
			Startup.ServiceProvider.GetService<ISMWpWindow>().Close();
		}

        async void StylePicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
			// SelectedIndex is -1 when nothing is selected; otherwise it is used directly as an
			// index into WpStylesObs.
			if (StylePicker.SelectedIndex >= 0)
			{
				await SMVM.SetCurrentWpStyle(SMVM.WpStylesObs[StylePicker.SelectedIndex]);
			}
		}
    }
}
