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
            // Assigned before the list exists, and the list is filled once; later changes to
            // SettingsVM.Items are not copied in.
            SelectedSetting = SettingsType.Setting_Units;
            settings = new List<string>();
            // The null-conditional chain makes the comparison false when App, SettingsVM or Items
            // is null, leaving the list empty.
            for (int i = 0; i < App.SharedApp?.SettingsVM?.Items?.Length; i++)
            {
                settings.Add(App.SharedApp.SettingsVM.Items[i]);
            }
        }

        public SettingsType SelectedSetting { get => selectedSetting; set => SetProperty(ref selectedSetting, value); }
        public List<string> Settings { get => settings; set => SetProperty(ref settings, value); }

        /// <summary>
        /// Captured once at construction, and without a null check, unlike the loop above.
        /// </summary>
        public SettingsViewModel SettingsVM { get; } = App.SharedApp.SettingsVM;
    }
}
