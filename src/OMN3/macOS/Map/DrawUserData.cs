/*
 * Draws the loaded GPX routes, tracks and waypoints, and the current GPS position, onto a
 * SkiaSharp map canvas. DrawGPXData walks each GPX that is shown and draws each visible route or
 * track segment as a polyline. It then calls PlotMarkersOnRoute or PlotMarkersOnTrack to place
 * tick and arrow markers at fixed distances along the line, and draws plain waypoints with
 * DrawWaypoint. Highlighted waypoints are collected and drawn last through HighlightPoint, so
 * their brackets sit on top. A semaphore allows one DrawGPXData pass at a time, which also
 * protects the static tTrackDistanceBreak carried from one track segment to the next.
 * DrawGPSLocationCircle is a separate entry point that draws the GPS marker rotated by the compass
 * direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OMN3Core.Map;
using OMN3.Services;
using OMN3.Util;
using SkiaSharp;
using OMN2.Map;
using OMN3.Utils;
using Polly;
using OMN3Core.Interfaces;
using OMN3.Map;
using OMN2.Grids.GPs;
using OMN2Core.Grids;
using OMN3Core.Utils;
using OMN3.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace OMN3.macOS.Map
{
    public static class DrawUserData
    {
        /// <summary>
        /// One shared anti-aliased paint, used only when drawing icon images. Line and text paints
        /// are created per call because their colour and width change.
        /// </summary>
        private static readonly SKPaint _skPaint = new SKPaint() { IsAntialias = true, };
        static int _fontSize;
        static string _fontName;
        static double tTrackDistanceBreak; // to handle stopping markers being repeated at the ends of track segments
        /// <summary>
        /// Binary semaphore (initial and maximum count 1) around DrawGPXData. It stops overlapping
        /// async draws from interleaving on the shared static tTrackDistanceBreak.
        /// </summary>
        private static readonly SemaphoreSlim drawGPXDataAccess =
           new SemaphoreSlim(initialCount: 1, maxCount: 1);
        /// <summary>
        /// Exits before taking the semaphore when there is no GPX list. Any exception raised inside
        /// the pass, including those rethrown by the helpers, is logged and ends the pass early,
        /// and the finally block always releases the semaphore.
        /// </summary>
        public static async Task DrawGPXData(SKCanvas canvas, MapRect mapRect)
        {

            if (GPXManager.GPXS == null)
            {
                return;
            }
            await drawGPXDataAccess.WaitAsync();
            try
            {
                foreach (GPX tGpx in GPXManager.GPXS)
                {
                    if (tGpx.ShowOnMap)
                    {

                            // Highlighted points are collected per GPX and drawn after that GPX's
                            // routes, tracks and waypoints, so highlights appear above ordinary
                            // points of the same file.
                            List<Waypoint> tHighlightedWaypoints = new List<Waypoint>();

                            if (tGpx.Routes != null)
                            {
                                foreach (Route route in tGpx.Routes)
                                {
                                    // A route needs only one point. With a single point, the loop
                                    // below draws a zero-length line from the point to itself.
                                    if (route.RoutePoints != null && route.RoutePoints.Count >= 1)
                                    {
                                        if (route.ShowOnMap)
                                        {

                                            // tP1 and tppFirst start at the first point, so the
                                            // first loop pass pairs point 0 with itself. Each
                                            // later pass draws from the previous point to the
                                            // current one.
                                            SKPoint tP1 = await mapRect.OPointToSkPoint(await route.RoutePoints[0].Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail));
                                            Waypoint tppFirst = route.RoutePoints[0];

                                            foreach (var tpp in route.RoutePoints)
                                            {
                                                SKPoint tP2 = await mapRect.OPointToSkPoint(await tpp.Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail));

                                                // The segment colour depends on both ends, for
                                                // example whether either end is the waypoint being
                                                // moved. See GetRouteColor.
                                                var lColor = GetRouteColor(route, tppFirst, tpp);

                                                int lWidth;
                                                // When scaling is on, the width is the style width
                                                // times the zoom, truncated. For example, width 3 at
                                                // zoom 1.5 gives (int)4.5 = 4.
                                                if (StaticSettings.ScaleDataOnMap)
                                                {
                                                    lWidth = (int)(tpp.LineStyle.LineWidth * mapRect.AbsoluteZoom);
                                                }
                                                else
                                                {
                                                    lWidth = tpp.LineStyle.LineWidth;
                                                }
                                                canvas.DrawLine(tP1, tP2, new SKPaint()
                                                {
                                                    Color = lColor,
                                                    StrokeWidth = lWidth,
                                                });
                                                // Carrying the end point forward makes the next
                                                // segment start where this one ended.
                                                tP1 = tP2;
                                                tppFirst = tpp;
                                            }
                                            // Markers are drawn after the whole route line, so
                                            // they sit on top of it. Waypoints are drawn after the
                                            // markers.
                                            await PlotMarkersOnRoute(canvas, mapRect, route);
                                            foreach (var lWp in route.RoutePoints)
                                            {
                                                // Highlighted route points are deferred rather than
                                                // drawn now. The rest are drawn at once with the
                                                // default route icon.
                                                if (ShouldHighlight(lWp))
                                                {
                                                    tHighlightedWaypoints.Add(lWp);
                                                }
                                                else
                                                {
                                                    await DrawWaypoint(canvas, mapRect, lWp, StaticSettings.DefaultRtIcon);
                                                }
                                            }

                                        }
                                    }
                                }
                            }

                            if (tGpx.Tracks != null)
                            {
                                foreach (Track track in tGpx.Tracks)
                                {
                                    // The marker distance carried across segments must start fresh
                                    // for each track. Otherwise the leftover from the previous
                                    // track would shift this track's first marker.
                                    tTrackDistanceBreak = 0; // need to reset this for each track

                                    if (track.trkseg != null && track.trkseg.Any())
                                    {
                                        if (track.ShowOnMap)
                                        {

                                            foreach (trkseg seg in track.trkseg)
                                            {
                                                // A segment is drawn only if it has at least two
                                                // points. A single-point segment is skipped
                                                // entirely, including its markers and waypoint
                                                // icons.
                                                if (seg.TrackPoints != null && seg.TrackPoints.Count >= 2)
                                                {
                                                    if (seg.ShowOnMap)
                                                    {


                                                        SKPoint tP1 = await mapRect.OPointToSkPoint(await seg.TrackPoints[0].Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail));
                                                        Waypoint tppFirst = seg.TrackPoints[0];

                                                        foreach (var tpp in seg.TrackPoints)
                                                        {
                                                            SKPoint tP2 = await mapRect.OPointToSkPoint(await tpp.Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail));
                                                            

                                                            // Track colour also depends on segment hover state
                                                            // and on the globally hovered track. See
                                                            // GetTrackColor.
                                                            var lColor = GetTrackColor(track, seg, tppFirst, tpp);

                                                            int lWidth;
                                                            if (StaticSettings.ScaleDataOnMap)
                                                            {
                                                                lWidth = (int)(tpp.LineStyle.LineWidth * mapRect.AbsoluteZoom);
                                                            }
                                                            else
                                                            {
                                                                lWidth = tpp.LineStyle.LineWidth;
                                                            }
                                                            canvas.DrawLine(tP1, tP2, new SKPaint()
                                                            {
                                                                Color = lColor,
                                                                StrokeWidth = lWidth,
                                                            });
                                                            tP1 = tP2;
                                                            tppFirst = tpp;
                                                        }
                                                        // Each segment is marked separately, but the marker
                                                        // offset carries on from segment to segment through
                                                        // tTrackDistanceBreak.
                                                        await PlotMarkersOnTrack(canvas, mapRect, track, seg);
                                                        foreach (var lWp in seg.TrackPoints)
                                                        {
                                                            if (ShouldHighlight(lWp))
                                                            {
                                                                tHighlightedWaypoints.Add(lWp);
                                                            }
                                                            else
                                                            {
                                                                await DrawWaypoint(canvas, mapRect, lWp, OMN3.Util.StaticSettings.DefaultTkIcon);
                                                            }
                                                        }

                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }

                            // Stand-alone waypoints are drawn only if the first entry of
                            // WaypointsNode is set to show. That single flag governs the whole
                            // waypoint list of this GPX.
                            if (tGpx.Waypoints != null && tGpx.Waypoints.Any() && tGpx.WaypointsNode[0].ShowOnMap)
                            {
                                foreach (Waypoint lWp in tGpx.Waypoints)

                                {
                                    if (ShouldHighlight(lWp))
                                    {
                                        tHighlightedWaypoints.Add(lWp);
                                    }
                                    else
                                    {
                                        await DrawWaypoint(canvas, mapRect, lWp, OMN3.Util.StaticSettings.DefaultWpIcon);
                                    }

                                }


                            }
                            // Each deferred point is drawn again in full with the waypoint icon,
                            // then overlaid with its highlight. Its screen position is computed
                            // here because HighlightPoint needs the SKPoint.
                            foreach (var lPoint in tHighlightedWaypoints)
                            {

                                var tpp = lPoint;
                                var tP1 = await mapRect.OPointToSkPoint(await tpp.Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail));
                                await DrawWaypoint(canvas, mapRect, tpp, OMN3.Util.StaticSettings.DefaultWpIcon);
                                HighlightPoint(canvas, mapRect, tpp, tP1);
                            }
                        

                    }
                }
                return;
            }
            catch (Exception tEx)
            {
                omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(tEx, "");
                return;
            }
            finally
            {
                drawGPXDataAccess.Release();
            }
        }

        /// <summary>
        /// Draws the icon centred on the point, then stacks text to its right: name, comment lines,
        /// then description lines. Any exception is logged and swallowed, so one bad waypoint does
        /// not stop the rest of the pass.
        /// </summary>
        private static async Task DrawWaypoint(SKCanvas canvas, MapRect mapRect, Waypoint wp, string aDefaultIcon)
        {
            try { 
                var wPt = await mapRect.OPointToSkPoint(await wp.Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail));
                // draw image
                int lSize = wp.WpStyle.ScaledSizeHalf(mapRect.AbsoluteZoom);
                if (wp.WpStyle.ShowIcon && !string.IsNullOrEmpty(wp.sym))
                {
                    var lSkImage = IconManager.GetIconSkImageFromCache(wp.sym);
                    if (lSkImage != null)
                    {
                        var fRect = new SKRect((int)wPt.X - lSize, (int)wPt.Y - lSize, (int)wPt.X + lSize, (int)wPt.Y + lSize);
                        canvas.DrawImage(lSkImage, fRect, _skPaint);
                    }
                    else
                    {
                        // On a cache miss no icon is drawn in this pass.
                        // IconManager.GetIconSKImage is called with the symbol and the default
                        // icon name instead, and its result is not used here.
                        IconManager.GetIconSKImage(wp.sym, aDefaultIcon);
                    }
                }

                // Returns early when no text is enabled, which skips building the text paint and
                // typeface.
                if (!wp.WpStyle.ShowName && !wp.WpStyle.ShowComment && !wp.WpStyle.ShowDescription)
                    return;

                int lOffset = wp.WpStyle.ScaledSizeHalf(mapRect.AbsoluteZoom);

                // Font size is multiplied by the zoom only when data scaling is on, matching how
                // line widths are scaled.
                var lScale = StaticSettings.ScaleDataOnMap ? mapRect.AbsoluteZoom : 1;
                // currentY is the text baseline. It starts at the point's Y and grows by each
                // drawn line's measured height, which stacks the lines downward.
                float currentY = wPt.Y;

                // string measurements    
                var tPaint = new SKPaint()
                {
                    TextSize = wp.WpStyle.FontSize * lScale,
                    Color = wp.WpStyle.TextSKColor(),
                    Typeface = SKTypeface.FromFamilyName(
                    wp.WpStyle.Font),

                };

                if (wp.WpStyle.ShowName)
                {
                    if (!string.IsNullOrEmpty(wp.name))
                    {
                        SKRect textBounds = new SKRect();
                        // MeasureText fills textBounds relative to the baseline. Top is normally
                        // negative, which is why the background rectangle below starts at Y + Top.
                        tPaint.MeasureText(wp.name, ref textBounds);

                        // Text starts lOffset to the right of the point, which is the icon's
                        // half-size, so it begins at the icon's right edge.
                        SKPoint textLocation = new SKPoint(wPt.X + lOffset, currentY);
                        // account for the height
                        currentY = currentY + textBounds.Height;

                        if (wp.WpStyle.BackgroundUse)
                        {
                            // The background is a filled rectangle with the measured text's width
                            // and height, drawn before the text so the text lies on top.
                            canvas.DrawRect(textLocation.X, textLocation.Y + textBounds.Top, textBounds.Width, textBounds.Height, new SKPaint() { Color = wp.WpStyle.BackgroundSKColor() });
                        }
                        canvas.DrawText(wp.name, textLocation.X, textLocation.Y, tPaint);
                    }
                }
                if (wp.WpStyle.ShowComment && !string.IsNullOrEmpty(wp.cmt))
                {
                    // handle multiple line comments
                    SKRect textBounds = new SKRect();

                    // Comments are split on "\n" only. Each line is measured separately, and the
                    // same textBounds is reused for every line.
                    var lines = wp.cmt.Split("\n");
                    foreach (string line in lines)
                    {
                        tPaint.MeasureText(line, ref textBounds);
                        SKPoint textLocation = new SKPoint(wPt.X + lOffset, currentY);
                        if (wp.WpStyle.BackgroundUse)
                        {
                            canvas.DrawRect(textLocation.X, textLocation.Y + textBounds.Top, textBounds.Width, textBounds.Height, new SKPaint() { Color = wp.WpStyle.BackgroundSKColor() });
                        }

                        // The line is drawn at the current baseline, and the baseline then moves
                        // down by that line's own measured height. Short lines therefore advance
                        // less than tall ones.
                        canvas.DrawText(line, textLocation.X, currentY, tPaint);
                        currentY = currentY + textBounds.Height;
                    }
                }

                if (wp.WpStyle.ShowDescription && !string.IsNullOrEmpty(wp.desc))
                {
                    // handle multiple line descriptions
                    SKRect textBounds = new SKRect();

                    // Descriptions use the same layout as comments and continue from wherever the
                    // comment lines stopped.
                    var lines = wp.desc.Split("\n");
                    foreach (string line in lines)
                    {
                        tPaint.MeasureText(line, ref textBounds);
                        SKPoint textLocation = new SKPoint(wPt.X + lOffset, currentY);
                        if (wp.WpStyle.BackgroundUse)
                        {
                            canvas.DrawRect(textLocation.X, textLocation.Y + textBounds.Top, textBounds.Width, textBounds.Height, new SKPaint() { Color = wp.WpStyle.BackgroundSKColor() });
                        }

                        canvas.DrawText(line, textLocation.X, currentY, tPaint);
                        currentY = currentY + textBounds.Height;
                    }
                }
            }
            catch (Exception tEx)
            {
                omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(tEx, "");
            }

        }

        /// <summary>
        /// A point is highlighted if it is hovered, if it is selected, or if it is the waypoint
        /// being moved while editing is allowed and the edit colour is enabled. The moving waypoint
        /// is matched by Id, not by reference.
        /// </summary>
        private static bool ShouldHighlight(Waypoint wp)
        {
            try { 
            return (StaticDataNew.AllowEdit && StaticDataNew.MovingWaypoint != null && StaticDataNew.MovingWaypoint.Id == wp.Id && StaticSettings.EditUse)
                            || wp.MouseOver
                            || wp.IsSelected;
            }
            catch (Exception tEx)
            {
                // Logs the exception and rethrows the object LogException returns. In DrawGPXData
                // the outer catch then logs it and ends the pass.
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(tEx, "");
            }
        }

        /// <summary>
        ///  double distance between markers; use same algorithm as for waypoints to decide which trackpoint to mark on original
        /// lines and to work out the bearing of the line segment.
        /// </summary>
        /// <param name="aTrack"></param>
        /// <param name="aSeg"></param>
        /// <returns></returns>
        private static async Task PlotMarkersOnTrack(SKCanvas canvas, MapRect mapRect, Track aTrack, trkseg aSeg)
        {
            // Walks the segment's points in order, comparing each point's GetTotalDistance with
            // the next marker distance. tTrackDistanceBreak is a static shared across segments, so
            // the spacing continues over segment boundaries within one track.
            try { 
                var tWaypoints = aSeg?.TrackPoints;
                if (tWaypoints == null || tWaypoints.Count < 1)
                {
                    return;
                }

                // The setting is converted by DisplayStrings.MiOrKminMetres. The result is
                // compared with GetTotalDistance values, so the two must be in the same unit.
                double tMarkerDistnace = DisplayStrings.MiOrKminMetres(StaticSettings.MarkersDistance);
                // In single-marker mode the spacing is half the whole track's distance, not the
                // segment's, so the one marker lands at the track midpoint.
                if (StaticSettings.MarkersShowOnlyOne)
                {
                    double md = await aTrack?.GetDistance();
                    tMarkerDistnace = md / 2;
                }

                // Near-zero means a fresh track, since DrawGPXData resets the value to 0. It can
                // also mean a previous segment ended almost exactly on a marker. In either case
                // the first marker is placed one spacing ahead.
                if (Math.Abs(tTrackDistanceBreak) < 0.01)
                {
                    tTrackDistanceBreak += tMarkerDistnace;
                }


                Waypoint tBefore = null;
                double azimuth1To2 = 0;
                double azimuth2To1 = 0;
                // Iterates over a ToList copy of the points.
                foreach (Waypoint aWaypoint in tWaypoints.ToList())
                {

                    // A while loop rather than an if, so one long leg can hold several markers.
                    // tBefore is null on the first point, so no marker can fall before the
                    // segment's first point.
                    while (await aWaypoint?.GetTotalDistance() > tTrackDistanceBreak && tBefore != null)
                    {
                        Waypoint tAfter = aWaypoint;

                        var color = GetTrackColor(aTrack, aSeg, tBefore, tAfter);
                        int lWidth;
                        if (StaticSettings.ScaleDataOnMap)
                        {
                            lWidth = (int)(tAfter.LineStyle.LineWidth * mapRect.AbsoluteZoom);
                        }
                        else
                        {
                            lWidth = tAfter.LineStyle.LineWidth;
                        }

                        // one can calculate the position of a point moved the amount of excess distance if there is a bearing beforehand
                        var moveDistance = tTrackDistanceBreak - await tBefore.GetTotalDistance();

                        // get the bearing
                        Vincenty.vincentyFormula(tBefore.lat, tBefore.lon, tAfter.lat, tAfter.lon, ref azimuth1To2, ref azimuth2To1);
                        // now udate the position
                        var destPoint = Vincenty.destinationPointByVincenty(tBefore.lat, tBefore.lon, azimuth2To1, moveDistance);

                        // gp destpoint gives the new location on the line - it is NOT the new point distance nautical miles away
                        var tP = await mapRect?.WGS84PtToSkPoint(new wgs84Pt(destPoint.xValue, destPoint.yValue));
                        // The leg's screen direction comes from the two end points. This
                        // direction, not the geodesic bearing, sets the tick and arrow
                        // orientation.
                        var p1 = await mapRect?.OPointToSkPoint(await tBefore.Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail));
                        var p2 = await mapRect?.OPointToSkPoint(await tAfter.Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail));
                        var tP2 = p2;
                        var x = tP2.X - p1.X;
                        var y = tP2.Y - p1.Y;
                        var length = Math.Sqrt(x * x + y * y);

                        if (length < 1) // anything closer you cant tell if its a tick or an arrow!
                            length = 1; // to stop a divide by zero further down when markers a really close
                        // (normalX, -normalY) is perpendicular to the leg direction (x, y), scaled
                        // to three line widths. For example, a horizontal leg (x=10, y=0) with
                        // width 2 gives normalX 0 and normalY 6, a vertical tick 12 px long.
                        var normalX = y / length * lWidth * 3; // this sets the marker width - currently x3 the line width
                        var normalY = x / length * lWidth * 3;


                        var pK = new SKPaint()
                        {
                            Color = color,
                            StrokeWidth = lWidth,
                        };

                        if (tAfter.LineStyle.MarkersTick)
                        {
                            // The tick runs from marker minus the normal to marker plus the
                            // normal, so it is centred on the line. Coincident end points give
                            // zero normals and a tick that collapses to a point.
                            canvas.DrawLine((int)(tP.X - normalX), (int)(tP.Y + normalY),
                            (int)(tP.X + normalX), (int)(tP.Y - normalY), pK);
                        }

                        if (tAfter.LineStyle.MarkersArrow)
                        {
                            // (lineX, lineY) lies twice the normal length back along the leg from
                            // the marker. For the horizontal example this is 12 px behind the
                            // marker, so the barbs meet at the marker and the arrow points from
                            // tBefore toward tAfter.
                            var lineX = tP.X - normalY * 2;
                            var lineY = tP.Y - normalX * 2;
                            // need to draw "barbs" of arrow which lights below
                            canvas.DrawLine(tP.X, tP.Y,
                                (int)(lineX - normalX), (int)(lineY + normalY), pK);
                            canvas.DrawLine(tP.X, tP.Y,
                                (int)(lineX + normalX), (int)(lineY - normalY), pK); // reverse points so doesn't overlap
                        }

                        // Moves the break one spacing further and re-tests the same point, so a
                        // leg that crosses several breaks gets several markers.
                        tTrackDistanceBreak = tTrackDistanceBreak + tMarkerDistnace;
                    }

                    // tBefore is updated only after all markers up to this point are placed, so
                    // each marker is projected from the start of the leg that holds it.
                    tBefore = aWaypoint;
                }

                // reset the tweaking on tTrackDistanceBreak to allow for multiple trkseg
                var x0 = tTrackDistanceBreak - await aSeg.GetDistance();
                tTrackDistanceBreak = x0;

                return;
            }
            catch (Exception tEx)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(tEx, "");
            }
        }

        /// <summary>
        /// Same marker algorithm as PlotMarkersOnTrack, but the break distance is a local that
        /// starts at one spacing for each route. No state carries between routes.
        /// </summary>
        private static async Task PlotMarkersOnRoute(SKCanvas canvas, MapRect mapRect, Route aRoute)
        {
            try { 
                var tWaypoints = aRoute.RoutePoints;
                if (tWaypoints == null || tWaypoints.Count < 1)
                {
                    return;
                }

                double tMarkerDistnace = DisplayStrings.MiOrKminMetres(OMN3.Util.StaticSettings.MarkersDistance);
                if (StaticSettings.MarkersShowOnlyOne)
                {
                    // In single-marker mode the spacing is half the route distance, giving one
                    // marker at the route midpoint.
                    double md = await aRoute.GetDistance();
                    tMarkerDistnace = md / 2;
                }
                double tDistanceBreak = tMarkerDistnace;

                Waypoint tBefore = null;
                double azimuth1To2 = 0;
                double azimuth2To1 = 0;
                foreach (Waypoint aWaypoint in tWaypoints.ToList())
                {

                    // Worked example with spacing 1000 and point totals 0, 800 and 2300. The point
                    // at 800 is below the break. At 2300 a marker is drawn 200 past the 800 point,
                    // the break becomes 2000, a second marker follows 1200 past it, and the break
                    // ends at 3000.
                    while (await aWaypoint.GetTotalDistance() > tDistanceBreak && tBefore != null)
                    {
                        Waypoint tAfter = aWaypoint;


                        var color = GetRouteColor(aRoute, tBefore, tAfter);
                        int lWidth;
                        if (StaticSettings.ScaleDataOnMap)
                        {
                            lWidth = (int)(tAfter.LineStyle.LineWidth * mapRect.AbsoluteZoom);
                        }
                        else
                        {
                            lWidth = tAfter.LineStyle.LineWidth;
                        }

                        // one can calculate the position of a point moved the amount of excess distance if there is a bearing beforehand
                        var moveDistance = tDistanceBreak - await tBefore.GetTotalDistance();

                        // get the bearing
                        Vincenty.vincentyFormula(tBefore.lat, tBefore.lon, tAfter.lat, tAfter.lon, ref azimuth1To2, ref azimuth2To1);
                        // now udate the position
                        var destPoint = Vincenty.destinationPointByVincenty(tBefore.lat, tBefore.lon, azimuth2To1, moveDistance);

                        // gp destpoint gives the new location on the line - it is NOT the new point distance nautical miles away
                        // but as one is using the same algorithm to convert the route points to SKPoints it should be OK.
                        var tP = await mapRect.WGS84PtToSkPoint(new wgs84Pt(destPoint.xValue, destPoint.yValue));
                        var p1 = await mapRect.OPointToSkPoint(await tBefore.Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail));

                        var tP2 = await mapRect.OPointToSkPoint(await tAfter.Point(mapRect.MapTypeId, mapRect.MaxLevelOfDetail));
                        var x = tP2.X - p1.X;
                        var y = tP2.Y - p1.Y;
                        var length = Math.Sqrt(x * x + y * y);
                        if (length < 1) // anything closer you cant tell if its a tick or an arrow!
                            length = 1; // to stop a divide by zero further down when markers a really close
                        // Same perpendicular construction as for tracks: the tick half-length is
                        // three times the scaled line width.
                        var normalX = y / length * lWidth * 3; // this sets the marker width - currently x3 the line width
                        var normalY = x / length * lWidth * 3;

                        var pK = new SKPaint()
                        {
                            Color = color,
                            StrokeWidth = lWidth,
                        };

                        if (tAfter.LineStyle.MarkersTick)
                        {
                            canvas.DrawLine((int)(tP.X - normalX), (int)(tP.Y + normalY),
                            (int)(tP.X + normalX), (int)(tP.Y - normalY), pK);
                        }

                        if (tAfter.LineStyle.MarkersArrow)
                        {
                            // The arrow base is twice the marker's half-width back along the leg.
                            // The two barbs drawn next splay out from the marker toward it.
                            var lineX = tP.X - normalY * 2;
                            var lineY = tP.Y - normalX * 2;

                            // need to draw "barbs" of arrow which lights below
                            canvas.DrawLine(tP.X, tP.Y,
                                (int)(lineX - normalX), (int)(lineY + normalY), pK);
                            canvas.DrawLine(tP.X, tP.Y,
                                (int)(lineX + normalX), (int)(lineY - normalY), pK); // reverse points so doesn't overlap
                        }

                        // The next marker is one spacing further along the route.
                        tDistanceBreak = tDistanceBreak + tMarkerDistnace;
                    }

                    tBefore = aWaypoint;
                }
                return;
            }
            catch (Exception tEx)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(tEx, "");
            }


        }

       
     
        /// <summary>
        /// Picks the colour for the leg ending at aWp2, in priority order. First, if either end is
        /// the moving waypoint, the edit colour is used when it is enabled, otherwise the line
        /// colour. Next come the route-hover rules. Then the selected colour, and finally the leg's
        /// own line colour from aWp2's style.
        /// </summary>
        private static SKColor GetRouteColor(Route aRoute, Waypoint aWp1, Waypoint aWp2)
        {

            try
            {
                SKColor tRetVal;

                // Reference equality is used here, unlike the Id comparison in ShouldHighlight.
                if (aWp1 == StaticDataNew.MovingWaypoint || aWp2 == StaticDataNew.MovingWaypoint)
                {
                    tRetVal = (StaticSettings.EditUse) ? StaticSettings.EditSKColor : aWp2.LineStyle.LineSKColor();
                }
                else if (aRoute.MouseOver)
                {
                    // When the leg ends at the arc under the cursor and no waypoint is being
                    // added, the order is primary hover, then selected, then secondary hover, then
                    // line colour. When a waypoint is being added, the order is edit, then
                    // selected, then line colour.
                    if (aWp2 == StaticDataNew.AboveRouteArc1)
                    {
                        // fake - we are actually hovering over a node associated with the next waypoint
                        tRetVal = (StaticDataNew.WaypointToAdd == null) ?
                        (StaticSettings.PrimaryHoverUse) ? StaticSettings.PrimaryHoverSKColor : aWp2.IsSelected ? StaticSettings.SelectedSKColor: (StaticSettings.SecondaryHoverUse) ? StaticSettings.SecondaryHoverSKColor : aWp2.LineStyle.LineSKColor()
                        : (StaticSettings.EditUse) ? StaticSettings.EditSKColor : aWp2.IsSelected ? StaticSettings.SelectedSKColor : aWp2.LineStyle.LineSKColor();
                    }
                    else
                    {
                        // Other legs of a hovered route use selected, then secondary hover, then
                        // line colour. Primary hover is only for the arc under the cursor.
                        tRetVal = aWp2.IsSelected ? StaticSettings.SelectedSKColor : (StaticSettings.SecondaryHoverUse) ? StaticSettings.SecondaryHoverSKColor : aWp2.LineStyle.LineSKColor();
                    }
                }
                else if (aWp2.IsSelected)
                {
                    tRetVal = StaticSettings.SelectedSKColor;
                }

                else
                {
                    tRetVal = aWp2.LineStyle.LineSKColor();
                }
                return tRetVal;
            }
            catch (Exception tEx)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(tEx, "");
            }
        }

        /// <summary>
        /// Same priority rules as GetRouteColor. The hover test is true when this segment is
        /// hovered, or when StaticDataNew.AboveTrack is set and hovered; aTrack itself is not
        /// consulted.
        /// </summary>
        private static SKColor GetTrackColor(Track aTrack, trkseg aTrkSeg, Waypoint aWp1, Waypoint aWp2)
        {

            try
            {
                SKColor tRetVal;

                if (aWp1 == StaticDataNew.MovingWaypoint || aWp2 == StaticDataNew.MovingWaypoint)
                {
                    tRetVal = (StaticSettings.EditUse) ? StaticSettings.EditSKColor : aWp2.LineStyle.LineSKColor();
                }
                else if (aTrkSeg.MouseOver || StaticDataNew.AboveTrack != null && StaticDataNew.AboveTrack.MouseOver)
                {
                    if (aWp2 == StaticDataNew.AboveRouteArc1)
                    {
                        tRetVal = (StaticDataNew.WaypointToAdd == null) ?
                        (StaticSettings.PrimaryHoverUse) ? StaticSettings.PrimaryHoverSKColor : aWp2.IsSelected ? StaticSettings.SelectedSKColor : (StaticSettings.SecondaryHoverUse) ? StaticSettings.SecondaryHoverSKColor : aWp2.LineStyle.LineSKColor()
                            : (StaticSettings.EditUse) ? StaticSettings.EditSKColor : aWp2.IsSelected ? StaticSettings.SelectedSKColor : aWp2.LineStyle.LineSKColor();
                    }
                    else
                    {
                        tRetVal = aWp2.IsSelected ? StaticSettings.SelectedSKColor : (StaticSettings.SecondaryHoverUse) ? StaticSettings.SecondaryHoverSKColor : aWp2.LineStyle.LineSKColor();
                    }
                }
                else if (aWp2.IsSelected)
                {
                    tRetVal = StaticSettings.SelectedSKColor;
                }

                else
                {
                    tRetVal = aWp2.LineStyle.LineSKColor();
                }
                return tRetVal;
            }
            catch (Exception tEx)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(tEx, "");
            }
        }

        /// <summary>
        /// Chooses the highlight colour for a deferred point. A hovered point with neither hover
        /// colour enabled and not selected gets no highlight, though its icon was already drawn.
        /// </summary>
        private static void HighlightPoint(SKCanvas canvas, MapRect mapRect, Waypoint wp, SKPoint tP1)
        {
            if (canvas == null || mapRect == null)
            { return; }
            try
            {
                // The moving-waypoint test is the same one as in ShouldHighlight, so a point
                // collected for that reason gets the edit colour.
                if (StaticDataNew.AllowEdit && StaticDataNew.MovingWaypoint != null && StaticDataNew.MovingWaypoint.Id == wp.Id
                    && StaticSettings.EditUse)
                {
                    HighlightWaypoint(canvas, mapRect, tP1, wp, StaticSettings.EditSKColor); // WYSIWYG
                   
                }
                else if (wp.MouseOver)
                {

                    if (StaticSettings.PrimaryHoverUse)
                    {
                        HighlightWaypoint(canvas, mapRect, tP1, wp, StaticSettings.PrimaryHoverSKColor);
                    }
                    else if (StaticSettings.SecondaryHoverUse)
                    {
                        HighlightWaypoint(canvas, mapRect, tP1, wp, StaticSettings.SecondaryHoverSKColor);
                    }
                    else if (wp.IsSelected)
                    {
                        HighlightWaypoint(canvas, mapRect, tP1, wp, StaticSettings.SelectedSKColor);
                    }

                }
                else if (wp.IsSelected)
                {
                    HighlightWaypoint(canvas, mapRect, tP1, wp, StaticSettings.SelectedSKColor);
                }
            }
            catch (Exception tEx)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(tEx, "");
            }
        }

        /// <summary>
        /// Draws corner brackets at the icon's half-size. For a selected point with editing allowed
        /// and grab handles enabled, it also draws a handle offset diagonally by three half-sizes.
        /// </summary>
        private static void HighlightWaypoint(SKCanvas canvas, MapRect mapRect, SKPoint pt, Waypoint aWp, SKColor aColour)
        {
            if (canvas == null || mapRect == null)
            { return; }
            try
            {
                
                int lSize = aWp.WpStyle.ScaledSizeHalf(mapRect.AbsoluteZoom);
              
                MarkWaypoint(canvas, mapRect, pt, aColour, lSize);

                // Each offset is -1 or 1 and chooses the side on which the handle sits.
                int OffSetX = (StaticSettings.GrabHandleOffSetX) ? -1 : 1;
                int OffSetY = (StaticSettings.GrabHandleOffSetY) ? -1 : 1;
                if (StaticSettings.GrabHandle && aWp.IsSelected && StaticDataNew.AllowEdit)
                {

                    // With lSize 8 and both offsets 1, the handle centre is at pt + (24,24). The
                    // joining line runs from pt + (8,8) to pt + (16,16), so it stays clear of both
                    // the brackets and the handle.
                    SKPoint tP2 = new SKPoint(pt.X + (lSize * 3 * OffSetX), pt.Y + (lSize * 3 * OffSetY));
                    canvas.DrawLine(pt.X + (lSize * OffSetX), pt.Y + (lSize * OffSetY),
                        tP2.X - (lSize * OffSetX), tP2.Y - (lSize * OffSetY),
                        new SKPaint()
                        {
                            Color = aColour,
                            StrokeWidth = 3,
                        });
                    MarkWaypointHandle(canvas, mapRect, tP2, aColour, lSize);
                }

            }
            catch (Exception tEx)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(tEx, "");
            }

        }

        /// <summary>
        /// Draws four L-shaped corner brackets around a square of half-side w centred on pt. The
        /// existing corner labels follow the code's own naming.
        /// </summary>
        private static void MarkWaypoint(SKCanvas canvas, MapRect mapRect, SKPoint pt, SKColor aColour, int w)
        {
            if (canvas == null || mapRect == null)
            { return; }
            try
            {
                // The half-side is raised to at least 5, so tiny icons still get visible brackets.
                // hw is half of w as a float, so each bracket arm is w - hw long. For example, w
                // 10 gives hw 5 and arms 5 px long.
                w = Math.Max(w, 5);
                float hw = (float)(w - (w / 2D));

                var tPaint = new SKPaint()
                {
                    Color = aColour,
                    StrokeWidth = 3,

                };

                // top right
                canvas.DrawLine(pt.X - w, pt.Y + hw, pt.X - w, pt.Y + w, tPaint);
                canvas.DrawLine(pt.X - w, pt.Y + w, pt.X - hw, pt.Y + w, tPaint);
                // top left
                canvas.DrawLine(pt.X + w, pt.Y + hw, pt.X + w, pt.Y + w, tPaint);
                canvas.DrawLine(pt.X + w, pt.Y + w, pt.X + hw, pt.Y + w, tPaint);
                // bottom right
                canvas.DrawLine(pt.X - w, pt.Y - hw, pt.X - w, pt.Y - w, tPaint);
                canvas.DrawLine(pt.X - w, pt.Y - w, pt.X - hw, pt.Y - w, tPaint);
                //bottom left
                canvas.DrawLine(pt.X + w, pt.Y - hw, pt.X + w, pt.Y - w, tPaint);
                canvas.DrawLine(pt.X + w, pt.Y - w, pt.X + hw, pt.Y - w, tPaint);
            }
            catch (Exception tEx)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(tEx, "");
            }
        }

        /// <summary>
        /// Draws four chevrons, one toward each corner of a square of half-side w around pt,
        /// forming the grab-handle mark.
        /// </summary>
        private static void MarkWaypointHandle(SKCanvas canvas, MapRect mapRect, SKPoint pt, SKColor aColour, int w)
        {
            if (canvas == null || mapRect == null)
            { return; }
            try
            {
                // Integer division, so w 10 gives hw 2 and w under 4 gives 0. Each chevron then
                // meets at a single point on each axis.
                int hw = w / 4;
                var tPaint = new SKPaint()
                {
                    Color = aColour,
                    StrokeWidth = 5,
                };

                // top left
                canvas.DrawLine(pt.X - hw, pt.Y, pt.X - w, pt.Y + w, tPaint);
                canvas.DrawLine(pt.X - w, pt.Y + w, pt.X, pt.Y + hw, tPaint);
                // top right
                canvas.DrawLine(pt.X + hw, pt.Y, pt.X + w, pt.Y + w, tPaint);
                canvas.DrawLine(pt.X + w, pt.Y + w, pt.X, pt.Y + hw, tPaint);
                // bottom left
                canvas.DrawLine(pt.X - hw, pt.Y, pt.X - w, pt.Y - w, tPaint);
                canvas.DrawLine(pt.X - w, pt.Y - w, pt.X, pt.Y - hw, tPaint);
                //bottom right
                canvas.DrawLine(pt.X + hw, pt.Y, pt.X + w, pt.Y - w, tPaint);
                canvas.DrawLine(pt.X + w, pt.Y - w, pt.X, pt.Y - hw, tPaint);
            }
            catch (Exception tEx)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(tEx, "");
            }
        }

        /// <summary>
        /// Returns without drawing if the canvas or map is missing, or the GPS service has no
        /// location grid point.
        /// </summary>
        public static async Task DrawGPSLocationCircle(SKCanvas canvas, MapRect mapRect)
        {
            if (canvas == null || mapRect == null)
                return;
            var tConnect = Startup.ServiceProvider.GetService<IGPSConnectionService>();
            if (tConnect?.Location?.GridPoint == null)
            {
                return;
            }
            try
            {
                var lIconSize = StaticSettings.GpsIconSize;

                // The GPS position is converted from WGS84 directly, not through a grid point as
                // the waypoints are.
                var tPt = await mapRect?.WGS84PtToSkPoint(tConnect.Location.Wgs84Pt);
                var tCentre = tPt;
                // tSize is the icon's side length in pixels, scaled by zoom and truncated when
                // data scaling is on.
                var tSize = (StaticSettings.ScaleDataOnMap) ? (int)(lIconSize * mapRect?.AbsoluteZoom) : lIconSize;
                var tRect = new SKRect(tCentre.X - tSize / 2f, tCentre.Y - tSize / 2f, tCentre.X + tSize / 2f, tCentre.Y + tSize / 2f);
                // The compass direction is cast from a nullable value.
                var tRoatationangle = (float)StatsViewModel.SharedVM?.CompassDirection;

                // Save and Restore bracket the rotation, so the rotation about the marker centre
                // does not affect anything drawn on the canvas afterwards.
                canvas?.Save();
                canvas?.RotateDegrees(tRoatationangle, tCentre.X, tCentre.Y);
                if (StaticSettings.GpsUseIcon)
                {
                    var lg = StaticSettings.GpsIcon;
                    if (!string.IsNullOrEmpty(lg))
                    {
                        var lSkImage = IconManager.GetIconSkImageFromCache(lg);
                        if (lSkImage != null)
                        {
                            canvas?.DrawImage(lSkImage, tRect, _skPaint);
                        }
                        else
                        {
                            // As with waypoints, a cache miss draws nothing this pass.
                            // GetIconSKImage is called with an empty default name.
                            IconManager.GetIconSKImage(lg, "");
                        }
                    }
                }
                else
                {
                    SKPaint paint = new SKPaint()
                    {
                        Style = SKPaintStyle.Fill,
                        Color = StaticSettings.GpsIconCSkColor,
                    };

                    // The circle uses tSize as its radius, so it is twice as wide as the icon
                    // rectangle of the same setting. The same paint is then switched to a 6 px
                    // stroke for the ring.
                    canvas?.DrawCircle(tCentre, tSize, paint);
                    paint.Style = SKPaintStyle.Stroke;
                    paint.StrokeWidth = 6;
                    paint.Color = StaticSettings.GpsIconRSkColor;
                    canvas?.DrawCircle(tCentre, tSize, paint);
                    // The line points straight up before the rotation, so after the rotation it
                    // shows the compass direction and reaches a quarter of the radius beyond the
                    // ring.
                    canvas?.DrawLine(tCentre.X, tCentre.Y, tCentre.X, tCentre.Y - tSize * 1.25f, paint); // Pointer to point on map.
                }
                canvas?.Restore();
            }
            catch (Exception tEx)
            {
                // Errors are logged and swallowed, so a failed GPS marker does not abort the
                // caller's redraw.
                omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(tEx, "");
            }
        }
    }
}
