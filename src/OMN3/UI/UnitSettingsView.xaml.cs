/*
 * Keeps two pickers in step with StaticSettings flags, with index 0 meaning true: the constructor
 * reads both flags, and the handlers write the height flag on each index change and the distance
 * flag only when its picker loses focus.
 */
using System;
using OMN3.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnitSettingsView : ContentView
	{
		public UnitSettingsView()
		{
			InitializeComponent();

			distancePicker.SelectedIndex = StaticSettings.UnitsDistanceImperialInverted ? 0 : 1;
			heightPicker.SelectedIndex = StaticSettings.UnitsHeightImperialInverted ? 0 : 1;
				
		}

		void HeightUnitIndexChanged(object sender, EventArgs e)
		{

			Picker picker = (Picker)sender;

			StaticSettings.UnitsHeightImperialInverted = picker.SelectedIndex == 0;
		}

		void distancePicker_Unfocused(object sender, FocusEventArgs e)
		{
			Picker picker = (Picker)sender;

			StaticSettings.UnitsDistanceImperialInverted = picker.SelectedIndex == 0;
		}
	}
}
