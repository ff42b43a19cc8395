using System;
using System.Collections.Generic;
using System.Linq;
using OMN2.Map;
using OMN3.Utils;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.ViewModels
{
    /// <summary>
    /// Which map and list menu entries apply to the current selection and route plotting state,
    /// and the style and icon changes those menus apply to the selection.
    /// </summary>
    public class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// AddWaypoint and StartRoute are offered only while no route is being plotted, and
        /// EndRoute only while one is, so exactly one of the two groups is on.
        /// </summary>
        public bool AddWaypoint => !StaticDataNew.PlottingRoute;

        public bool StartRoute => !StaticDataNew.PlottingRoute;

        public bool EndRoute => StaticDataNew.PlottingRoute;

        /// <summary>
        /// A route can be continued from its one selected waypoint.
        /// </summary>
        public bool CanContinueRoute
        {
            get
            {
                // While a route is being plotted, or when zero or several waypoints are selected,
                // this answers false without looking for the waypoint.
                if (StaticDataNew.PlottingRoute || !GPXManager.JustOneWaypointsSelected())
                    return false;
                var wp = GPXManager.GetOneSelectedWaypoint();
                // Only a waypoint that belongs to a route qualifies; a waypoint that is in no
                // route has nothing to continue.
                return wp != null && GPXManager.GetRouteContainsWaypointId(wp.Id) != null;
            }
        }

        /// <summary>
        /// Deleting and editing a waypoint need exactly one selected waypoint.
        /// </summary>
        public bool DeleteEnabled => GPXManager.JustOneWaypointsSelected();

        public string DeleteWaypointHeader => "Delete Waypoint";

        /// <summary>
        /// Route, track and track segment deletion is held back for as long as a route is being
        /// plotted.
        /// </summary>
        public bool DeleteRouteTrackEnabled =>
            !StaticDataNew.PlottingRoute &&
            (GPXManager.LastSelectionWasARoute() != null || GPXManager.LastSelectionWasATrack() != null || GPXManager.LastSelectionWasATrkSeg() != null);

        public string DeleteRouteTrackHeader
        {
            get
            {
                // The segment is tested before the track, so a selected track segment gets the
                // segment header even when a track is also reported.
                if (GPXManager.LastSelectionWasATrkSeg() != null)
                    return "Delete Track Segment";
                if (GPXManager.LastSelectionWasATrack() != null)
                    return "Delete Track";
                // This is the fallback for any other selection, so the header only makes sense
                // while DeleteRouteTrackEnabled is true.
                return "Delete Route";
            }
        }

        public bool WaypointMenuVisible => SelectedWaypoints().Any();

        public bool LineMenuVisible => GPXManager.LastSelectionWasARoute() != null || GPXManager.LastSelectionWasATrack() != null;

        /// <summary>
        /// A selected route leg also shows this menu, because ChangeRouteSegmentLineStyle styles
        /// the leg when no track segment is selected.
        /// </summary>
        public bool SegmentMenuVisible => GPXManager.LastSelectionWasATrkSeg() != null || StaticDataNew.SelectedRouteArc1 != null;

        public bool StylesMenuVisible => WaypointMenuVisible || LineMenuVisible || SegmentMenuVisible;

        public bool ShareGridRef => true;

        public string WaypointIcon => "Waypoint Icon";

        public string WaypointStyle => "Waypoint Style";

        /// <summary>
        /// Gives the selected waypoints the named icon; an empty name removes their icon.
        /// </summary>
        public void ChangeWpIcon(string aIconName)
        {
            try
            {
                // A null or empty name is stored as null, so the point has no icon rather than an
                // icon with an empty name.
                var sym = string.IsNullOrEmpty(aIconName) ? null : aIconName;
                foreach (var wp in SelectedWaypoints())
                    wp.sym = sym;
                Changed();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Gives every point of the selected route or track segment the named icon.
        /// </summary>
        public void ChangeWpIconsOnRoute(string aIconName)
        {
            try
            {
                var sym = string.IsNullOrEmpty(aIconName) ? null : aIconName;
                foreach (var wp in SelectedLinePoints())
                    wp.sym = sym;
                Changed();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public void ChangeWpIconStyle(string aStyleName)
        {
            try
            {
                foreach (var wp in SelectedWaypoints())
                    wp.SetWpStyle(aStyleName);
                Changed();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public void ChangeWpIconStyleOnRoute(string aStyleName)
        {
            try
            {
                var route = GPXManager.GetSelectedRoute();
                var trkseg = GPXManager.GetSelectedTrkSeg();
                // A route comes first, then a track segment, then the track, and only one of them
                // gets the style.
                if (route != null)
                    route.SetWpStyle(aStyleName);
                else if (trkseg != null)
                    trkseg.SetWpStyle(aStyleName);
                else
                    GPXManager.GetSelectedTrack()?.SetWpStyle(aStyleName);
                Changed();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Sets the line style of the selected route or track.
        /// </summary>
        public void ChangeRouteLineStyle(string aStyleName)
        {
            try
            {
                var route = GPXManager.GetSelectedRoute();
                var track = GPXManager.GetSelectedTrack();
                // A route comes first, then a track; when neither is selected, the whole selected
                // GPX file gets the line style.
                if (route != null)
                    route.SetLineStyle(aStyleName);
                else if (track != null)
                    track.SetLineStyle(aStyleName);
                else
                    GPXManager.GetSelectedGpx()?.SetLineStyle(aStyleName);
                Changed();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Sets the line style of the selected track segment, or of the selected route leg.
        /// </summary>
        public void ChangeRouteSegmentLineStyle(string aStyleName)
        {
            try
            {
                var trkseg = GPXManager.GetSelectedTrkSeg();
                // A track segment takes precedence over the selected route leg.
                if (trkseg != null)
                    trkseg.SetLineStyle(aStyleName);
                else
                    StaticDataNew.SelectedRouteArc1?.SetLineStyle(aStyleName);
                Changed();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private static void Changed()
        {
            // This sets the repaint flag and refreshes the grid, so the map and the grid both show
            // the new icon or style.
            StaticDataNew.ForceRepaint = true;
            GPXManager.RefreshGEGrid?.Invoke();
        }

        private static IEnumerable<Waypoint> SelectedLinePoints()
        {
            var route = GPXManager.GetSelectedRoute();
            // ToList iterates a copy of the point list.
            if (route != null)
                return route.RoutePoints.ToList();
            var trkseg = GPXManager.GetSelectedTrkSeg();
            if (trkseg != null)
                return trkseg.TrackPoints.ToList();
            // With no route or segment selected, the icon change touches no point but still
            // repaints.
            return Enumerable.Empty<Waypoint>();
        }

        /// <summary>
        /// The selected waypoints of every open file: its own waypoints, route points and track
        /// points.
        /// </summary>
        private static List<Waypoint> SelectedWaypoints()
        {
            var result = new List<Waypoint>();
            // With no open files the list is empty, so WaypointMenuVisible is false.
            if (GPXManager.GPXS == null)
                return result;

            // This iterates a copy of the open file list.
            foreach (GPX gpx in GPXManager.GPXS.ToList())
            {
                result.AddRange(gpx.Waypoints.Where(w => w.IsSelected));
                foreach (Route route in gpx.Routes)
                    result.AddRange(route.RoutePoints.Where(w => w.IsSelected));
                foreach (Track track in gpx.Tracks)
                    foreach (trkseg seg in track.trkseg)
                        result.AddRange(seg.TrackPoints.Where(w => w.IsSelected));
            }
            return result;
        }
    }
}
