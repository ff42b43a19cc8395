/*
 * Hit-tests a map position against the loaded GPX data and records what lies under it through
 * StaticDataNew. AboveObject first asks AboveWaypoint for the nearest route point, track point or
 * standalone waypoint. Only if there is none does it ask AboveArc for a route or track segment
 * near the position, and it clears the shared selection when neither finds anything. Both searches
 * project each waypoint into map coordinates for the map type and maximum level of detail of the
 * given MapRect. Each search is serialized by its own semaphore, and an exception inside one is
 * logged and reported as no hit.
 */
using System;
using System.Threading.Tasks;
using OMN2.Map;
using OMN3.Util;
using OMN3.Utils;
using OMN3Core.OGrids;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN2Core.GPX
{
    class GPXSelection
    {
        const int _tollerance = 5;
        /// <summary>
        /// Admits one AboveArc call at a time. Other callers wait asynchronously, because the scan
        /// awaits point projections partway through.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim aboveArcAccess = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Uses different radii for the two tests: aDist = 2 gives a waypoint radius of 6 on plain
        /// distance, and an arc threshold of 100 on squared distance, that is within 10 units of a
        /// segment.
        /// </summary>
        public static async Task AboveObject(OPoint aPoint, double aDist, double a100PointsInPixels, double aZoom, OMN3Core.Map.MapRect mapRect)
        {
            //Waypoints
            bool waypointSelected = await GPXSelection.AboveWaypoint(aPoint, aDist * 3, a100PointsInPixels, aZoom, mapRect);
            // A point hit ends the test, so a position over both a point and its neighbouring
            // segment selects the point.
            if (waypointSelected)
            {
                return;
            }

            //Path
            bool arcSelected = await GPXSelection.AboveArc(aPoint, aDist * 50, mapRect);
            if (!arcSelected)
            {
                // Neither search recorded a hit, so the shared selection state is cleared.
                StaticDataNew.SetClear();
            }
        }

        /// <summary>
        /// Scans every GPX in GPXS order, routes before tracks, and records the first segment whose
        /// squared distance to aPoint is below aDist. The hit is the first one found, not the
        /// nearest one. Returns true only when a segment was recorded.
        /// </summary>
        public static async Task<bool> AboveArc(OPoint aPoint, double aDist, OMN3Core.Map.MapRect mapRect)
        {
            // The finally block releases this semaphore on every path, including the early returns
            // and a logged exception.
            await aboveArcAccess.WaitAsync();
            try
            {
                MyVector tPoint = new MyVector(aPoint.X, aPoint.Y);
                if (GPXManager.GPXS != null)
                {
                    foreach (OMN2.Map.GPX tGPX in GPXManager.GPXS)
                    {
                        //Routes
                        if (tGPX.Routes != null)
                        {
                            foreach (Route route in tGPX.Routes)
                            {
                                // Hidden routes are skipped, and so are routes with fewer than two
                                // points, because a segment needs a pair of consecutive points.
                                if (!route.ShowOnMap || route.RoutePoints.Count < 2)
                                {
                                    continue;
                                }

                                // Segment i joins point i to point i + 1, so n points give n - 1
                                // segments.
                                for (int i = 0; i < route.RoutePoints.Count - 1; i++)
                                {
                                    OPoint pt1 = await route.RoutePoints[i].Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail);
                                    OPoint p2 = await route.RoutePoints[i + 1].Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail);
                                    OPoint pt2 = p2;
                                    MyVector closestPoint;
                                    // The result is a squared distance and is compared directly
                                    // with aDist, which must therefore be given in squared units.
                                    double t = tPoint.DistanceToLineSegmentSquared(new MyVector(pt1.X, pt1.Y), new MyVector(pt2.X, pt2.Y), out closestPoint);
                                    if (t < aDist)
                                    {
                                        // Holds the RoutePoints lock while the two endpoints are
                                        // read by index and passed to the shared state.
                                        lock (route.RoutePoints)
                                        {
                                            StaticDataNew.SetAboveRouteArc(tGPX, route, route.RoutePoints[i], route.RoutePoints[i + 1]);
                                            return true;
                                        }
                                    }
                                }
                            }
                        }

                        //Tracks
                        if (tGPX.Tracks != null)
                        {
                            foreach (Track track in tGPX.Tracks)
                            {
                                // Hidden tracks and tracks with no segment list are skipped.
                                if (track.trkseg == null || !track.ShowOnMap)
                                {
                                    continue;
                                }

                                foreach (trkseg trkseg in track.trkseg)
                                {
                                    // As with routes, a segment must be visible and have at least
                                    // two points to form any arc.
                                    if (!trkseg.ShowOnMap || trkseg.TrackPoints.Count < 2)
                                    {
                                        continue;
                                    }

                                    for (int i = 0; i < trkseg.TrackPoints.Count - 1; i++)
                                    {
                                        OPoint pt1 = await trkseg.TrackPoints[i].Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail);
                                        OPoint p2 = await trkseg.TrackPoints[i + 1].Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail);
                                        OPoint pt2 = p2;
                                        MyVector closestPoint;
                                        double t = tPoint.DistanceToLineSegmentSquared(new MyVector(pt1.X, pt1.Y), new MyVector(pt2.X, pt2.Y), out closestPoint);
                                        if (t < aDist)
                                        {
                                            StaticDataNew.SetAboveTrkSegArc(tGPX, track, trkseg, trkseg.TrackPoints[i], trkseg.TrackPoints[i + 1]);
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in the scan is logged, and the method then falls through to
                // return false.
                LoggingHelper.LogException(ex, "");
            }
            finally
            {
                aboveArcAccess.Release();
            }
            return false;
        }

        /// <summary>
        /// Serializes AboveWaypoint calls the same way aboveArcAccess serializes AboveArc.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim aboveWaypointAccess = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Finds the nearest candidate within aDist in three groups: route points, track points and
        /// standalone waypoints. It then records one of them according to a fixed priority.
        /// Distances are plain Euclidean, possibly measured to a grab handle.
        /// </summary>
        public static async Task<bool> AboveWaypoint(OPoint aPoint, double aDist, double a100PointsInPixels, double aZoom, OMN3Core.Map.MapRect mapRect)
        {
            await aboveWaypointAccess.WaitAsync();
            try
            {
                // Each group keeps its best GPX, its owners, its point, its grab-handle flag and
                // its distance. The distance starts at double.MaxValue so the first candidate in
                // range replaces it.
                OMN2.Map.GPX rtGpx = null;
                OMN2.Map.Route rtPtRoute = null;
                OMN2.Map.Waypoint rtPt = null;
                bool rtPt_grabHandle = false;
                double rtPt_dis = double.MaxValue;

                OMN2.Map.GPX trkGpx = null;
                OMN2.Map.Waypoint tp = null;
                OMN2.Map.Track track = null;
                OMN2.Map.trkseg trkSeg = null;
                bool trk_grabHandle = false;
                double tp_dis = double.MaxValue;

                OMN2.Map.GPX wpGpx = null;
                OMN2.Map.Waypoint wP = null;
                bool wP_grabHandle = false;
                double waypoint_dis = double.MaxValue;

                if (GPXManager.GPXS != null)
                {
                    foreach (OMN2.Map.GPX tGPX in GPXManager.GPXS)
                    {
                        //Routes
                        if (tGPX.Routes != null)
                        {
                            foreach (Route route in tGPX.Routes)
                            {
                                // Unlike AboveArc, a route with a single point still counts here,
                                // because single points are tested and not segments.
                                if (!route.ShowOnMap || route.RoutePoints == null)
                                {
                                    continue;
                                }

                                foreach (Waypoint tpp in route.RoutePoints)
                                {
                                    OPoint point = await tpp.Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail);
                                    bool grabHandleRTP;
                                    double t = CheckPoint(aPoint, point, tpp, a100PointsInPixels, aZoom, out grabHandleRTP);
                                    // A route point is kept only when it is within aDist and
                                    // nearer than both the best route point and the best track
                                    // point found so far.
                                    if (t < tp_dis && t < aDist && t < rtPt_dis)
                                    {
                                        rtGpx = tGPX;
                                        rtPt = tpp;
                                        rtPtRoute = route;
                                        rtPt_dis = t;
                                        rtPt_grabHandle = grabHandleRTP;
                                    }
                                }
                            }
                        }

                        //Tracks
                        if (tGPX.Tracks != null)
                        {
                            foreach (Track tTrack in tGPX.Tracks)
                            {
                                if (tTrack.trkseg == null || !tTrack.ShowOnMap)
                                {
                                    continue;
                                }

                                foreach (trkseg seg in tTrack.trkseg)
                                {
                                    if (seg.TrackPoints == null || !seg.ShowOnMap)
                                    {
                                        continue;
                                    }

                                    // Track points of every visible segment of every visible track
                                    // compete for the single best track candidate.
                                    foreach (Waypoint tpp in seg.TrackPoints)
                                    {
                                        OPoint point = await tpp.Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail);
                                        bool grabHandleCurrentTp;
                                        double t = CheckPoint(aPoint, point, tpp, a100PointsInPixels, aZoom, out grabHandleCurrentTp);
                                        if (t < tp_dis && t < aDist && t < tp_dis)
                                        {
                                            trkGpx = tGPX;
                                            track = tTrack;
                                            trkSeg = seg;
                                            tp = tpp;
                                            tp_dis = t;
                                            trk_grabHandle = grabHandleCurrentTp;
                                        }
                                    }
                                }
                            }
                        }

                        // Standalone waypoints are searched only when the first WaypointsNode
                        // entry is shown on the map, so that one flag governs the whole list.
                        if (tGPX.Waypoints != null && tGPX.WaypointsNode != null && tGPX.WaypointsNode.Count != 0 && tGPX.WaypointsNode[0].ShowOnMap)
                        {
                            if (tGPX.WaypointsNode != null && tGPX.WaypointsNode.Count != 0 && tGPX.WaypointsNode[0].ShowOnMap)
                            {
                                foreach (Waypoint tpp in tGPX.Waypoints)
                                {
                                    OPoint point = await tpp.Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail);

                                    bool grabHandleWpP;
                                    double t = CheckPoint(aPoint, point, tpp, a100PointsInPixels, aZoom, out grabHandleWpP);
                                    if (t < waypoint_dis && t < aDist && t < waypoint_dis)
                                    {
                                        wpGpx = tGPX;
                                        wP = tpp;
                                        waypoint_dis = t;
                                        wP_grabHandle = grabHandleWpP;
                                    }
                                }
                            }
                        }
                    }
                }

                // A route point wins only if it is strictly nearer than both other winners, and a
                // track point wins only if it is strictly nearer than the waypoint. For example,
                // route 4, track 3 and waypoint 5 record the track point. A tie between the route
                // and the track also goes to the track.
                if ((rtGpx != null) && (rtPt_dis < tp_dis) && (rtPt_dis < waypoint_dis))
                {
                    StaticDataNew.SetAboveRouteWaypoint(rtGpx, rtPtRoute, rtPt, rtPt_grabHandle);
                    return true;
                }
                else if ((trkGpx != null) && (tp_dis < waypoint_dis))
                {
                    StaticDataNew.SetAboveTrkSegWaypoint(trkGpx, track, trkSeg, tp, trk_grabHandle);
                    return true;
                }
                else if (wpGpx != null)
                {
                    StaticDataNew.SetAboveWaypoint(wpGpx, wP, wP_grabHandle);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex, "");
            }
            finally
            {
                aboveWaypointAccess.Release();
            }

            return false;
        }

        /// <summary>
        /// Returns the distance from aMouse to the waypoint. For a selected waypoint it instead
        /// returns the distance to its grab handle when that is smaller, and sets aGrabHandle in
        /// that case.
        /// </summary>
        static private double CheckPoint(OPoint aMouse, OPoint point, Waypoint aWaypoint, double a100PointsInPixels, double aZoom, out bool aGrabHandle)
        {
            aGrabHandle = false;
            double res = CheckPoint(aMouse, point);
            // Handles are tested only when grab handles are enabled, this waypoint is selected and
            // editing is allowed.
            if (StaticSettings.GrabHandle && aWaypoint.IsSelected && StaticDataNew.AllowEdit)
            {
                // Each setting flips the handle to the negative side of its axis. Otherwise the
                // handle lies toward positive X and Y.
                int offSetX = StaticSettings.GrabHandleOffSetX ? -1 : 1;
                int offSetY = StaticSettings.GrabHandleOffSetY ? -1 : 1;
                int size = aWaypoint.WpStyle.ScaledSizeHalf(aZoom);
                // Converts the half symbol size from 100-point units to pixels. For example, a
                // half size of 10 and a100PointsInPixels of 50 give 5, so the handle sits 15 along
                // each axis from the point.
                double pixels = ((double)size / 100) * a100PointsInPixels;
                OPoint opIn = new OPoint((float)(point.X + pixels * 3 * offSetX), (float)(point.Y + pixels * 3 * offSetY), point.MapTypeId, point.LevelOfDetail);

                double handle = CheckPoint(aMouse, opIn);
                // The handle takes over only when strictly nearer, so at equal distance the point
                // itself is reported.
                if (handle < res)
                {
                    res = handle;
                    aGrabHandle = true;
                }
            }

            return res;
        }

        /// <summary>
        /// Plain Euclidean distance. It is not squared, unlike the segment distance used in
        /// AboveArc.
        /// </summary>
        static private double CheckPoint(OPoint aMouse, OPoint point)
        {
            return Math.Sqrt(Math.Pow(aMouse.X - point.X, 2) + Math.Pow(aMouse.Y - point.Y, 2));
        }
    }
}
