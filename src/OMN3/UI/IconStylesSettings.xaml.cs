/*
 * A settings page where the user picks the default icon and line styles for waypoints, routepoints
 * and trackpoints. CreateAsync builds the page, fills each picker with style names from
 * SettingsVM's collections, loads any default icon images and preselects each picker by the
 * current default's name. When a picker's selection changes, its index is used to look up the
 * matching object in the same collection and store it back on SettingsVM, so picker item order
 * must stay aligned with collection order. Tapping an icon cell records the selection mode and
 * return panel in static state, then opens the icon manager window.
 */
using Forms9Patch;

using OMN2.Models;

using OMN3.Services;
using OMN3.Utils;
using OMN3.ViewModels;

using OMN3Core.Interfaces.CoreWindows;

using Syncfusion.XForms.ComboBox;

using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static OMN3.MarkerImageMaker;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconStylesSettings : ContentPage
    {
        /// <summary>
        /// Shared app-wide view model; the null-forgiving operator assumes the app has created it
        /// before this page is built.
        /// </summary>
        public SettingsViewModel SettingsVM { get; } = App.SharedApp.SettingsVM!;

        SettingsPanelViewModel? settingsPanelVM;
        /// <summary>
        /// Created on first read and reused on every later read.
        /// </summary>
        public SettingsPanelViewModel SettingsPanelVM
        {
            get
            {
                if (settingsPanelVM is null)
                {
                    settingsPanelVM = new SettingsPanelViewModel();
                }

                return settingsPanelVM;
            }
        }

        /// <summary>
        /// Private so callers must go through CreateAsync, which fills and preselects the pickers.
        /// Setting BindingContext to the page itself lets the XAML bind to SettingsVM and
        /// SettingsPanelVM.
        /// </summary>
        private IconStylesSettings()
        {
            InitializeComponent();
            BindingContext = this;
        }

        public static async Task<IconStylesSettings> CreateAsync()
        {
            IconStylesSettings iconStylesSettings = new IconStylesSettings();

            // The three icon pickers all list WpStylesObs names and the two line pickers list
            // LineStylesObs names, in collection order, which the index handlers below depend on.
            iconStylesSettings.FillIconStylePicker(iconStylesSettings.wpStylePicker);
            iconStylesSettings.FillIconStylePicker(iconStylesSettings.rtptPicker);
            iconStylesSettings.FillIconStylePicker(iconStylesSettings.tkptPicker);

            iconStylesSettings.FillLineStylePicker(iconStylesSettings.rtptLinePicker);
            iconStylesSettings.FillLineStylePicker(iconStylesSettings.tkptLinePicker);

            // Each default icon loads its bytes only when it is set, one after another, before the
            // page is returned.
            if (iconStylesSettings.SettingsVM.DefaultWpIcon is not null)
            {
                await iconStylesSettings.SettingsVM.DefaultWpIcon.LoadBytes();
            }

            if (iconStylesSettings.SettingsVM.DefaultRtIcon is not null)
            {
                await iconStylesSettings.SettingsVM.DefaultRtIcon.LoadBytes();
            }

            if (iconStylesSettings.SettingsVM.DefaultTkIcon is not null)
            {
                await iconStylesSettings.SettingsVM.DefaultTkIcon.LoadBytes();
            }

            // Preselection matches by name; the null-forgiving operators assume every default
            // style is already set.
            iconStylesSettings.wpStylePicker.SelectedItem = iconStylesSettings.SettingsVM.DefaultWpIconStyle!.Name;
            iconStylesSettings.rtptPicker.SelectedItem = iconStylesSettings.SettingsVM.DefaultRtPtIconStyle!.Name;

            iconStylesSettings.rtptLinePicker.SelectedItem = iconStylesSettings.SettingsVM.DefaultRtLineStyle!.Name;

            iconStylesSettings.tkptPicker.SelectedItem = iconStylesSettings.SettingsVM.DefaultTkIconStyle!.Name;

            iconStylesSettings.tkptLinePicker.SelectedItem = iconStylesSettings.SettingsVM.DefaultTkLineStyle!.Name;

            return iconStylesSettings;
        }

        /// <summary>
        /// Refreshes the view model each time the page is shown, after the base handling.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            await SettingsVM.Refresh();
        }

        private void WpIconCellTapped(object sender, EventArgs e)
        {
            // Static mode and previous panel are set before Show, so the icon manager knows which
            // default it is choosing and which panel to return to.
            StaticDataNew.SelectedIconManagerMode = SelectCommandEnum.DefaultWaypointIcon;
            StaticDataNew.PreviousPanel = PanelType.PANEL_PREFERENCES;
            Startup.ServiceProvider.GetService<IIconManagerWindow>().Show(SelectCommandEnum.DefaultWaypointIcon);

        }
        private void RtptIconCellTapped(object sender, EventArgs e)
        {
            // When the no-icon switch is on, tapping the cell does nothing.
            if (!SwRtIcon.IsToggled)
            {
                StaticDataNew.SelectedIconManagerMode = SelectCommandEnum.DefaultRoutepointIcon;
                StaticDataNew.PreviousPanel = PanelType.PANEL_PREFERENCES;
                Startup.ServiceProvider.GetService<IIconManagerWindow>().Show(SelectCommandEnum.DefaultRoutepointIcon);
            }
        }

        private void TkptIconCellTapped(object sender, EventArgs e)
        {
            if (!SwTkIcon.IsToggled)
            {
                StaticDataNew.SelectedIconManagerMode = SelectCommandEnum.DefaultTrackpointIcon;
                StaticDataNew.PreviousPanel = PanelType.PANEL_PREFERENCES;
                Startup.ServiceProvider.GetService<IIconManagerWindow>().Show(SelectCommandEnum.DefaultTrackpointIcon);
            }
        }

        private async void RtptNoIconToggled(object sender, ToggledEventArgs e)
        {
            // Reads the switch's own state rather than the event's value and passes it to the view
            // model.
            await SettingsVM.SetDefaultRoutepointIconCheckBoxValue(SwRtIcon.IsToggled);
        }

        private async void TkptNoIconToggled(object sender, ToggledEventArgs e)
        {
            await SettingsVM.SetDefaultTrackpointIconCheckBoxValue(SwTkIcon.IsToggled);
        }

        /// <summary>
        /// Clamps the distance when the field loses focus: blank or unparseable text is left
        /// unchanged. For example, "0.05" becomes "0.1", "250" becomes "100" and "5" is kept.
        /// Parsing uses the current culture.
        /// </summary>
        private void TxtDistanceUnfocussed(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtDistance.Text))
            {
                return;
            }

            if (!double.TryParse(TxtDistance.Text, out double distance))
            {
                return;
            }

            if (distance < 0.1)
            {
                TxtDistance.Text = "0.1";
            }
            else if (distance > 100)
            {
                TxtDistance.Text = "100";
            }
        }

        /// <summary>
        /// Every property change is passed on to UpdateUI.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateUI();
        }

        private void FillIconStylePicker(Picker picker)
        {
            foreach (WpStyle wps in SettingsVM.WpStylesObs)
            {
                picker.Items.Add(wps.Name!);
            }
        }

        private void FillLineStylePicker(Picker picker)
        {
            foreach (OMN2.Models.LineStyle ls in SettingsVM.LineStylesObs)
            {
                picker.Items.Add(ls.Name!);
            }
        }

        private void UpdateUI()
        {
        }

        private void wpStylePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The picker index maps straight into WpStylesObs because the picker was filled from
            // that list in the same order.
            SettingsVM.DefaultWpIconStyle = SettingsVM.WpStylesObs[wpStylePicker.SelectedIndex];
        }
   
        
        private void rtptPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The routepoint icon picker uses the same waypoint style list as the waypoint picker.
            SettingsVM.DefaultRtPtIconStyle = SettingsVM.WpStylesObs[rtptPicker.SelectedIndex];
        }

        private void rtptLinePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The line picker index maps into LineStylesObs, the list FillLineStylePicker read
            // from.
            SettingsVM.DefaultRtLineStyle = SettingsVM.LineStylesObs[rtptLinePicker.SelectedIndex];
        }

        private void tkptPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The trackpoint icon picker also indexes WpStylesObs.
            SettingsVM.DefaultTkIconStyle = SettingsVM.WpStylesObs[tkptPicker.SelectedIndex];
        }

        private void tkptLinePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Maps the trackpoint line picker's index into LineStylesObs.
            SettingsVM.DefaultTkLineStyle = SettingsVM.LineStylesObs[tkptLinePicker.SelectedIndex];
        }

    }
}
