/*
 * Runs the main map screen. Init readies the map control, makes the page its own binding context,
 * calls Refresh and then checks stored subscription tokens. Refresh subscribes the page to the
 * statistics, geolocation, stats and settings view models, so their property changes flow into the
 * stats bar, the stats label, the GPS button image and the compass bindings. The menu action sheet
 * dispatches on the chosen item's text to pushed pages, tracklog commands, screen locking and edit
 * mode. While the screen is locked, touching the map shows a message that a one-shot timer hides
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using OMN3.Controls;
using OMN3.Util;
using OMN3.Utils;
using OMN3.ViewModels;
using OMN2.Map;
using OMN2.ViewModels;
using OMN3.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Timers;
using omn3Functions.Shared.Suppot.Utils;
using System.ComponentModel;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials;
using Application = Xamarin.Forms.Application;

namespace OMN3
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class MainMapPage : ContentPage
    {
        /// <summary>
        /// Holds the page pushed by the "Maps at Current Location" menu item; each selection of
        /// that item replaces it with a new instance.
        /// </summary>
        private GotoMap _GotoMapPage = null;
        /// <summary>
        /// Picker created fresh on each stats slot tap; its ItemSelected event is routed to
        /// ItemSelected below.
        /// </summary>
        private SelectItemPage _selectItemPage = null;
        private double _CompassDirection;
        /// <summary>
        /// Interval is 3000 ms. LockedMapTouched sets AutoReset to false, so each start fires
        /// Elapsed once. Its Elapsed handler is attached in Refresh.
        /// </summary>
        private readonly Timer _timer = new Timer(3000);

        public MainMapPage()
        {
            InitializeComponent();
        }

        public async Task Init()
        {
            // Awaited first, so the map control is initialised before the handlers and stats bar
            // below are set up.
            await mapControl.Init();

            ShowAlertCommand = new Command(ShowContextMenu);

            // The page is its own binding context, so bindings resolve against its properties.
            // This is why the CompassDirection setter raises change notifications.
            BindingContext = this;

            await Refresh();

            // Runs after Refresh, so any token alert appears over an already populated page.
            await CheckForDemoUser();
        }

        public async Task Refresh()
        {
            // The Start and End events bracket the method. Any exception is reported as an
            // analytics event and swallowed, so every step after the failing one is skipped. For
            // example, if GetItemStatsString throws, the spacer visibility, the locked-map handler
            // and the timer handler are never attached.
            Analytics.TrackEvent("MainMapPage->MainMapPage : Start");

            try
            {
                // Resolved from the dependency injection container. Its property changes re-run
                // the stats label logic in StatisticsViewModel_PropertyChanged.
                OMN2.ViewModels.StatisticsViewModel stats = ServiceProviderServiceExtensions.GetService<OMN2.ViewModels.StatisticsViewModel>(Startup.ServiceProvider);
                stats.PropertyChanged += StatisticsViewModel_PropertyChanged;
                
                App.SharedApp.GeolocationVM.PropertyChanged += GeolocationVMPropertyChanged;

                StatsViewModel.SharedVM.PropertyChanged += StatsVMPropertyChanged;

                App.SharedApp.SettingsVM.PropertyChanged += SettingsVM_PropertyChanged;

                statsView.StandardRows = App.SharedApp.SettingsVM.StandardStatsBarRows;
                statsView.ExtendedRows = App.SharedApp.SettingsVM.ExtendedStatsBarRows;

                // Slots are added in StatsItems order, and ItemSelected relies on this by using
                // one index for both the list and the view. Each slot starts with a single space
                // as its value until StatsVMPropertyChanged supplies a reading.
                foreach (string item in StaticSettings.StatsItems)
                {
                    statsView.Add(item, " ");
                }

                statsView.StandardRows = App.SharedApp.SettingsVM.StandardStatsBarRows;
                statsView.ExtendedRows = App.SharedApp.SettingsVM.ExtendedStatsBarRows;

                ((StatsView)statsView).PropertyChanged += StatsView_PropertyChanged;

                // Restores the saved state. These assignments come after the
                // StatsView_PropertyChanged subscription, so any change events they raise write
                // the same values back to StaticSettings. The stored int is cast straight to
                // StatsViewStyle.
                statsView.Minimized = StaticSettings.StatsViewMinimized;
                statsView.ViewStyle = (StatsViewStyle)StaticSettings.StatsViewState;

                LblStats.Text = await stats.GetItemStatsString();
                // The Trim makes text that is only whitespace count as empty, so the label stays
                // hidden. A null string would throw here and be caught below.
                LblStats.IsVisible = !LblStats.Text.Trim().Equals("");
                // Places the label 100 units above the bottom of LayoutRoot. For example, a root
                // height of 800 and a label height of 40 give a TranslationY of 660.
                LblStats.TranslationY = LayoutRoot.Height - LblStats.Height - 100;

                // The top spacer is shown only when one of the three device flags in Utils.Utils
                // is set.
                emptyTopView.IsVisible = Utils.Utils.IsIPhoneX || Utils.Utils.IsIPhoneMAX || Utils.Utils.IsIPhoneXR;

                // If the map does not exist yet, no locked-touch handler is attached, and the lock
                // message never appears on touch.
                if (StaticDataNew.Map != null)
                {
                    StaticDataNew.Map.LockedMapTouched += LockedMapTouched;
                }

                BindingContext = this;

                _timer.Elapsed += TimerElapsed;
            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MainMapPage->MainMapPage : Excepton " + exc.Message);
            }

            Analytics.TrackEvent("MainMapPage->MainMapPage : End");
        }

        /// <summary>
        /// When no GPX data is loaded (null or empty), the statistics are reset with Set and the
        /// stats view model pushes fresh values through UpdateUI. Errors here go to LoggingHelper
        /// rather than to analytics.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                if (GPXManager.GPXS == null || GPXManager.GPXS.Count == 0)
                {
                    OMN2.ViewModels.StatisticsViewModel stats = ServiceProviderServiceExtensions.GetService<OMN2.ViewModels.StatisticsViewModel>(Startup.ServiceProvider);
                    stats.Set();
                    StatsViewModel.SharedVM.UpdateUI();
                }

                statsView?.Redraw();

                // Called on every appearance, so tracklog status changes made while another page
                // was on top are reflected when this page returns.
                App.SharedApp.GeolocationVM.GpsConnectionServiceOnRecordingTracklogStatusChanged();

            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(exc);
            }
        }

        /// <summary>
        /// Acts only when StaticSettings.UserId equals 1. It reads three stored subscription tokens
        /// from Preferences; a missing key reads as an empty string. If any token equals the fixed
        /// marker string, a one-button alert asks the user to reset, sign in and restore purchases.
        /// </summary>
        protected async Task CheckForDemoUser()
        {
            if(StaticSettings.UserId == 1)
            {
                string onSubPremiumToken = Preferences.Get(ViewModels.BaseViewModel.KEY_SUB_TOK_OSPREMIUM, "");
                string onSubPremimumPlusToken = Preferences.Get(ViewModels.BaseViewModel.KEY_SUB_TOK_OSPREMIUM_PLUS, "");
                string onSubPremimumPlusOVMLCToken = Preferences.Get(ViewModels.BaseViewModel.KEY_SUB_TOK_OSPREMIUM_PLUS_OSVMLC, "");

                string notLIcensedToUse = "YOUR_UNLICENSED_PURCHASE_TOKEN";

                if (onSubPremiumToken.Equals(notLIcensedToUse) || onSubPremimumPlusToken.Equals(notLIcensedToUse) || onSubPremimumPlusOVMLCToken.Equals(notLIcensedToUse))
                {
                    await Application.Current.MainPage.DisplayAlert("Melvatra Account Required", "You are not currently logged into an Melvatra Account. Please use Menu->Settings->Reset and the top option. On re-starting, either login, or create an account. Once logged in, please use Menu->Purchase a Subscription->Restore Purchases. If you need help, please email support@melvatra.example", "Ok");
                }
            }
        }

        /// <summary>
        /// The setter raises notifications for both properties, because CompassNorthDirection is
        /// derived from this value and exposes no setter of its own.
        /// </summary>
        public double CompassDirection
        {
            get
            {
                return _CompassDirection;
            }
            set
            {
                try
                {
                    _CompassDirection = value;
                    OnPropertyChanged(nameof(CompassDirection));
                    OnPropertyChanged(nameof(CompassNorthDirection));
                }
                catch (Exception exc)
                {
                    Analytics.TrackEvent("MapView->CompassDirection : Exception " + exc.Message);
                }
            }
        }

        public double CompassNorthDirection
        {
            get
            {
                // Counter-rotates against the heading. A direction of 90 gives 270 and 0 gives
                // 360; a value above 360 would give a negative angle.
                return 360 - CompassDirection;
            }
        }


        private void StatsClicked(object sender, EventArgs e)
        {
            try
            {
                // Toggling raises a Minimized change, which StatsView_PropertyChanged persists to
                // StaticSettings.
                statsView.Minimized = !statsView.Minimized;
            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MapView->StatsClicked : Exception " + exc.Message);
            }
        }

        private async void CompassClicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Re-entry guard for MenuClicked. It stays true while the action sheet and the chosen
        /// action are awaited, so a second tap in that time returns at once. It is reset after the
        /// try/catch, so an exception cannot leave the menu blocked.
        /// </summary>
        bool isTapped = false;

        private async void MenuClicked(object sender, EventArgs e)
        {
            if (isTapped) return;

            try
            {
                isTapped = true;
                StaticDataNew.SetClear();

                // The edit-mode entry is taken from App, and its text only acts if it equals one
                // of the case labels below.
                List<string> items = new List<string>
                {
                    "Maps at Current Location",
                    "Find",
                    "Routes, Tracks & Waypoints",
                    App.SharedApp.EditModeMenuTitle,
                    "Settings",
                    "Lock Screen",
                    "Manage Maps"
                };

                // Tracklog entries go in at index 2, right after "Find" and before "Routes, Tracks
                // & Waypoints". Their texts must match the tracklog case labels to have an effect.
                items.InsertRange(2, App.SharedApp.GeolocationVM.TracklogMenuItems);

                // Counts subscriptions other than "Standard Maps". The purchase entry is appended
                // when none remain, or when any link in the null-conditional chain is null.
                var subs = App.SharedApp?.SettingsVM?.Subscriptions?.Where(x => x.Name != "Standard Maps");

                if (subs == null || !subs.Any()) items.Add("Purchase a Subscription");

                // Returns the text of the pressed button. Text that matches no case, such as
                // "Cancel", falls through the switch with no action.
                var action = await DisplayActionSheet("OMN", "Cancel", "", items.ToArray());

                switch (action)
                {
                    case "Maps at Current Location":
                        _GotoMapPage = new GotoMap();
                        NavigationPage.SetHasNavigationBar(_GotoMapPage, false);
                        await App.SharedApp.MainPage.Navigation.PushAsync(_GotoMapPage, false);
                        break;
                    case "Find":
                        OMN3.UI.FindPanelMainMacOS find = new OMN3.UI.FindPanelMainMacOS();
                        await find.InitAsync();
                        NavigationPage.SetHasNavigationBar(find, false);
                        await App.SharedApp.MainPage.Navigation.PushAsync(find, false);
                        break;
                    case "Start Tracklog":
                        await App.SharedApp.GeolocationVM.TracklogStartAsync();
                        break;
                    case "Resume Tracklog":
                        await App.SharedApp.GeolocationVM.TracklogResumeAsync();
                        break;
                    case "Pause Tracklog":
                        await App.SharedApp.GeolocationVM.TracklogPauseAsync();
                        break;
                    case "Stop Tracklog":
                        await App.SharedApp.GeolocationVM.TracklogStopAsync();
                        break;
                    case "Routes, Tracks & Waypoints":
                        await ServiceProviderServiceExtensions.GetService<OMN3Core.Interfaces.CoreWindows.IOpenWindow>(Startup.ServiceProvider).Show();
                        break;
                    case "Settings":
                        ServiceProviderServiceExtensions.GetService<OMN3Core.Interfaces.CoreWindows.ISettingsWindow>(Startup.ServiceProvider).Show();
                        break;
                    case "Lock Screen":
                        LockScreen();
                        break;
                    case "Area Map Download":
                        OMN3.UI.AreaMapDownlaod areaMapDownlaod = new OMN3.UI.AreaMapDownlaod();
                        NavigationPage.SetHasNavigationBar(areaMapDownlaod, false);
                        await App.SharedApp.MainPage.Navigation.PushAsync(areaMapDownlaod, false);
                        break;
                    case "Edit Mode":
                        // Edit mode is the StaticDataNew.ShiftDown flag; "Turn off Edit Mode"
                        // clears it again.
                        StaticDataNew.ShiftDown = true;
                        break;
                    case "Turn off Edit Mode":
                        StaticDataNew.ShiftDown = false;
                        break;
                    case "Manage Maps":
                        ManageMaps manageMaps1 = await OMN3.UI.ManageMaps.CreateAsync();
                        NavigationPage.SetHasNavigationBar(manageMaps1, false);
                        await App.SharedApp.MainPage.Navigation.PushAsync(manageMaps1, false);
                        break;
                    case "Purchase a Subscription":
                        // CreateAsync can return null; in that case nothing is pushed and the menu
                        // simply closes.
                        var purchasePanel = await Cart.CreateAsync();

                        if (purchasePanel != null)
                        {
                            NavigationPage.SetHasNavigationBar(purchasePanel, false);
                            await App.SharedApp.MainPage.Navigation.PushAsync(purchasePanel, false);
                        }

                        break;
                };
            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MapView->MenuClicked : Exception " + exc.Message);
            }

            isTapped = false;

        }
        /// <summary>
        /// Requests a location update from the geolocation view model. The button image is updated
        /// separately, when that view model raises a property change.
        /// </summary>
        private async void GPSClicked(object sender, EventArgs e)
        {
            Analytics.TrackEvent("MapView->GPSClicked : Start");

            try
            {
                StaticDataNew.SetClear();

                await App.SharedApp.GeolocationVM.ExecuteLocationUpdateCommand();
            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MapView->GPSClicked : Exception " + exc.Message);
            }

            Analytics.TrackEvent("MapView->GPSClicked : End");
        }
        /// <summary>
        /// Long press is the unlock path wired in this page; it reverses the state LockScreen sets.
        /// </summary>
        void Handle_LongPressed(object sender, EventArgs e)
        {
            UnlockScreen();
        }

        /// <summary>
        /// Hides the bottom bar, shows the lock view, disables the stats bar, locks the map and
        /// records the current map orientation. If StaticDataNew.Map is null, the exception stops
        /// after the first three steps, leaving a partial lock, and is only logged.
        /// </summary>
        private void LockScreen()
        {
            Analytics.TrackEvent("MapView->LockScreen : Start");

            try
            {
                bottomBar.IsVisible = false;
                lockView.IsVisible = true;
                statsView.IsEnabled = false;
                StaticDataNew.Map.Locked = true;
                LblLockMessage.IsVisible = false;
                StaticDataNew.LockedOrientation = mapControl.GetOrientation();
            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MapView->LockScreen : Exception" + exc.Message);
            }

            Analytics.TrackEvent("MapView->LockScreen : End");
        }

        private void UnlockScreen()
        {
            Analytics.TrackEvent("MapView->UnlockScreen : Start");

            try
            {
                bottomBar.IsVisible = true;
                lockView.IsVisible = false;
                statsView.IsEnabled = true;
                LblLockMessage.IsVisible = false;
                StaticDataNew.Map.Locked = false;
                // Clearing the locked orientation pairs with restoring the orientation from
                // settings through IXFService on the next line.
                StaticDataNew.LockedOrientation = "";
                ServiceProviderServiceExtensions.GetService<OMN3Core.Interfaces.IXFService>(Startup.ServiceProvider).CurrentOrientation = App.SharedApp.SettingsVM.SupportedOrientation;
            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MapView->UnlockScreen : Exception" + exc.Message);
            }
            Analytics.TrackEvent("MapView->UnlockScreen : End");
        }

        /// <summary>
        /// Only two setting names are handled. The style is re-applied only when it is the one that
        /// shows the changed row count: Compact for standard rows, Full for extended rows.
        /// </summary>
        private void SettingsVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "StandardStatsBarRows")
                {
                    statsView.StandardRows = App.SharedApp.SettingsVM.StandardStatsBarRows;

                    if (statsView.ViewStyle == OMN3.Controls.StatsViewStyle.Compact)
                    {
                        statsView.ViewStyle = statsView.ViewStyle; //Refresh
                    }
                }
                else if (e.PropertyName == "ExtendedStatsBarRows")
                {
                    statsView.ExtendedRows = App.SharedApp.SettingsVM.ExtendedStatsBarRows;

                    if (statsView.ViewStyle == OMN3.Controls.StatsViewStyle.Full)
                    {
                        statsView.ViewStyle = statsView.ViewStyle; //Refresh
                    }
                }

            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MapView->SettingsVM_PropertyChanged-> " + e.PropertyName + " : Exception" + exc.Message);
            }
        }

        /// <summary>
        /// Persists the bar's Minimized and ViewStyle so that Refresh can restore them next time.
        /// </summary>
        private void StatsView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "Minimized")
                {
                    OMN3.Util.StaticSettings.StatsViewMinimized = statsView.Minimized;
                }
                else if (e.PropertyName == "ViewStyle")
                {
                    OMN3.Util.StaticSettings.StatsViewState = (int)statsView.ViewStyle;
                }

            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MapView->StatsView_PropertyChanged-> " + e.PropertyName + " : Exception" + exc.Message);
            }
        }

        /// <summary>
        /// Repeats the label logic from Refresh. Because this handler is async void, all failures
        /// have to be caught inside it.
        /// </summary>
        private async void StatisticsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                OMN2.ViewModels.StatisticsViewModel stats = ServiceProviderServiceExtensions.GetService<OMN2.ViewModels.StatisticsViewModel>(Startup.ServiceProvider);
                LblStats.Text = await stats.GetItemStatsString();
                LblStats.IsVisible = !LblStats.Text.Trim().Equals("");
                LblStats.TranslationY = LayoutRoot.Height - LblStats.Height - 100;
            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MapView->StatisticsViewModel_PropertyChanged-> " + e.PropertyName + " : Exception" + exc.Message);
            }

        }

        private void GeolocationVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Property changes can arrive off the UI thread, so the image update is queued
                // onto the main thread. Every property name triggers it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    BtnGPS.Image = (FileImageSource)App.SharedApp.GeolocationVM.IconName;
                });
            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MapView->GeolocationVMPropertyChanged-> " + e.PropertyName + " : Exception" + exc.Message);
            }
        }

        private async void StatsVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps each view model property name to the caption of its stats bar slot, for example
            // "Grid_Location" to "Grid Location". Names not listed are ignored, and the work runs
            // on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {

                    if (e.PropertyName == "Accuracy")
                    {
                        statsView.UpdateItems("Accuracy", StatsViewModel.SharedVM.Accuracy);
                    }
                    else if (e.PropertyName == "Altitude")
                    {
                        statsView.UpdateItems("Altitude", StatsViewModel.SharedVM.Altitude);
                    }
                    else if (e.PropertyName == "CompassDirectionFormatted")
                    {
                        statsView.UpdateItems("Compass Direction", StatsViewModel.SharedVM.CompassDirectionFormatted);
                        // Besides the text slot, the numeric heading drives the compass rotation
                        // through CompassDirection and CompassNorthDirection.
                        CompassDirection = StatsViewModel.SharedVM.CompassDirection;
                    }
                    else if (e.PropertyName == "Direction")
                    {
                        statsView.UpdateItems("Direction", StatsViewModel.SharedVM.Direction);
                    }
                    else if (e.PropertyName == "Distance")
                    {
                        // Distance is the only reading fetched asynchronously, so its slot updates
                        // after the await completes.
                        statsView.UpdateItems("Distance", await StatsViewModel.SharedVM.GetDistance());
                    }
                    else if (e.PropertyName == "Grid_Location")
                    {
                        statsView.UpdateItems("Grid Location", StatsViewModel.SharedVM.Grid_Location);
                    }
                    else if (e.PropertyName == "Speed")
                    {
                        statsView.UpdateItems("Speed", StatsViewModel.SharedVM.Speed);
                    }
                    else if (e.PropertyName == "Time")
                    {
                        statsView.UpdateItems("Time", StatsViewModel.SharedVM.Time);
                    }
                    else if (e.PropertyName == "Vertical_Accuracy")
                    {
                        statsView.UpdateItems("Vertical Accuracy", StatsViewModel.SharedVM.Vertical_Accuracy);
                    }

                
                }
                catch (Exception exc)
                {
                    Analytics.TrackEvent("MapView->StatsVMPropertyChanged-> " + e.PropertyName + " : Exception " + exc.Message);
                }
            });
        }



        /// <summary>
        /// Index of the tapped slot, kept between StatsItemSelected and the picker's ItemSelected
        /// callback. Because it is shared, the choice is written to the slot tapped last.
        /// </summary>
        int _selectedIndex = 0;

        private async void StatsItemSelected(object sender, StatsItemEventArgs e)
        {
            try
            {
                _selectedIndex = e.ItemIndex;

                // The picker is built from the stats view model's list of item names, and a new
                // page and subscription are created for each tap.
                _selectItemPage = new SelectItemPage(StatsViewModel.SharedVM.StatsItems);
                _selectItemPage.ItemSelected += ItemSelected;

                NavigationPage.SetHasNavigationBar(_selectItemPage, false);
                await App.SharedApp.MainPage.Navigation.PushAsync(_selectItemPage, false);
            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MapView->StatsItemSelected-> : Exception " + exc.Message);
            }
        }

        /// <summary>
        /// Writes the choice into both StaticSettings.StatsItems and the stats bar at the
        /// remembered index. "No Data / Clear" stores an empty name. Any other item is shown with
        /// an empty value until its next reading arrives. An index out of range is caught and
        /// logged.
        /// </summary>
        private void ItemSelected(object sender, OMN3.Controls.ItemSelectedEventArgs e)
        {
            try
            {
                // The picker closes itself (ClosePage) once this handler returns.

                if (e.Item == "No Data / Clear")
                {
                    OMN3.Util.StaticSettings.StatsItems[_selectedIndex] = "";
                    statsView.Update(_selectedIndex, "", "");
                }
                else
                {

                    OMN3.Util.StaticSettings.StatsItems[_selectedIndex] = e.Item;
                    statsView.Update(_selectedIndex, e.Item, "");
                }
            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MapView->ItemSelected-> : Exception " + exc.Message);
            }
        }

        void StatsViewSizeChanged(object sender, EventArgs e)
        {


        }

        #region Common
        /// <summary>
        /// Shows the lock message and starts the one-shot timer whose Elapsed event hides it again.
        /// </summary>
        void LockedMapTouched(object sender, EventArgs e)
        {
            try
            {
                LblLockMessage.IsVisible = true;
                _timer.AutoReset = false;
                _timer.Start();
            }
            catch (Exception exc)
            {
                Analytics.TrackEvent("MapView->LockedMapTouched-> : Exception " + exc.Message);
            }

        }

        void TimerElapsed(object sender, EventArgs e)
        {
            // System.Timers raises Elapsed on a pool thread, so the label change is marshalled to
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    LblLockMessage.IsVisible = false;
                }
                catch (Exception exc)
                {
                    Analytics.TrackEvent("MapView->TimerElapsed-> : Exception " + exc.Message);
                }
            });
        }



        /// <summary>
        /// Assigned in Init to a Command wrapping ShowContextMenu.
        /// </summary>
        public ICommand ShowAlertCommand { get; set; }

        public void ShowContextMenu()
        {

        }
        #endregion

    }
}
