/*
 * Lets the user choose how the GPS position marker is drawn and which criteria drive tracklog
 * points, by editing the shared settings view model that serves as the page's binding context. The
 * constructor sets the pickers from stored state. Their change handlers then add or remove
 * dependent table rows next to anchor rows, persist the tracklog choice in Preferences and refresh
 * the GPS service. Tapping a colour row pushes a reused colour picker page that writes the chosen
 * colour back into the view model. Every handler logs failures through LoggingHelper and throws
 * the exception it returns.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using OMN3.ViewModels;
using Xamarin.Essentials;
using OMN3Core.Interfaces;
using OMN3Core.Interfaces.CoreWindows;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GPSMarker : ContentPage
    {
        private readonly ColorPicker _CentreColorPickerPage = new ColorPicker();
        private readonly ColorPicker _RingColorPickerPage = new ColorPicker();
        /// <summary>
        /// The same settings instance held by the app, so changes made here are seen by any other
        /// code that reads App.SharedApp.SettingsVM.
        /// </summary>
        private readonly SettingsViewModel _settingsViewModel = (SettingsViewModel)App.SharedApp.SettingsVM;

        public GPSMarker()
        {
            try
            {
                InitializeComponent();

                BindingContext = _settingsViewModel;

                // Runs after InitializeComponent because it sets SelectedIndex on picker controls
                // that the XAML creates.
                UpdatePickers();

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
                LblReadMore.GestureRecognizers.Add(tapGestureRecognizer);

                BtnWhiteList.Clicked += BtnWhiteList_Clicked;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void PickerIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = (Picker)sender;

                // Index 0 means "use icon"; any other selection, including -1 when nothing is
                // selected, turns the icon off and falls back to the coloured centre and ring
                // rows.
                _settingsViewModel.GpsUseIcon = (picker.SelectedIndex == 0);

                ShowHideGpsIconUI();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void TracklogPickerIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = (Picker)sender;

                // Dependent rows are inserted directly below StkTracks. For example, if StkTracks
                // sits at position 3, rows go in at 4 and, for "both", at 5. The index is taken
                // before removals, which is fine because removed rows always sit after StkTracks.
                int index = TableView.Children.IndexOf(StkTracks) + 1;

                switch (picker.SelectedIndex)
                {
                    case 0:
                        if (TableView.Children.Contains(TimeCell))
                            TableView.Children.Remove(TimeCell);

                        if (!TableView.Children.Contains(DistanceCell))
                            TableView.Children.Insert(index, DistanceCell);

                        Preferences.Set("TracklogPickerIndex", 0);
                        break;
                    case 1:
                        if (TableView.Children.Contains(DistanceCell))
                            TableView.Children.Remove(DistanceCell);

                        if (!TableView.Children.Contains(TimeCell))
                            TableView.Children.Insert(index, TimeCell);

                        Preferences.Set("TracklogPickerIndex", 1);
                        break;
                    // Any index other than 0 or 1 shows both rows. If TimeCell is already at
                    // index, inserting DistanceCell there pushes it down one place, so the order
                    // distance, then time, holds.
                    default:
                        if (!TableView.Children.Contains(DistanceCell))
                            TableView.Children.Insert(index, DistanceCell);

                        if (!TableView.Children.Contains(TimeCell))
                            TableView.Children.Insert(index + 1, TimeCell);

                        // Stored as 2 even if the picker index was some other value, so
                        // UpdatePickers restores the "both" choice.
                        Preferences.Set("TracklogPickerIndex", 2);
                        break;
                }

                // The GPS service is told to reread its settings after every change so it picks up
                // the new tracklog mode.
                var gps = Startup.ServiceProvider.GetService<IGPSConnectionService>();
                gps.UpdateSettings();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void IconCellTapped(object sender, EventArgs e)
        {
            try
            {
                var IconManagerWindow = Startup.ServiceProvider.GetService<IIconManagerWindow>();
                IconManagerWindow.Show(SelectCommandEnum.GPSMarker);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void CentreColorCellTapped(object sender, EventArgs e)
        {
            try
            {
                _CentreColorPickerPage.CurrentColor = _settingsViewModel.GpsIconC;
                // The picker page is reused, so the ColorSelected delegate is reassigned rather
                // than added to, which stops earlier taps from also firing.
                _CentreColorPickerPage.ColorSelected = (s, a) => { _settingsViewModel.GpsIconC = a.CurrentColor; };
                NavigationPage.SetHasNavigationBar(_CentreColorPickerPage, false);
                Navigation.PushAsync(_CentreColorPickerPage);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void RingColorCellTapped(object sender, EventArgs e)
        {
            try
            {
                _RingColorPickerPage.CurrentColor = _settingsViewModel.GpsIconR;
                _RingColorPickerPage.ColorSelected = (s, a) => { _settingsViewModel.GpsIconR = a.CurrentColor; };
                NavigationPage.SetHasNavigationBar(_RingColorPickerPage, false);
                Navigation.PushAsync(_RingColorPickerPage);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void UpdatePickers()
        {
            try
            {
                if (_settingsViewModel.GpsUseIcon)
                    IconOptionPicker.SelectedIndex = 0;
                else
                    IconOptionPicker.SelectedIndex = 1;

                // -1 marks "never saved", so the choice is worked out from the view model's
                // current thresholds.
                int index = Preferences.Get("TracklogPickerIndex", -1); // stored as int because iOS/Android mismatch and also iOS Int32 not nullable

                if (index == -1)
                {
                    // default
                    index = 1; // time
                    // Worked cases: metres 10 and seconds 5 give 2 (both); metres 10 and seconds 0
                    // give 0 (distance); metres 0 gives 1 (time) whatever the seconds are.
                    if (_settingsViewModel.GpsMetres != 0 && _settingsViewModel.GpsSeconds != 0)
                        index = 2; 
                    else if (_settingsViewModel.GpsMetres != 0)
                        index = 0; // distance
                }

                TrkOptionPicker.SelectedIndex = index;

            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void ShowHideGpsIconUI()
        {
            try
            {
                // The anchor position is read before the update is queued to the main thread.
                // Dependent rows are placed right after StkGPSMarker, with the centre row at index
                // and the ring row at index + 1.
                var index = TableView.Children.IndexOf(StkGPSMarker) + 1;

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (_settingsViewModel.GpsUseIcon)
                    {
                        // The default icon's bytes are awaited before the rows change, so the icon
                        // row is inserted only after its image data has loaded.
                        await _settingsViewModel.DefaultGpsIcon.LoadBytes();

                        if (TableView.Children.Contains(CentreColorCell))
                            TableView.Children.Remove(CentreColorCell);

                        if (TableView.Children.Contains(RingColorCell))
                            TableView.Children.Remove(RingColorCell);

                        if (!TableView.Children.Contains(StkMarkerIcon))
                            TableView.Children.Insert(index, StkMarkerIcon);
                    }
                    else
                    {
                        if (!TableView.Children.Contains(CentreColorCell))
                            TableView.Children.Insert(index, CentreColorCell);

                        if (!TableView.Children.Contains(RingColorCell))
                            TableView.Children.Insert(index + 1, RingColorCell);

                        if (TableView.Children.Contains(StkMarkerIcon))
                            TableView.Children.Remove(StkMarkerIcon);
                    }


                });
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void BtnWhiteList_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The null-forgiving operator only silences the compiler warning; it does not
                // guard against a missing registration.
                Startup.ServiceProvider.GetService<IXFService>()!.OpenBatteryOptimizationSettings();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Opens the help article about tracklogs with straight sections in the device's
                // handler for web links.
                Device.OpenUri(new Uri("https://support.example/support/solutions/articles/13000063532-android-tracklogs-with-straight-sections"));
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
    }

}
