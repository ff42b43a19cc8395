/*
 * Lets the user choose distance and height units with two pickers, mapping index 0 to an inverted
 * imperial flag set and any other index to clear. The pickers start from StaticSettings, and later
 * choices are written either to StaticSettings or to the app-wide SettingsVM.
 */
using OMN3.Util;
using OMN3.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitSetting : ContentPage
    {
        SettingsPanelViewModel settingsPanelVM;


        public UnitSetting()
        {
            InitializeComponent();
            // For example, UnitsDistanceImperialInverted true selects index 0 and false selects
            // index 1.
            distancePicker.SelectedIndex = StaticSettings.UnitsDistanceImperialInverted ? 0 : 1;
            heightPicker.SelectedIndex = StaticSettings.UnitsHeightImperialInverted ? 0 : 1;
            // XAML bindings on this page resolve against the page's own properties, such as
            // SettingsPanelVM.
            BindingContext = this;
            
        }

        void HeightUnitIndexChanged(object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            StaticSettings.UnitsHeightImperialInverted = picker.SelectedIndex == 0;
        }

        /// <summary>
        /// Created on first access, then reused for later reads.
        /// </summary>
        public SettingsPanelViewModel SettingsPanelVM => settingsPanelVM ?? (settingsPanelVM = new SettingsPanelViewModel());

        void distancePicker_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            var picker = (Picker)sender;
            StaticSettings.UnitsDistanceImperialInverted = picker.SelectedIndex == 0;
        }

        void distancePicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            // Writes to the shared settings view model rather than to StaticSettings.
            App.SharedApp.SettingsVM.UnitsDistanceImperialInverted = picker.SelectedIndex == 0;
        }

        void heightPicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            App.SharedApp.SettingsVM.UnitsHeightImperialInverted = picker.SelectedIndex == 0;
        }
    }
}
