using System.Collections.Generic;
using Xamarin.Forms;


namespace OMN3.ViewModels
{
    public class SettingsPanelViewModel : BaseViewModel
    {
        SettingsType selectedSetting;
        List<string> settings;


        public SettingsPanelViewModel()
        {
            SelectedSetting = SettingsType.Setting_Units;
            // The panel's own sections, in the order of their SettingsType values, which the
            // panel's picker index follows (index 0 is Units, 9 is Reset).
            settings = new List<string> { "Units", "Coordinates", "Editing", "Styles / Icons", "Waypoint Information", "Estimated Time", "Data", "My Subscriptions", "My Account", "Reset" };
        }

        public SettingsType SelectedSetting { get => selectedSetting; set => SetProperty(ref selectedSetting, value); }
        public List<string> Settings { get => settings; set => SetProperty(ref settings, value); }

        /// <summary>
        /// Captured once at construction, without a null check.
        /// </summary>
        public SettingsViewModel SettingsVM { get; } = App.SharedApp.SettingsVM;
    }
}
