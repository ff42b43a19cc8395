/*
 * Lists every line style name from the style manager and, when one is tapped, passes it to the
 * shared menu view model for the route or a route segment, depending on the constructor option,
 * then closes this modal page.
 */
using OMN2.Map;
using OMN3.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LineStyles : ContentPage
	{
		readonly MenuViewModel _menuViewModel;
		/// <summary>
		/// Chooses which view model method ItemTapped calls; any other option value leaves the tap
		/// without effect and the page open.
		/// </summary>
		readonly RouteEditingLineStyleOption _option;
		readonly List<string> _styles;

		public LineStyles(RouteEditingLineStyleOption option)
		{
			InitializeComponent();
			_option = option;
			_styles = LineStylesList;
			_menuViewModel = App.SharedApp.MenuVM;
			BindingContext = _menuViewModel;
			listView.ItemsSource = _styles;
		}

		List<string> LineStylesList
		{
			get
			{
				List<string> segmentStylesArray = GPXManager.GetLineStylesOnSelections(false);
				List<string> possibleSegmentStylesArray = new List<string>();
				foreach (KeyValuePair<string, OMN2.Models.LineStyle> style in OMN2.Models.MelvatraStyleManager.LineStyles)
				{
					possibleSegmentStylesArray.Add(style.Value.Name);
				}
				return possibleSegmentStylesArray;
			}
		}

		void ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var item = (string)e.Item;
			switch (_option)
			{
				case RouteEditingLineStyleOption.LineStyle:
					_menuViewModel.ChangeRouteLineStyle(item);
					Close();
					break;

				case RouteEditingLineStyleOption.SegmentStyle:
					_menuViewModel.ChangeRouteSegmentLineStyle(item);
					Close();
					break;
			}
		}

		public void OnCancel(object sender, EventArgs e)
		{
			Close();
		}

		public void Close()
		{
			// The null-conditional skips the pop when the page has no navigation.
			Navigation?.PopModalAsync();
		}
	}
}
