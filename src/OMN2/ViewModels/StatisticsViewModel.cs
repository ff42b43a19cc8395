/*
 * Holds the current map selection (a GPX file or its waypoints node, a route, a track, a track
 * segment, and up to two waypoints) and turns it into two outputs: a one-line summary string that
 * also feeds the title, and a list of label/value rows for a statistics table. Each Set overload
 * assigns all seven selection fields, then awaits Refresh. Refresh optionally resets stats on the
 * selected objects, rebuilds the summary, raises change notifications, and then rebuilds the rows.
 * Row building checks the fields in a fixed priority order and, when none applies, falls back to
 * GPXManager's record of the last selection.
 */
using omn3Functions.Shared.Suppot.Utils;
using OMN2.Map;
using OMN2Core.GPX.GPX11;
using OMN3Core.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace OMN2.ViewModels
{
    public class StatisticsViewModel : BaseViewModel
    {
        /// <summary>
        /// Selection state. Every Set overload assigns all seven fields together, so any field not
        /// passed to that overload ends up null (or false).
        /// </summary>
        private GPX _gpx;
        /// <summary>
        /// When true alongside _gpx, the table shows only the waypoint count of that file instead
        /// of the whole-file statistics.
        /// </summary>
        private bool _waypointsNode;
        private Route _route;
        /// <summary>
        /// The two waypoints feed only the summary string and HaveItemSelected. GetStatsCols never
        /// reads them, so selecting just a waypoint falls through to the last-selection fallback.
        /// </summary>
        private Waypoint _waypoint1;
        private Waypoint _waypoint2;
        private Track _track;
        private trkseg _trkseg;


        /// <summary>
        /// Rows from the latest GetStatsCols call, replaced by a new list each time. It is null
        /// only before the first call, because every branch assigns a list.
        /// </summary>
        public List<StatsCols> StatsCols { get; private set; }

        /// <summary>
        /// The first set field wins, in the order GPX, route, track segment, track. For example,
        /// after Set(aWp1, aWp2, aTrack, aTrkseg) the table shows the segment's stats, not the
        /// track's.
        /// </summary>
        public async Task<List<StatsCols>?> GetStatsCols()
        {
            if (_gpx != null) // Stats for GPX node selected
            {
                if (_waypointsNode)
                {
                    StatsCols = WaypointsNodeStatsCols(_gpx.Waypoints);

                    return StatsCols;
                }
                else
                {
                    StatsCols = await GpxStatsCols(_gpx);

                    return StatsCols;
                }
            }
            if (_route != null) // Stats for a Route selected
            {
                StatsCols = await RouteStatsCols(_route);

                return StatsCols;
            }
            if (_trkseg != null)// Stats for a trkseg selected
            {
                StatsCols = await TrackSegStatsCols(_trkseg);

                return StatsCols;
            }
            if (_track != null)
            {
                StatsCols = await TrackStatsCols(_track);
                return StatsCols;
            }


            // No stats for, say, a waypoint, so use the last selection that has a valid stats
            GPX last_gpx = GPXManager.LastSelectionWasAGpx();
            // The fallback order differs from the one above: GPX, then waypoints collection,
            // route, track segment and track.
            if (last_gpx != null)
            {
                StatsCols = await GpxStatsCols(last_gpx);

                return StatsCols;
            }

            DirtyCollection<Waypoint> last_waypoints_node = GPXManager.LastSelectionWasWayPointsCollection();
            if (last_waypoints_node != null)
            {
                StatsCols = WaypointsNodeStatsCols(last_waypoints_node);

                return StatsCols;
            }

            Route last_route = GPXManager.LastSelectionWasARoute();
            if (last_route != null)
            {
                StatsCols = await RouteStatsCols(last_route);

                return StatsCols;
            }
            trkseg last_trkseg = GPXManager.LastSelectionWasATrkSeg();
            if (last_trkseg != null)
            {
                StatsCols = await TrackSegStatsCols(last_trkseg);

                return StatsCols;
            }

            Track last_track = GPXManager.LastSelectionWasATrack();
            if (last_track != null)
            {
                StatsCols = await TrackStatsCols(last_track);

                return StatsCols;
            }

            // Nothing is selected now and nothing is remembered, so an empty list is assigned and
            // the table shows no rows rather than old ones.
            StatsCols = new List<StatsCols>();
            return StatsCols;
        }

        /// <summary>
        /// Builds the file-level table. Eight formatted measures are awaited one after another, an
        /// Area row is added only when the raw area is positive, and six count rows follow. A null
        /// argument gives an empty list.
        /// </summary>
        private static async Task<List<StatsCols>?> GpxStatsCols(GPX aGpx)
        {
            List<StatsCols> tRes = new List<StatsCols>();

            if (aGpx == null)
                return tRes;

            tRes.Add(new StatsCols("Name", aGpx.name));
            tRes.Add(new StatsCols("Distance", await aGpx.GetDistanceFormatted()));
            tRes.Add(new StatsCols("Hidden Distance", await aGpx.GetHiddenDistanceFormatted()));
            tRes.Add(new StatsCols("Min Height", await aGpx.GetMinHeightFormatted()));
            tRes.Add(new StatsCols("Max Height", await aGpx.GetMaxHeightFormatted()));
            tRes.Add(new StatsCols("Estimated Time", await aGpx.GetEstimatedTimeFormatted()));
            tRes.Add(new StatsCols("Total Ascent", await aGpx.GetTotalAscentFormatted()));
            tRes.Add(new StatsCols("Total Descent", await aGpx.GetTotalDescentFormatted()));
            
            double tArea = await aGpx.GetArea();
            // Area is read as a number first so that a zero or negative result omits the row
            // instead of showing a formatted zero. Without the row the table has 14 entries; with
            // it, 15.
            if (tArea > 0)
                tRes.Add(new StatsCols("Area", await aGpx.GetAreaFormatted()));

            tRes.Add(new StatsCols("Waypoints count", aGpx.WaypointsCount));
            tRes.Add(new StatsCols("Routes count", aGpx.RoutesCount));
            tRes.Add(new StatsCols("Routepoints count", aGpx.RoutePointCount));
            tRes.Add(new StatsCols("Tracks count", aGpx.TrackCount));
            tRes.Add(new StatsCols("Track Segments count", aGpx.TrackSegCount));
            tRes.Add(new StatsCols("Trackpoints count", aGpx.TrackPointCount));

            return tRes;
        }
        /// <summary>
        /// Synchronous, because a waypoints collection yields a single statistic, its Count. A null
        /// collection gives an empty list.
        /// </summary>
        private static List<StatsCols> WaypointsNodeStatsCols(DirtyCollection<Waypoint> aWaypoints)
        {
            List<StatsCols> tRes = new List<StatsCols>();

            if (aWaypoints == null)
                return tRes;

            tRes.Add(new StatsCols("Waypoints count", aWaypoints.Count.ToString()));

            return tRes;
        }
        /// <summary>
        /// Same rows as the GPX table up to Area, then one routepoint count. That makes 9 rows
        /// without Area and 10 with it.
        /// </summary>
        private static async Task<List<StatsCols>?> RouteStatsCols(Route aRoute)
        {
            List<StatsCols> tRes = new List<StatsCols>();

            if (aRoute == null)
                return tRes;

            tRes.Add(new StatsCols("Name", aRoute.name));
            tRes.Add(new StatsCols("Distance", await aRoute.GetDistanceFormatted()));
            tRes.Add(new StatsCols("Hidden Distance", await aRoute.GetHiddenDistanceFormatted()));
            tRes.Add(new StatsCols("Min Height", await aRoute.GetMinHeightFormatted()));
            tRes.Add(new StatsCols("Max Height", await aRoute.GetMaxHeightFormatted()));
            tRes.Add(new StatsCols("Estimated Time", await aRoute.GetEstimatedTimeFormatted()));
            tRes.Add(new StatsCols("Total Ascent", await aRoute.GetTotalAscentFormatted()));
            tRes.Add(new StatsCols("Total Descent", await aRoute.GetTotalDescentFormatted()));

            double tArea = await aRoute.GetArea();
            if (tArea > 0)
                tRes.Add(new StatsCols("Area", await aRoute.GetAreaFormatted()));

            tRes.Add(new StatsCols("Routepoints count", aRoute.RoutePointCount));
            return tRes;
        }
        /// <summary>
        /// Mirrors RouteStatsCols for a track segment and ends with the segment's trackpoint count.
        /// A null argument gives an empty list.
        /// </summary>
        private static async Task<List<StatsCols>?> TrackSegStatsCols(trkseg trkseg)
        {
            List<StatsCols> tRes = new List<StatsCols>();

            if (trkseg == null)
                return tRes;

            tRes.Add(new StatsCols("Name", trkseg.name));
            tRes.Add(new StatsCols("Distance", await trkseg.GetDistanceFormatted()));
            tRes.Add(new StatsCols("Hidden Distance", await trkseg.GetHiddenDistanceFormatted()));
            tRes.Add(new StatsCols("Min Height", await trkseg.GetMinHeightFormatted()));
            tRes.Add(new StatsCols("Max Height", await trkseg.GetMaxHeightFormatted()));
            tRes.Add(new StatsCols("Estimated Time", await trkseg.GetEstimatedTimeFormatted()));
            tRes.Add(new StatsCols("Total Ascent", await trkseg.GetTotalAscentFormatted()));
            tRes.Add(new StatsCols("Total Descent", await trkseg.GetTotalDescentFormatted()));

            double tArea = await trkseg.GetArea();
            if (tArea > 0)
                tRes.Add(new StatsCols("Area", await trkseg.GetAreaFormatted()));

            tRes.Add(new StatsCols("Trackpoints count", trkseg.TrackPointsCount));
            return tRes;
        }
        /// <summary>
        /// Same layout as the segment table, applied to a whole track. The last row is the track's
        /// trackpoint count.
        /// </summary>
        private static async Task<List<StatsCols>?> TrackStatsCols(Track track)
        {
            List<StatsCols> tRes = new List<StatsCols>();

            if (track == null)
                return tRes;

            tRes.Add(new StatsCols("Name", track.name));
            tRes.Add(new StatsCols("Distance", await track.GetDistanceFormatted()));
            tRes.Add(new StatsCols("Hidden Distance", await track.GetHiddenDistanceFormatted()));
            tRes.Add(new StatsCols("Min Height", await track.GetMinHeightFormatted()));
            tRes.Add(new StatsCols("Max Height", await track.GetMaxHeightFormatted()));
            tRes.Add(new StatsCols("Estimated Time", await track.GetEstimatedTimeFormatted()));
            tRes.Add(new StatsCols("Total Ascent", await track.GetTotalAscentFormatted()));
            tRes.Add(new StatsCols("Total Descent", await track.GetTotalDescentFormatted()));

            double tArea = await track.GetArea();
            if (tArea > 0)
                tRes.Add(new StatsCols("Area", await track.GetAreaFormatted()));

            tRes.Add(new StatsCols("Trackpoints count", track.TrackPointsCount));

            return tRes;
        }


        /// <summary>
        /// Starts with nothing selected. Until a Set call, HaveItemSelected is false and Title is
        /// just the base text.
        /// </summary>
        public StatisticsViewModel()
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = null;
            _trkseg = null;
        }

        /// <summary>
        /// Clears the selection. The following Refresh leaves the summary empty and relies on the
        /// GPXManager fallback for the table.
        /// </summary>
        public async Task Set()
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = null;
            _trkseg = null;

            await Refresh();
        }
        /// <summary>
        /// aWaypoints chooses the waypoints-node view of the file instead of its full statistics.
        /// </summary>
        public async Task Set(GPX aGpx, bool aWaypoints = false)
        {
            _gpx = aGpx;
            _waypointsNode = aWaypoints;
            _route = null;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = null;
            _trkseg = null;

            await Refresh();
        }
        /// <summary>
        /// Route only. The table shows route stats, and the summary shows the route when it is
        /// shown on the map.
        /// </summary>
        public async Task Set(Route aRoute)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = aRoute;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = null;
            _trkseg = null;

            await Refresh();
        }
        /// <summary>
        /// A lone waypoint. The summary gets its position, but the table falls back to the last
        /// selection recorded by GPXManager.
        /// </summary>
        public async Task Set(Waypoint aWaypoint)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = aWaypoint;
            _waypoint2 = null;
            _track = null;
            _trkseg = null;

            await Refresh();
        }
        /// <summary>
        /// A waypoint on a route. The route fills the table, and when the route is on the map the
        /// summary also gets the waypoint's position, plus its leg if it has a WaypointBefore.
        /// </summary>
        public async Task Set(Waypoint aWaypoint, Route aRoute)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = aRoute;
            _waypoint1 = aWaypoint;
            _waypoint2 = null;
            _track = null;
            _trkseg = null;

            await Refresh();
        }
        /// <summary>
        /// Two waypoints on a route. Only the second waypoint's position and leg reach the summary.
        /// </summary>
        public async Task Set(Waypoint aWp1, Waypoint aWp2, Route aRoute)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = aRoute;
            _waypoint1 = aWp1;
            _waypoint2 = aWp2;
            _track = null;
            _trkseg = null;
            
            await Refresh();
        }
        /// <summary>
        /// Two waypoints on a track. The track fills the table, and the second waypoint's position
        /// and leg can follow the track text in the summary.
        /// </summary>
        public async Task Set(Waypoint aWp1, Waypoint aWp2, Track aTrack)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = aWp1;
            _waypoint2 = aWp2;
            _track = aTrack;
            _trkseg = null;

            await Refresh();
        }
        /// <summary>
        /// With both track and segment set, the segment's stats fill the table. In the summary the
        /// track text is written last and replaces the segment text when both are on the map.
        /// </summary>
        public async Task Set(Waypoint aWp1, Waypoint aWp2, Track aTrack, trkseg aTrkseg)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = aWp1;
            _waypoint2 = aWp2;
            _track = aTrack;
            _trkseg = aTrkseg;

            await Refresh();
        }
        /// <summary>
        /// A waypoint on a track. The track fills the table.
        /// </summary>
        public async Task Set(Waypoint aWaypoint, Track aTrack)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = aWaypoint;
            _waypoint2 = null;
            _track = aTrack;
            _trkseg = null;

            await Refresh();
        }
        /// <summary>
        /// Same fields as the two-waypoint segment overload but with one waypoint. Note the
        /// argument order here is segment before track.
        /// </summary>
        public async Task Set(Waypoint aWaypoint, trkseg aTrkseg, Track aTrack)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = aWaypoint;
            _waypoint2 = null;
            _track = aTrack;
            _trkseg = aTrkseg;

            await Refresh();
        }
        /// <summary>
        /// Track only. The table shows track stats.
        /// </summary>
        public async Task Set(Track aTrack)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = aTrack;
            _trkseg = null;

            await Refresh();
        }
        /// <summary>
        /// Segment only, with no track, so the summary can only show segment text.
        /// </summary>
        public async Task Set(trkseg aTrkseg)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = null;
            _trkseg = aTrkseg;

            await Refresh();
        }
        /// <summary>
        /// Track and segment. The segment wins in the table, and the track wins in the summary when
        /// both are on the map.
        /// </summary>
        public async Task Set(Track aTrack, trkseg aTrkseg)
        {
            _gpx = null;
            _waypointsNode = false;
            _route = null;
            _waypoint1 = null;
            _waypoint2 = null;
            _track = aTrack;
            _trkseg = aTrkseg;

            await Refresh();
        }


        /// <summary>
        /// With aReset true, StatsReset runs on each selected GPX, route, track and segment before
        /// any stats are awaited below. The summary is rebuilt before its three notifications
        /// because Title reads ItemStatsString and HaveItemSelected reads the fields when bindings
        /// re-query them.
        /// </summary>
        public async Task Refresh(bool aReset = false)
        {
            try
            {
                if (aReset)
                {
                    if (_gpx != null)
                        _gpx.StatsReset();
                    if (_route != null)
                        _route.StatsReset();
                    if (_track != null)
                        _track.StatsReset();
                    if (_trkseg != null)
                        _trkseg.StatsReset();
                }

                await GetItemStatsString();
                OnPropertyChanged("ItemStatsString");
                OnPropertyChanged("Title");
                OnPropertyChanged("HaveItemSelected");

                await GetStatsCols();
                OnPropertyChanged(nameof(StatsCols));
            }
            catch (Exception e)
            {
                // Any failure is handed to LogException and the returned exception is thrown, so
                // callers of Set and Refresh see it too.
                throw e.LogException();
            }
        }

        public string? ItemStatsString { get; private set; }
        /// <summary>
        /// Route, segment and track text are written in that order, each only when the item is
        /// shown on the map. A later match overwrites an earlier one, so when both a segment and
        /// its track are visible only the track text remains.
        /// </summary>
        public async Task<string?> GetItemStatsString()
        {
            try
            {
                // Reset first, so an item no longer shown on the map leaves no old text behind.
                ItemStatsString = "";
                if (_route != null && _route.ShowOnMap)
                {
                    string tDist = DisplayStrings.Distance(await _route.GetDistance());
                    string tAscent = DisplayStrings.Height(await _route.GetTotalAscent());
                    ItemStatsString = "Route: " + tDist + ", Ascent: " + tAscent + ", Descent: " + DisplayStrings.Height(await _route.GetTotalDescent()) + ".";
                }

                if (_trkseg != null && _trkseg.ShowOnMap)
                {
                    string tDist = DisplayStrings.Distance(await _trkseg.GetDistance());
                    string tAscent = DisplayStrings.Height(await _trkseg.GetTotalAscent());
                    ItemStatsString = "Track Segment: " + tDist + ", Ascent: " + tAscent + ", Descent: " + DisplayStrings.Height(await _trkseg.GetTotalDescent()) + ".";
                }

                if (_track != null && _track.ShowOnMap)
                {
                    string tDist = DisplayStrings.Distance(await _track.GetDistance());
                    string tAscent = DisplayStrings.Height(await _track.GetTotalAscent());
                    ItemStatsString = "Track: " + tDist + ", Ascent: " + tAscent + ", Descent: " + DisplayStrings.Height(await _track.GetTotalDescent()) + ".";
                }

                // One waypoint. Its GridPosition is always added. A leg distance is added only
                // when the waypoint has a WaypointBefore and item text already exists; on an empty
                // summary only the position appears.
                if (_waypoint1 != null && _waypoint2 == null)
                {
                    if (_waypoint1.WaypointBefore == null)
                        ItemStatsString = String.IsNullOrEmpty(ItemStatsString) ? "Position " + _waypoint1.GridPosition : ItemStatsString + " Position " + _waypoint1.GridPosition;
                    else
                        ItemStatsString = String.IsNullOrEmpty(ItemStatsString) ? "Position " + _waypoint1.GridPosition : ItemStatsString + " Position " + _waypoint1.GridPosition + " Leg: " + DisplayStrings.Distance(await _waypoint1.GetDistance()) + ".";
                }
                else if (_waypoint1 != null && _waypoint2 != null)
                {
                    // Two waypoints. The second one's position and leg are appended only after
                    // item text. With no visible item the summary stays empty.
                    ItemStatsString = String.IsNullOrEmpty(ItemStatsString) ? "" : ItemStatsString + " Position " + _waypoint2.GridPosition + " Leg: " + DisplayStrings.Distance(await _waypoint2.GetDistance()) + ".";
                }

                return ItemStatsString;
            }
            catch (Exception e)
            {
                throw e.LogException();
            }
        }

   
        /// <summary>
        /// True when any selection field is set, including a lone waypoint, even though
        /// GetStatsCols ignores waypoints.
        /// </summary>
        public bool HaveItemSelected
        {
            get
            {
                if (_gpx != null)
                    return true;

                if (_route != null)
                    return true;

                if (_waypoint1 != null)
                    return true;

                if (_waypoint2 != null)
                    return true;

                if (_track != null)
                    return true;

                if (_trkseg != null)
                    return true;

               return false ;
            }
        }

        /// <summary>
        /// The base text, followed by the summary after a dash when the summary is not empty. A
        /// null or empty summary gives just the base text.
        /// </summary>
        public string? Title
        {
            get
            {
                string result = "OMN";
                string stats = ItemStatsString;
                return result + (String.IsNullOrEmpty(stats) ? "" : " - " + ItemStatsString);
            }
            // Assignments are ignored, so Title changes only through ItemStatsString and the
            // notifications raised in Refresh.
            set
            {

            }
        }
    }
}
