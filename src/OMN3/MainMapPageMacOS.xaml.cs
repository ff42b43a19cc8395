/*
 * Hosts the map control on macOS and binds the page to itself, so XAML bindings read its compass
 * properties and ShowAlertCommand. MenuClicked is the main path: it shows an action sheet and, by
 * the chosen title, opens a modal page, runs a tracklog command on the shared GeolocationVM, shows
 * a window resolved from Startup.ServiceProvider, or sets lock and edit flags in StaticDataNew.
 * The menu's "Lock Screen" sets StaticDataNew.Map.Locked and a long press clears it. Most handlers
 * log start, end and exceptions to App Center Analytics and swallow the exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;

using OMN2.ViewModels;
using OMN3.Controls;
using OMN3.UI;
using OMN3.Utils;
using OMN3Core.Interfaces.CoreWindows;

namespace OMN3
{
  public partial class MainMapPageMacOS : ContentPage
  {
    /// <summary>
    /// Holds the last page the menu created; it is replaced on each selection of that item.
    /// </summary>
    private Goto _GotoPage;
    private GotoMap _GotoMapPage;
    private SelectItemPage _selectItemPage;
    private double _CompassDirection;
    /// <summary>
    /// Starts at DateTime.MinValue, so the first menu click always passes the repeat check.
    /// </summary>
    private DateTime _lastClickTime;

    public MainMapPageMacOS()
    {
      InitializeComponent();

      // The property raises no change notification, so it is set before BindingContext is assigned
      // for bindings to pick it up.
      ShowAlertCommand = new Command(ShowContextMenu);
      BindingContext = this;

      Refresh();

      RegisterMouseEvents();
    }

    public MapControl MapControl
    {
      get { return mapControl; }
    }

    public void Refresh()
    {
      Analytics.TrackEvent("MainMapPage->MainMapPage : Start");
      try
      {
        var tStats = Startup.ServiceProvider.GetService<StatisticsViewModel>();

        // When Map is still null, no handler is attached here, and only a later call to Refresh
        // can attach one. Each call with a map adds LockedMapTouched again.
        if( StaticDataNew.Map != null )
        {
          StaticDataNew.Map.LockedMapTouched += LockedMapTouched;
        }

        BindingContext = this;
      }
      catch( Exception ex )
      {
        Analytics.TrackEvent("MainMapPage->MainMapPage : Excepton " + ex.Message);
      }
      Analytics.TrackEvent("MainMapPage->MainMapPage : End");
    }

    public double CompassDirection
    {
      get { return _CompassDirection; }
      set
      {
        try
        {
          _CompassDirection = value;
          OnPropertyChanged(nameof(CompassDirection));
          // CompassNorthDirection has no field of its own, so it must be notified whenever
          // CompassDirection changes.
          OnPropertyChanged(nameof(CompassNorthDirection));
        }
        catch( Exception ex )
        {
          Analytics.TrackEvent("MapView->CompassDirection : Exception " + ex.Message);
        }
      }
    }

    public double CompassNorthDirection
    {
      // For example, a direction of 90 gives 270. A direction of 0 gives 360, because the value is
      // not wrapped.
      get { return 360 - CompassDirection; }
    }

    void SubClicked(object sender, EventArgs e)
    {
      Analytics.TrackEvent("MapView->SubClicked : Start");

      Analytics.TrackEvent("MapView->SubClicked : End");
    }

    void SubViewMapClicked(object sender, EventArgs e)
    {
      Analytics.TrackEvent("MapView->SubViewMapClicked : Start");

      Analytics.TrackEvent("MapView->SubViewMapClicked : End");
    }

    async void CompassClicked(object sender, EventArgs e)
    {
    }

    void RegisterMouseEvents()
    {
    }

    async Task MenuClicked(object sender, EventArgs e)
    {
      try
      {
        // The time is updated even for ignored clicks. Clicks at 0.0 s, 0.3 s and 0.6 s skip both
        // later ones, since each gap is 0.3 s.
        var tSinceLastClick = DateTime.Now - _lastClickTime;
        _lastClickTime = DateTime.Now;
        if( tSinceLastClick.TotalSeconds < 0.4 )
        {
          return;
        }

        StaticDataNew.SetClear();

        // A title is acted on only if a case below has the exact same text. Any other title,
        // including Cancel, falls through the switch and does nothing.
        var tMenuItems = new List<string>
        {
          "Maps at Current Location",
          "Find",
          "GPX Manager",
          "GPX Editor",
          App.SharedApp.EditModeMenuTitle,
          "Settings",
          "Lock Screen",
          "Manage Maps"
        };
        // Puts the tracklog items at index 2, between "Find" and "GPX Manager".
        tMenuItems.InsertRange(2, App.SharedApp.GeolocationVM.TracklogMenuItems);

        // When the sheet is dismissed, the result is null or "Cancel", and no case matches either
        // value.
        var tAction = await DisplayActionSheet("OMN", "Cancel", null, tMenuItems.ToArray());

        switch( tAction )
        {
          case "Maps at Current Location":
            _GotoMapPage = new GotoMap();
            // The navigation bar is hidden on the wrapped page, and the push is made without
            // animation.
            NavigationPage.SetHasNavigationBar(_GotoMapPage, false);
            await App.SharedApp.MainPage.Navigation.PushModalAsync(new NavigationPage(_GotoMapPage), false);
            break;

          case "Find":
            _GotoPage = new Goto();
            NavigationPage.SetHasNavigationBar(_GotoPage, false);
            await App.SharedApp.MainPage.Navigation.PushModalAsync(new NavigationPage(_GotoPage), false);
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

          case "GPX Manager":
            // The Show result of this window is awaited, while the editor and settings windows
            // below are shown without awaiting.
            await Startup.ServiceProvider.GetService<IOpenWindow>().Show();
            break;

          case "GPX Editor":
            Startup.ServiceProvider.GetService<IDEWindow>().Show();
            break;

          case "Settings":
            Startup.ServiceProvider.GetService<ISettingsWindow>().Show();
            break;

          case "Lock Screen":
            LockScreen();
            break;

          case "Area Map Download":
            var tAreaMapDownload = new AreaMapDownlaod();
            NavigationPage.SetHasNavigationBar(tAreaMapDownload, false);
            await App.SharedApp.MainPage.Navigation.PushModalAsync(new NavigationPage(tAreaMapDownload), false);
            break;

          case "Edit Mode":
            StaticDataNew.ShiftDown = true;
            break;

          case "Turn off Edit Mode":
            StaticDataNew.ShiftDown = false;
            break;

          case "Manage Maps":
            // The page is built asynchronously before it is wrapped and pushed like the others.
            var tManageMaps = await ManageMaps.CreateAsync();
            NavigationPage.SetHasNavigationBar(tManageMaps, false);
            await App.SharedApp.MainPage.Navigation.PushModalAsync(new NavigationPage(tManageMaps), false);
            break;
        }
      }
      catch( Exception ex )
      {
        // This catches failures from any chosen action, including awaited navigation and tracklog
        // calls.
        Analytics.TrackEvent("MapView->MenuClicked : Exception " + ex.Message);
      }
    }

    async void GPSClicked(object sender, EventArgs e)
    {
      Analytics.TrackEvent("MapView->GPSClicked : Start");
      try
      {
        // StaticDataNew is cleared before the location update is requested.
        StaticDataNew.SetClear();
        await App.SharedApp.GeolocationVM.ExecuteLocationUpdateCommand();
      }
      catch( Exception ex )
      {
        Analytics.TrackEvent("MapView->GPSClicked : Exception " + ex.Message);
      }
      Analytics.TrackEvent("MapView->GPSClicked : End");
    }

    void Handle_LongPressed(object sender, EventArgs e)
    {
      // A long press is the only path in this page that unlocks the map.
      UnlockScreen();
    }

    void LockScreen()
    {
      Analytics.TrackEvent("MapView->LockScreen : Start");
      try
      {
        // If Map is null, the exception is caught and logged, and no lock is set.
        StaticDataNew.Map.Locked = true;
      }
      catch( Exception ex )
      {
        Analytics.TrackEvent("MapView->LockScreen : Exception" + ex.Message);
      }
      Analytics.TrackEvent("MapView->LockScreen : End");

    }

    void UnlockScreen()
    {
      Analytics.TrackEvent("MapView->UnlockScreen : Start");
      try
      {
        StaticDataNew.Map.Locked = false;
      }
      catch( Exception ex )
      {
        Analytics.TrackEvent("MapView->UnlockScreen : Exception" + ex.Message);
      }
      Analytics.TrackEvent("MapView->UnlockScreen : End");

    }

    void LockedMapTouched(object sender, EventArgs e)
    {
    }

    public ICommand ShowAlertCommand { get; set; }

    public void ShowContextMenu()
    {
    }
  }
}
