/*
 * Holds application-wide static state shared by the map and the UI: panel state, input modifiers,
 * print settings, the autosave timer, and above all which GPX element the pointer is over. Each
 * SetAbove* method records one hover kind in Above. It clears the MouseOver flags of previously
 * hovered objects, flags the new ones, updates the Above* references, forces a repaint through
 * ForceRepaint and passes the item to the statistics view model. SetClear undoes all of this.
 * InitAsync must run before SetClear and most SetAbove* methods, because it fetches the
 * _statisticsViewModel they call. InitPartial wires the autosave handler and interval but does not
 * start the timer.
 */
using Microsoft.Extensions.DependencyInjection;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Map;
using OMN3.Azure;
using OMN3.Download;
using OMN3.Services;
using OMN3.Util;
using OMN3.ViewModels;
using OMN3Core.Azure;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.Utils
{
    public static class StaticDataNew
    {
        public static readonly Timer AutoSaveTimer = new Timer();
        public static bool AndroidThemeReload = false;

        public static OMN3Core.Interfaces.CoreWindows.SelectCommandEnum SelectedIconManagerMode = OMN3Core.Interfaces.CoreWindows.SelectCommandEnum.GPXManager;
        public static PanelType PreviousPanel = PanelType.PANEL_NONE;
        public static PanelType CurrentPanel = PanelType.PANEL_NONE;

        /// <summary>
        /// The kind of GPX element under the pointer. SetClear resets it to None, and each hover
        /// method sets its own value.
        /// </summary>
        public enum SetAbove
        {
            None,
            GPX,
            Waypoints,
            Waypoint,
            Route,
            RouteWaypoint,
            RouteArc,
            Track,
            TrkSegWaypoint,
            TrackSeg,
            TrkSegArc,
        }

        public static SetAbove Above = SetAbove.None;

        public static GPDatum CurrentDatum = GPDatum.OSGB;

        public static int MagneticVariation = 4;

        public static int DemoUserId = 1;

        public static PixelPoint LastPosition = null;

        public static SMViewModel SMViewModel = null;

        public static HashSet<int> PkgDownloadedMapIds = new HashSet<int>();

        public static System.Action<bool> MapFocusChanged;

        public static SessionObject Session = new SessionObject();

        private static readonly AzureCredential urls = null;

        public delegate Task PanelToggleDelegate(PanelType panelType);
        public static PanelToggleDelegate RightPanelToggle;
        public static PanelToggleDelegate LeftPanelToggle;
        public static System.Action<PanelType> PanelToggle;
        public static System.Action<bool> OnGEToggle;


        public delegate Task LoadMapsDropDownDelegate();
        public static LoadMapsDropDownDelegate LoadMapsDropDown;

        public static string LockedOrientation { get; set; }


        private static bool _showProfile;


        public static IMMC Map { get; set; }

        public static bool IsMapFocused { get; set; }
        public static bool DontSaveSettings { get; set; }
        public static bool LoggedIn { get; set; }
        public static GPGrid_WGS84 FindPlaceResult { get; set; }

        public static bool MouseOverButtonsPanel { get; set; } = true;
        public static bool MouseOverZoomPanel { get; set; } = true;

        /// <summary>
        /// Write-only trigger: assigning either true or false redraws with forceRedraw true. It
        /// does nothing while Map is null.
        /// </summary>
        public static bool ForceRepaint
        {
            set
            {
                Map?.SpeedRender(forceRedraw: true);
            }
        }
        /// <summary>
        /// Same as ForceRepaint, but redraws without forcing.
        /// </summary>
        public static bool ForceRepaintNoForceRedraw
        {
            set
            {
                Map?.SpeedRender(forceRedraw: false);
            }
        }

        public static System.Action RoutePlottingUpdate;
        private static bool _plottingRoute;

        private static OMN2.ViewModels.StatisticsViewModel _statisticsViewModel;

        public static double PrintablePaperSizeW { get; set; }
        public static double PrintablePaperSizeH { get; set; }
        public static string PrintLogoText { get; set; }
        public static byte[] PrintLogo { get; set; }
        public static bool MouseDownOverProfile { get; set; } = false;
        /// <summary>
        /// The setter repaints on every assignment, even when the value is unchanged.
        /// </summary>
        public static bool ShowProfile
        {
            get
            {
                return _showProfile;
            }

            set
            {
                _showProfile = value;
                ForceRepaint = true;
            }
        }

        public static bool StartupComplete { get; set; }



        public static CoreDeviceServices DeviceServices { get; set; }

        public static bool SyncRunning { get; set; }
        public static bool AddingWpToLine = false;

        public static string OMNRemovableDrivePath { get; set; }

        public static bool ShiftDown { get; set; }
        public static bool CtrlKeyDown { get; set; }
        public static bool? RightMouseDown { get; set; }
        /// <summary>
        /// Editing is allowed when protected editing is off, or when Shift is held to override it.
        /// With ProtectedEdit on and Shift up this is false.
        /// </summary>
        public static bool AllowEdit => !StaticSettings.ProtectedEdit || ShiftDown;


        /// <summary>
        /// RoutePlottingUpdate fires only on a real change, so repeating the same value notifies no
        /// one.
        /// </summary>
        public static bool PlottingRoute
        {
            get { return _plottingRoute; }
            set
            {
                if (_plottingRoute != value)
                {
                    _plottingRoute = value;
                    RoutePlottingUpdate?.Invoke();
                }
            }
        }

        public static Waypoint SelectedRouteArc1 { get; set; }
        public static Waypoint SelectedRouteArc2 { get; set; }


        public static Waypoint AboveWaypoint { get; set; }

        public static string GMSelectedFolder { get; set; }

        /// <summary>
        /// Only the hover methods and SetClear in this class can change this.
        /// </summary>
        public static GPX AboveGPX { get; private set; }

        public static Route AboveRoute { get; set; }

        public static Track AboveTrack { get; set; }

        public static trkseg AboveTrkSeg { get; set; }

        public static Waypoint AboveRouteArc1 { get; set; }

        public static bool GrabHandleSelected { get; set; }

        public static Waypoint MovingWaypoint { get; set; }
        public static Waypoint WaypointToAdd { get; set; }


        private static ID lastCall = new ID(0);


        /// <summary>
        /// Resolves to the point list of the most specific hovered container: route first, then
        /// track segment, then the GPX waypoints, or null when nothing is hovered. The setter
        /// replaces the list on the first target in that same order, holding a lock on the list
        /// being replaced during the swap. It does nothing when nothing is hovered.
        /// </summary>
        public static DirtyCollection<Waypoint> WaypointList
        {
            get
            {
                if (AboveRoute != null)
                {
                    return AboveRoute.RoutePoints;
                }
                if (AboveTrkSeg != null)
                {
                    return AboveTrkSeg.TrackPoints;
                }
                if (AboveGPX != null)
                {
                    return AboveGPX.Waypoints;
                }
                return null;
            }
            set
            {
                if (AboveRoute != null)
                {
                    lock (AboveRoute.RoutePoints)
                    {
                        AboveRoute.RoutePoints = value;
                    }
                    return;
                }
                if (AboveTrkSeg != null)
                {
                    lock (AboveTrkSeg.TrackPoints)
                    {
                        AboveTrkSeg.TrackPoints = value;
                    }
                    return;
                }
                if (AboveGPX != null)
                {
                    lock (AboveGPX.Waypoints)
                    {
                        AboveGPX.Waypoints = value;
                    }
                    return;
                }
                return;
            }
        }

        /// <summary>
        /// Resets the sync, login and startup flags and the folder, wires autosave through
        /// InitPartial, and caches the statistics view model. Each call subscribes OnTimedEvent to
        /// the timer again.
        /// </summary>
        public static async Task InitAsync()
        {
            SMViewModel = await SMViewModel.CreateAsync(); ;
            SyncRunning = false;
            GMSelectedFolder = "";
            InitPartial();
            StartupComplete = false;
            LoggedIn = false;
            _statisticsViewModel = Startup.ServiceProvider.GetService<OMN2.ViewModels.StatisticsViewModel>();
        }


        /// <summary>
        /// Creates the device services and subscribes the autosave handler with a 60000 ms
        /// interval. Each call adds one more subscription.
        /// </summary>
        public static void InitPartial()
        {


            DeviceServices = new CoreDeviceServices();
            AutoSaveTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            // Set the Interval to 60 seconds.
            AutoSaveTimer.Interval = 60000;

        }
        /// <summary>
        /// Copies the dirty GPX files into a list first, so the loop does not enumerate
        /// GPXManager.GPXS across the awaits. A failed save is ignored, so the remaining files are
        /// still tried.
        /// </summary>
        static async void OnTimedEvent(object sender, ElapsedEventArgs e)
        {
            try
            {
                foreach (var gpx in GPXManager.GPXS.Where(gpx => gpx.IsDirty).ToList())
                {
                    try
                    {
                        await GPXManager.SaveAsync(gpx);
                    }
                    catch (Exception)
                    {

                    }


                }
            }
            catch (Exception ex)
            {

                throw ex.LogException();
            }
        }


        /// <summary>
        /// Returns the current number, then advances it. The first calls give "Wp 1" and "Wp 2",
        /// and passing true gives "Wp 1" again. The counter is shared by every caller.
        /// </summary>
        public static string GetNextWaypointName(bool bReset = false)
        {
            if (bReset)
            {
                _waypointNumber = 1;
            }
            var waypointName = $"Wp {_waypointNumber}";
            _waypointNumber++;
            return waypointName;
        }
        static int _waypointNumber = 1;
    




        /// <summary>
        /// bChanged records whether anything was hovered, and only then are the statistics cleared
        /// and a repaint forced. The grab handle, GPXManager.MouseOverClearAll and lastCall are
        /// reset every time.
        /// </summary>
        public static void SetClear()
        {
            Above = SetAbove.None;
            bool bChanged = false;
            if (AboveGPX != null)
            {
                AboveGPX.MouseOver = false;
                bChanged = true;
            }
            // This must run before AboveGPX is set to null two steps below.
            if (AboveGPX?.WaypointsNode != null && AboveGPX.WaypointsNode.Count > 0)
            {
                AboveGPX.WaypointsNode[0].MouseOver = false;
                bChanged = true;
            }
            if (AboveGPX != null)
            {
                AboveGPX = null;
                bChanged = true;
            }
            if (AboveRoute != null)
            {
                AboveRoute.MouseOver = false;
                AboveRoute = null;
                bChanged = true;
            }
            if (AboveTrack != null)
            {
                AboveTrack.MouseOver = false;
                AboveTrack = null;
                bChanged = true;
            }
            if (AboveTrkSeg != null)
            {
                AboveTrkSeg.MouseOver = false;
                AboveTrkSeg = null;
                bChanged = true;
            }
            if (AboveWaypoint != null)
            {
                AboveWaypoint.MouseOver = false;
                AboveWaypoint = null;
                bChanged = true;
            }
            // The arc anchor carries no MouseOver flag, so it is only dropped.
            if (AboveRouteArc1 != null)
            {
                AboveRouteArc1 = null;
                bChanged = true;
            }

            GrabHandleSelected = false;
            GPXManager.MouseOverClearAll();

            lastCall = null;

            if (bChanged)
            {
                _statisticsViewModel.Set();
                ForceRepaint = true;
            }
        }

        /// <summary>
        /// Finds the owning GPX by waypoint id, then classifies the waypoint. Route membership is
        /// checked first, then track segment, else it is a plain GPX waypoint. A waypoint found in
        /// both a route and a segment is treated as a route point. The grab handle is always off
        /// here.
        /// </summary>
        public static void MouseOverWaypoint(Waypoint waypoint)
        {


            GPX aGpx = GPXManager.GetGpxFromId(waypoint.Id);
            Route aRoute = GPXManager.GetRouteContainsWaypointId(waypoint.Id);
            if (aRoute is not null)
            {
                SetAboveRouteWaypoint(aGpx, aRoute, waypoint, false);
            }
            else
            {
                trkseg aTrackSeg = GPXManager.GetTrackSegContainsWaypointID(waypoint.Id);
                if (aTrackSeg is not null)
                {
                    Track aTrack = GPXManager.GetTrackFromTrackSeg(aTrackSeg.Id);

                    SetAboveTrkSegWaypoint(aGpx, aTrack, aTrackSeg, waypoint, false);
                }
                else
                {
                    SetAboveWaypoint(aGpx, waypoint, false);
                }
            }
        }



        /// <summary>
        /// Hover over the leg from wp1 to wp2 of a route. wp2 becomes both the hovered waypoint and
        /// the arc anchor, and wp1 only reaches the statistics. aRoute and wp2 must be non-null,
        /// while aGPX may be null. The statistics view model is resolved from the service provider
        /// and given the route, then the leg.
        /// </summary>
        public static void SetAboveRouteArc(GPX aGPX, Route aRoute, Waypoint wp1, Waypoint wp2)
        {
            Above = SetAbove.RouteArc;
            if (aGPX is not null)
                aGPX.MouseOver = false;

            if (aGPX?.WaypointsNode != null && aGPX.WaypointsNode.Count > 0)
                aGPX.WaypointsNode[0].MouseOver = false;

            AboveGPX = aGPX;
            aRoute.MouseOver = true;
            AboveRoute = aRoute;

            if (AboveTrack is not null)
                AboveTrack.MouseOver = false;

            AboveTrack = null;

            if (AboveTrkSeg is not null)
                AboveTrkSeg.MouseOver = false;

            AboveTrkSeg = null;

            if (AboveWaypoint is not null)
                AboveWaypoint.MouseOver = false;

            wp2.MouseOver = true;
            AboveWaypoint = wp2;
            AboveRouteArc1 = wp2;
            ForceRepaint = true;
            GrabHandleSelected = false;

            Startup.ServiceProvider.GetService<OMN2.ViewModels.StatisticsViewModel>().Set(aRoute);
            Startup.ServiceProvider.GetService<OMN2.ViewModels.StatisticsViewModel>().Set(wp1, wp2, aRoute);
        }
        /// <summary>
        /// Track counterpart of SetAboveRouteArc. It clears the route hover, flags both the track
        /// and the segment, and anchors on wp2. aTrack, aTrkSeg and wp2 must be non-null.
        /// </summary>
        public static void SetAboveTrkSegArc(GPX aGPX, Track aTrack, trkseg aTrkSeg, Waypoint wp1, Waypoint wp2)
        {
            Above = SetAbove.TrkSegArc;
            if (aGPX is not null)
                aGPX.MouseOver = false;

            if (aGPX?.WaypointsNode != null && aGPX.WaypointsNode.Count > 0)
                aGPX.WaypointsNode[0].MouseOver = false;

            AboveGPX = aGPX;

            if (AboveRoute is not null)
                AboveRoute.MouseOver = false;

            AboveRoute = null;
            aTrack.MouseOver = true;
            AboveTrack = aTrack;

            aTrkSeg.MouseOver = true;
            AboveTrkSeg = aTrkSeg;

            if (AboveWaypoint is not null)
                AboveWaypoint.MouseOver = false;

            wp2.MouseOver = true;
            AboveWaypoint = wp2;
            AboveRouteArc1 = wp2;
            ForceRepaint = true;
            GrabHandleSelected = false;

            _statisticsViewModel.Set(wp1, wp2, aTrack, aTrkSeg);
        }



        /// <summary>
        /// Hover over a single route point. The track state is cleared, wp1 becomes the hovered
        /// waypoint and the arc anchor, and the grab-handle state comes from the caller.
        /// </summary>
        public static void SetAboveRouteWaypoint(GPX aGPX, Route aRoute, Waypoint wp1, bool aGrabHandleSelected)
        {

            Above = SetAbove.RouteWaypoint;
            if (aGPX is not null)
                aGPX.MouseOver = false;

            if (aGPX?.WaypointsNode != null && aGPX.WaypointsNode.Count > 0)
                aGPX.WaypointsNode[0].MouseOver = false;

            AboveGPX = aGPX;
            aRoute.MouseOver = true;
            AboveRoute = aRoute;

            if (AboveTrack is not null)
                AboveTrack.MouseOver = false;

            AboveTrack = null;

            if (AboveTrkSeg is not null)
                AboveTrkSeg.MouseOver = false;

            AboveTrkSeg = null;

            if (AboveWaypoint is not null)
                AboveWaypoint.MouseOver = false;

            wp1.MouseOver = true;
            AboveWaypoint = wp1;
            AboveRouteArc1 = wp1;
            ForceRepaint = true;
            GrabHandleSelected = aGrabHandleSelected;
            _statisticsViewModel.Set(wp1, aRoute);


        }
        /// <summary>
        /// Track-segment counterpart of SetAboveRouteWaypoint. The route hover is cleared, and the
        /// track, the segment and wp1 are all flagged.
        /// </summary>
        public static void SetAboveTrkSegWaypoint(GPX aGPX, Track aTrack, trkseg aTrkSeg, Waypoint wp1, bool aGrabHandleSelected)
        {
            Above = SetAbove.TrkSegWaypoint;
            if (aGPX is not null)
                aGPX.MouseOver = false;

            if (aGPX?.WaypointsNode != null && aGPX.WaypointsNode.Count > 0)
                aGPX.WaypointsNode[0].MouseOver = false;

            AboveGPX = aGPX;

            if (AboveRoute is not null)
                AboveRoute.MouseOver = false;

            AboveRoute = null;
            aTrack.MouseOver = true;
            AboveTrack = aTrack;

            aTrkSeg.MouseOver = true;
            AboveTrkSeg = aTrkSeg;

            if (AboveWaypoint is not null)
                AboveWaypoint.MouseOver = false;

            wp1.MouseOver = true;
            AboveWaypoint = wp1;
            AboveRouteArc1 = wp1;
            ForceRepaint = true;
            GrabHandleSelected = aGrabHandleSelected;

            _statisticsViewModel.Set(wp1, aTrkSeg, aTrack);
        }

        /// <summary>
        /// Hover over the GPX's waypoint collection as a whole. The first WaypointsNode entry is
        /// flagged rather than cleared, and no single waypoint or arc anchor stays set. The
        /// statistics receive the GPX with true.
        /// </summary>
        public static void SetAboveWaypoints(GPX aGPX)
        {

            Above = SetAbove.Waypoints;
            if (aGPX is not null)
                aGPX.MouseOver = false;

            if (aGPX?.WaypointsNode != null && aGPX.WaypointsNode.Count > 0)
                aGPX.WaypointsNode[0].MouseOver = true;

            AboveGPX = aGPX;
            AboveRoute = null;
            if (AboveTrack is not null)
                AboveTrack.MouseOver = false;

            AboveTrack = null;

            if (AboveTrkSeg is not null)
                AboveTrkSeg.MouseOver = false;

            AboveTrkSeg = null;

            if (AboveWaypoint is not null)
                AboveWaypoint.MouseOver = false;

            AboveWaypoint = null;
            AboveRouteArc1 = null;
            ;
            ForceRepaint = true;
            GrabHandleSelected = false;
            _statisticsViewModel.Set(aGPX, true);
        }

        /// <summary>
        /// Hover over a standalone GPX waypoint. The first WaypointsNode entry is also flagged, and
        /// the arc anchor is cleared, so no leg is selected.
        /// </summary>
        public static void SetAboveWaypoint(GPX aGPX, Waypoint wp1, bool aGrabHandleSelected)
        {

            Above = SetAbove.Waypoint;
            if (aGPX is not null)
                aGPX.MouseOver = false;

            if (aGPX?.WaypointsNode != null && aGPX.WaypointsNode.Count > 0)
                aGPX.WaypointsNode[0].MouseOver = true;

            AboveGPX = aGPX;
            if (AboveRoute is not null)
                AboveRoute.MouseOver = false;

            AboveRoute = null;

            if (AboveTrack is not null)
                AboveTrack.MouseOver = false;

            AboveTrack = null;

            if (AboveTrkSeg is not null)
                AboveTrkSeg.MouseOver = false;

            AboveTrkSeg = null;

            if (AboveWaypoint is not null)
                AboveWaypoint.MouseOver = false;

            wp1.MouseOver = true;
            AboveWaypoint = wp1;
            AboveRouteArc1 = null;
            ForceRepaint = true;
            GrabHandleSelected = aGrabHandleSelected;
            _statisticsViewModel.Set(wp1);
        }

    }

}
