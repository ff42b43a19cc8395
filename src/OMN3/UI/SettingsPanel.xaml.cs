/*
 * Shows one settings section at a time inside the page's StkContainer. The picker handler turns
 * the chosen row into a SettingsType on the view model and calls Refresh, which empties the
 * container and adds the Content of a new page built for that type. UpdateUI goes the other way,
 * moving the picker to the view model's current setting. A counter shared by Refresh calls lets a
 * slow asynchronous build be dropped once a later selection has replaced it.
 */
using System;
using OMN3.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    public partial class SettingsPanel : ContentPage
    {
        /// <summary>
        /// Each of these fields keeps the latest page built for its section; only its Content is
        /// shown, and choosing the same section again replaces the instance.
        /// </summary>
        private AccountSetting accountSettings;
        private CoordinatesSetting coordinatesSettings;
        private DataSettings dataSettings;
        private EditingSettings editingSettings;
        private EstimatedTime estimatedTime;
        private IconStylesSettings iconStylesSettings;
        private UnitSetting unitSettings;
        private readonly SettingsPanelViewModel viewModel;
        private WaypointInfoSettings waypointInfoSettings;
        Reset resetSettings;
        Subscription subscriptionSettings;
        /// <summary>
        /// Raised by each Refresh call; a call whose captured value no longer matches has been
        /// superseded.
        /// </summary>
        private int refreshVersion;


        public SettingsPanel()
        {
            // Must run before Refresh, which uses StkContainer from the XAML.
            InitializeComponent();
            // Created before Refresh because Refresh reads SelectedSetting to pick the first
            // panel.
            viewModel = new SettingsPanelViewModel();
            Refresh();
        }

        public SettingsPanelViewModel GetViewModel()
        {
            return viewModel;
        }


        public void UpdateUI()
        {
            // Subtracting 1 matches the handler's mapping only if each setting's numeric value is
            // its picker row plus one, e.g. a value of 4 selects row 3, Setting_Styles_Icons. A
            // changed index raises SelectedIndexChanged and so rebuilds the panel.
            PickerSettings.SelectedIndex = (int)viewModel.SelectedSetting - 1;
        }

        /// <summary>
        /// Called without await from the constructor and the picker handler, so a second selection
        /// can start while an earlier call is still awaiting; only the latest call adds a panel.
        /// </summary>
        async System.Threading.Tasks.Task Refresh()
        {
            // Captured before any await so it identifies this call.
            int version = ++refreshVersion;
            // Cleared at once, even before an async build finishes, so only the latest call's
            // panel ends up shown.
            StkContainer.Children.Clear();

                    switch (viewModel.SelectedSetting)
                    {
                        case SettingsType.Setting_Units:
                            unitSettings = new UnitSetting();
                            StkContainer.Children.Add(unitSettings.Content);
                            break;
            case SettingsType.Setting_Coordinates:
                coordinatesSettings = new CoordinatesSetting();
                StkContainer.Children.Add(coordinatesSettings.Content);
                break;
            case SettingsType.Setting_Editing:
                            editingSettings = new EditingSettings();
                StkContainer.Children.Add(editingSettings.Content);
                break;
            case SettingsType.Setting_Styles_Icons:
                            var createdIconStyles = await IconStylesSettings.CreateAsync();
                            // Example: choosing icon styles starts call 1, which awaits; choosing
                            // units then runs call 2, which clears and adds the units panel. When
                            // call 1 resumes, 1 differs from 2, so its page is dropped and the
                            // units panel stays. The other sections build synchronously and need
                            // no check.
                            if (version != refreshVersion)
                                break;
                            iconStylesSettings = createdIconStyles;
                StkContainer.Children.Add(iconStylesSettings.Content);
                break;
            case SettingsType.Setting_Waypoint_Info:
                            waypointInfoSettings = new WaypointInfoSettings();
                StkContainer.Children.Add(waypointInfoSettings.Content);
                break;
            case SettingsType.Setting_Estimated_Time:
                            estimatedTime = new EstimatedTime();
                StkContainer.Children.Add(estimatedTime.Content);
                break;
                        case SettingsType.Setting_Data:
                            dataSettings = new DataSettings();
                            StkContainer.Children.Add(dataSettings.Content);
                            break;
                case SettingsType.Setting_My_Subscriptions:
                    subscriptionSettings = new Subscription();
                    StkContainer.Children.Add(subscriptionSettings.Content);
                    break;
            case SettingsType.Setting_My_Account:
                    accountSettings = new AccountSetting();
                    StkContainer.Children.Add(accountSettings.Content);
                    break;
            case SettingsType.Setting_Reset:
                    resetSettings = new Reset();
                    StkContainer.Children.Add(resetSettings.Content);
                    break;
            }
        }

        void PickerSettings_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker table = sender as Picker;
            // An index outside 0 to 9, such as -1 with nothing chosen, leaves SelectedSetting as
            // it was.
            switch (table.SelectedIndex)
            {
                case 0:
                    viewModel.SelectedSetting = SettingsType.Setting_Units;
                    break;
                case 1:
                    viewModel.SelectedSetting = SettingsType.Setting_Coordinates;
                    break;
                case 2:
                    viewModel.SelectedSetting = SettingsType.Setting_Editing;
                    break;
                case 3:
                    viewModel.SelectedSetting = SettingsType.Setting_Styles_Icons;
                    break;
                case 4:
                    viewModel.SelectedSetting = SettingsType.Setting_Waypoint_Info;
                    break;
                case 5:
                    viewModel.SelectedSetting = SettingsType.Setting_Estimated_Time;
                    break;
                case 6:
                    viewModel.SelectedSetting = SettingsType.Setting_Data;
                    break;
                case 7:
                    viewModel.SelectedSetting = SettingsType.Setting_My_Subscriptions;
                    break;
                case 8:
                    viewModel.SelectedSetting = SettingsType.Setting_My_Account;
                    break;
                case 9:
                    viewModel.SelectedSetting = SettingsType.Setting_Reset;
                    break;
            }
            // Runs for every index, so an unmatched one rebuilds the current section.
            Refresh();
        }
    }
}
