/*
 * Turns mouse events on the map into GPX edits: plotting a new or continued route one point per
 * click, dragging existing waypoints, inserting a waypoint into a route or track arc by dragging
 * from it, and dropping standalone waypoints. Most state lives in shared StaticDataNew fields (the
 * Above* fields read after calls to the hit-test GPXSelection.AboveObject, SelectedRouteArc1/2,
 * WaypointToAdd, MovingWaypoint, PlottingRoute), and ForceRepaint is set after each visible
 * change. A press prepares an action, moves carry it out once the pointer travels more than one
 * pixel, and the release either treats a near-stationary press as a click that selects or adds, or
 * ends a drag. StartRouteAsync or ContinueRouteAsync must run first to set the route that plotting
 * clicks extend, and EndRoute turns plotting off.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using OMN2.Grids.GPs;
using OMN2.Map;
using OMN2.ViewModels;
using OMN3.Models;
using OMN3.Util;
using OMN3.Utils;
using OMN3.ViewModels;
using OMN3Core.Interfaces.CoreWindows;
using OMN3Core.Map;
using OMN3Core.OGrids;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.Services
{
    internal class RouteService : Interfaces.IRouteService
    {
        /// <summary>
        /// Runs under the static addWaypoitAccess semaphore, so it never overlaps the
        /// waypoint-adding methods or ContinueRouteAsync, even across instances. The finally block
        /// releases it on every path, including the early returns.
        /// </summary>
        public async Task OnLeftMouseDownAsync(SKPoint aPoint, MapRect mapRect, double aZoom)
        {//sets private SKPoint mouseLeftdown variable and does a hittest.
            await addWaypoitAccess.WaitAsync();

            try
            {
                // Both positions are stored before the mapRect null check, so OnLeftMouseUpAsync
                // can still tell a click from a drag when no map is available.
                CurrentMouse = aPoint;
                LeftMouseDown = aPoint;
                if (mapRect == null) { return; }

                // The hit radius is 20 screen pixels per unit of zoom, with a floor of 5, before
                // conversion to point pixels: zoom 0.2 gives 4, raised to 5, and zoom 2 gives 40.
                int maxPixels = mapRect.SKPixelsToPointPixels((int)Math.Max(20 * aZoom, 5));
                int maxPixelsHandles = mapRect.SKPixelsToPointPixels(100);
                OPoint point = mapRect.SKPointToMaxLevelOfDetailOPoint(aPoint);
                // The hit-test is skipped while plotting, because every press then only prepares a
                // new route point.
                if (!StaticDataNew.PlottingRoute)
                {
                    OMN2Core.GPX.GPXSelection.AboveObject(point, maxPixels, maxPixelsHandles, aZoom, mapRect);
                }

                // _move is the reference for the drag threshold in OnMouseMove, and _moveSet lets
                // those moves act until the next mouse up.
                _move = aPoint;
                _moveSet = true;

                // Cleared on every press so a stale insert-into-line state from an earlier press
                // cannot carry into this one.
                StaticDataNew.AddingWpToLine = false;
                if (StaticDataNew.PlottingRoute)
                {
                    // The route point is only prepared here. It is appended on release if the
                    // press was a click, and discarded on release after a drag, because moves
                    // while plotting with the menu closed do nothing.
                    StaticDataNew.WaypointToAdd = new(tRoute!.RoutePoints, StaticSettings.DefaultRtIcon, await mapRect.SKPointToWGS84Pt(aPoint), mapRect);
                    return;
                }

                // Pressing on an arc prepares a waypoint to insert into that route or track line,
                // while pressing on a waypoint (below) marks it for dragging.
                if (StaticDataNew.Above == StaticDataNew.SetAbove.RouteArc || StaticDataNew.Above == StaticDataNew.SetAbove.TrkSegArc)
                {
                    GPXManager.SelectItemById(StaticDataNew.AboveWaypoint!.Id);
                    // Editing is allowed when AllowEdit is on and GrabHandleEditOnly is off, or
                    // whenever a grab handle is selected. For example, with GrabHandleEditOnly on,
                    // only a selected grab handle enables it.
                    if ((StaticDataNew.AllowEdit && !StaticSettings.GrabHandleEditOnly) || StaticDataNew.GrabHandleSelected)
                    {
                        // The new point uses the route icon when a route is under the pointer and
                        // the track icon otherwise, and it belongs to StaticDataNew.WaypointList,
                        // the list OnMouseMove later inserts it into.
                        StaticDataNew.WaypointToAdd = new(StaticDataNew.WaypointList!, StaticDataNew.AboveRoute != null ? StaticSettings.DefaultRtIcon : StaticSettings.DefaultTkIcon, await mapRect.SKPointToWGS84Pt(LeftMouseDown), mapRect);
                        StaticDataNew.AddingWpToLine = true;
                    }
                }
                else if (StaticDataNew.Above == StaticDataNew.SetAbove.Waypoint || StaticDataNew.Above == StaticDataNew.SetAbove.RouteWaypoint || StaticDataNew.Above == StaticDataNew.SetAbove.TrkSegWaypoint)
                {
                    GPXManager.SelectItemById(StaticDataNew.AboveWaypoint!.Id);
                    if ((StaticDataNew.AllowEdit && !StaticSettings.GrabHandleEditOnly) || StaticDataNew.GrabHandleSelected)
                    {
                        StaticDataNew.MovingWaypoint = StaticDataNew.AboveWaypoint;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
            finally
            {
                addWaypoitAccess.Release();
            }
        }
        /// <summary>
        /// _move is the last pointer position accepted as a drag step; _moveSet is cleared on mouse
        /// up.
        /// </summary>
        private SKPoint _move;
        private bool _moveSet;//only set if left mouse button was pressed on map.
        public SKPoint LeftMouseDown;
        private SKPoint CurrentMouse;//the current position of the mouse allways set on mouse move.
        /// <summary>
        /// While true, mouse moves still hit-test even in plotting mode.
        /// </summary>
        private bool MenuOpen;
        /// <summary>
        /// Last right-click position, stored by SetPreviousPointRight; StartRouteAsync and
        /// AddWaypointAsync(mapRect) place their new point there, so it must be set before they
        /// run.
        /// </summary>
        private SKPoint prevPointRight;
        /// <summary>
        /// The GPX and route being worked on. tRoute is set by StartRouteAsync or
        /// ContinueRouteAsync and dereferenced with ! in the mouse handlers while PlottingRoute is
        /// true.
        /// </summary>
        GPX? tGPX; Route? tRoute;
        /// <summary>
        /// Unlike the press handler, this does not take the semaphore.
        /// </summary>
        public async Task OnLeftMouseUpAsync(MapRect mapRect, float aZoom)
        {
            try
            {
                // Ends the drag so later moves without a press do not move anything.
                _moveSet = false;
                // Press and release within under two pixels on both axes counts as a click. For
                // example, down at (10,10) and up at (11,11) is a click, but up at (12,10) is not.
                // The else-if chain below is ordered by priority, and only the first matching case
                // runs.
                if (Math.Abs(CurrentMouse.X - LeftMouseDown.X) < 2 && Math.Abs(CurrentMouse.Y - LeftMouseDown.Y) < 2)//this is a click
                {
                    if (StaticDataNew.PlottingRoute && StaticDataNew.WaypointToAdd != null) //Plotting Route
                    {
                        // The name is assigned only now, when the point is actually committed to
                        // the route.
                        StaticDataNew.WaypointToAdd.name = StaticDataNew.GetNextWaypointName(false);
                        tRoute!.AddWaypoint(StaticDataNew.WaypointToAdd);
                        StaticDataNew.WaypointToAdd = null;
                        GPXManager.SelectWaypointsForListView();
                        // Selects the arc ending at the new point by taking the second-to-last
                        // route point; with three points after the add, that is index 1.
                        StaticDataNew.SelectedRouteArc1 = tRoute.RoutePoints[tRoute.RoutePoints.Count - 2];
                        StaticDataNew.ForceRepaint = true;
                    }
                    else if (StaticDataNew.AboveWaypoint != null)
                    {//select handle is above a waypoint and a select handle may be visible
                        // A click on a waypoint only clears the arc selection; selecting the
                        // waypoint itself already happened on mouse down.
                        StaticDataNew.SelectedRouteArc2 = null;
                        StaticDataNew.SelectedRouteArc1 = null;
                        StaticDataNew.ForceRepaint = true;
                    }
                    else if (StaticDataNew.AboveRoute != null && !StaticDataNew.AboveRoute.IsSelected)
                    {//a route is above and that route is not selected
                        GPXManager.SelectItemById(StaticDataNew.AboveRoute.Id);
                        StaticDataNew.SelectedRouteArc2 = null;//if hilite waypoint is above selected route arc1 can not allign so unselect it
                        StaticDataNew.SelectedRouteArc1 = null;
                        StaticDataNew.ForceRepaint = true;
                    }
                    else if (StaticDataNew.SelectedRouteArc1 != null && StaticDataNew.AboveRouteArc1 != null && StaticDataNew.SelectedRouteArc1.Id != StaticDataNew.AboveRouteArc1.Id)
                    {//a selectedRouteArc is above but a different route is selected
                        if (StaticDataNew.AboveRoute != null) { GPXManager.SelectItemById(StaticDataNew.AboveRoute.Id); }
                        StaticDataNew.SelectedRouteArc2 = null;
                        StaticDataNew.SelectedRouteArc1 = null;
                        StaticDataNew.ForceRepaint = true;
                    }
                    else if (StaticDataNew.AboveRouteArc1 != null)
                    {//RouteArcs of selected route is above
                        // Read before the route is selected, so the check reflects the waypoint
                        // highlight state as it was at the click.
                        bool hilightedWpExists = StaticDataNew.AboveRoute != null && StaticDataNew.AboveRoute.HasOneOrMoreSelectedWps;
                        if (StaticDataNew.AboveRoute != null) { GPXManager.SelectItemById(StaticDataNew.AboveRoute.Id); }
                        if (!hilightedWpExists)//if there are hilighted waypoints we can not allign selectedrouteArc1
                        { StaticDataNew.SelectedRouteArc1 = StaticDataNew.AboveRouteArc1; }
                        StaticDataNew.ForceRepaint = true;
                    }
                    else if (StaticDataNew.AboveTrkSeg != null)
                    {
                        GPXManager.SelectItemById(StaticDataNew.AboveTrkSeg.Id);
                        StaticDataNew.ForceRepaint = true;
                    }
                    else if (!StaticDataNew.PlottingRoute)
                    {//nothing above
                        GPXManager.UnSelectAll();
                        StaticDataNew.ForceRepaint = true;
                    }
                    else
                    {
                        StaticDataNew.AboveWaypoint = null;
                        StaticDataNew.AboveRoute = null;
                        StaticDataNew.SelectedRouteArc1 = null;
                        StaticDataNew.SelectedRouteArc2 = null;
                        StaticDataNew.AboveRoute = null;
                        StaticDataNew.AboveRouteArc1 = null;
                        StaticDataNew.WaypointToAdd = null;
                        StaticDataNew.ForceRepaint = true;
                    }
                }
                else if (StaticDataNew.MovingWaypoint != null)
                {
                    StaticDataNew.MovingWaypoint.IsSelected = false;
                    StaticDataNew.MovingWaypoint = null;
                    StaticDataNew.SelectedRouteArc2 = null;//need to clear these else all waypoints load
                    StaticDataNew.SelectedRouteArc1 = null;
                    StaticDataNew.ForceRepaint = true;
                    await ((StatisticsViewModel)Startup.ServiceProvider.GetService(typeof(StatisticsViewModel))!).Refresh(true);
                    //due to a bug in rt stats when moving a waypoint
                    StaticDataNew.ForceRepaint = true;//this reloads the waypoints
                    return;
                }

                // After a click, leftover drag or insert state from the press is cleared so the
                // next move does not act on it.
                if (StaticDataNew.MovingWaypoint != null) { StaticDataNew.MovingWaypoint = null; StaticDataNew.ForceRepaint = true; }
                if (StaticDataNew.WaypointToAdd != null)
                {
                    StaticDataNew.WaypointToAdd = null; //if mouse not moved when left mouse up this must be cancelled
                    StaticDataNew.ForceRepaint = true;
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Always returns false; every path either returns false or rethrows through LogException.
        /// </summary>
        public bool OnMouseMove(SKPoint aPoint, MapRect mapRect, bool aLeftMouseButtonPressed, double aZoom)
        {
            try
            {
                // Updated on every move; OnLeftMouseUpAsync compares it with LeftMouseDown to
                // detect a click.
                CurrentMouse = aPoint;
                int maxPixels = mapRect.SKPixelsToPointPixels((int)Math.Max(20 * aZoom, 5));
                int maxPixelsHandles = mapRect.SKPixelsToPointPixels(100);
                // In plotting mode with the menu closed, a move only records the position; no
                // hit-test or drag happens.
                if (!StaticDataNew.PlottingRoute || MenuOpen)
                {
                    // Dragging applies only when a press prepared an insert or move. Otherwise the
                    // move is a hover and just refreshes the hit-test.
                    if (StaticDataNew.AddingWpToLine || StaticDataNew.MovingWaypoint != null || StaticDataNew.WaypointToAdd != null)
                    {
                        if (_moveSet || StaticDataNew.AddingWpToLine)
                        {
                            float dx = aPoint.X - _move.X;
                            float dy = aPoint.Y - _move.Y;

                            // The pointer must travel more than one pixel on either axis since the
                            // last accepted step; for example, dx = 1.5 passes, while dx = 0.8 and
                            // dy = -1 does not.
                            if (dx > 1 || dy > 1 || dx < -1 || dy < -1)
                            {
                                // On the first drag step after pressing on an arc, the prepared
                                // point is inserted before the arc point and turned into the
                                // moving waypoint. Execution then falls through to the
                                // MovingWaypoint block in this same call, so the new point already
                                // follows the pointer.
                                if (StaticDataNew.WaypointToAdd != null && StaticDataNew.AboveRouteArc1 != null)
                                {//showAdding;//new point for route/trk if active
                                    int index = StaticDataNew.WaypointList!.IndexOf(StaticDataNew.AboveRouteArc1);
                                    StaticDataNew.WaypointToAdd.WpStyle = StaticDataNew.AboveRouteArc1.WpStyle;
                                    StaticDataNew.WaypointToAdd.LineStyle = StaticDataNew.AboveRouteArc1.LineStyle;

                                    // The prepared point goes in at the arc point's position; the
                                    // arc point and everything after it shift up by one.
                                    StaticDataNew.WaypointList.Insert(index, StaticDataNew.WaypointToAdd);
                                    GPXManager.SelectWaypointsForListView();
                                    //just setting StaticDataNew.AboveWaypoint does not refresh the Stats.
                                    StaticDataNew.AboveRouteArc1 = null;

                                    if (StaticDataNew.AboveRoute != null)
                                    {
                                        // After the insert, the new point sits at index and the
                                        // arc point it was placed before sits at index + 1, so
                                        // those positions in the route's RoutePoints become the
                                        // selected arc pair. The reads hold the list's own lock,
                                        // pairing with other code that locks the same list.
                                        lock (StaticDataNew.AboveRoute.RoutePoints) {
                                            StaticDataNew.SelectedRouteArc1 = StaticDataNew.AboveRoute.RoutePoints[index];
                                            StaticDataNew.SelectedRouteArc2 = StaticDataNew.AboveRoute.RoutePoints[index + 1];
                                            StaticDataNew.AboveRoute.RoutePoints[index].MouseOver = true;
                                            StaticDataNew.AboveRoute.RoutePoints[index + 1].MouseOver = false; //the other one might be left on hilite
                                        }
                                        
                                    }
                                    else if (StaticDataNew.AboveTrkSeg != null)
                                    {
                                        // Same arc pair, taken from the track segment's points
                                        // when no route is under the pointer.
                                        lock (StaticDataNew.AboveTrkSeg.TrackPoints) {
                                            StaticDataNew.SelectedRouteArc1 = StaticDataNew.AboveTrkSeg.TrackPoints[index];
                                            StaticDataNew.SelectedRouteArc2 = StaticDataNew.AboveTrkSeg.TrackPoints[index + 1];
                                        }
                                            
                                    }
                                    //hilighted waypoints can confuse allignment. So unselect all.
                                    GPXManager.UnSelectAllWaypoints();
                                    StaticDataNew.AboveWaypoint = StaticDataNew.WaypointToAdd;//selected wp remains last selected item
                                    GPXManager.SelectItemById(StaticDataNew.WaypointToAdd.Id);
                                    // Placement here uses the waypoint hit radius maxPixels, while
                                    // later drag steps use the larger handle radius
                                    // maxPixelsHandles.
                                    StaticDataNew.AboveWaypoint.Update(mapRect.SKPointToMaxLevelOfDetailOPoint(aPoint), mapRect,
                                        StaticDataNew.GrabHandleSelected, maxPixels, aZoom);
                                    //whilst adding a waypoint above an arc, the line above will become AbovewaypointArc so we cant use MovingWaypoint 
                                    StaticDataNew.MovingWaypoint = (Waypoint)StaticDataNew.WaypointToAdd;
                                    StaticDataNew.WaypointToAdd = null;
                                    StaticDataNew.ForceRepaint = true;
                                    StaticDataNew.AddingWpToLine = false;

                                    // AddingWpToLine was just cleared, so this keeps the drag
                                    // condition above true for the following moves until mouse up.
                                    _moveSet = true;
                                }

                                if (StaticDataNew.MovingWaypoint != null)
                                {
                                    if (StaticDataNew.AboveWaypoint != null)
                                    {
                                        // Moves the waypoint to the pointer and refreshes
                                        // statistics without awaiting, since this handler is
                                        // synchronous.
                                        StaticDataNew.AboveWaypoint.Update(mapRect.SKPointToMaxLevelOfDetailOPoint(aPoint), mapRect,
                                            StaticDataNew.GrabHandleSelected, maxPixelsHandles, aZoom);

                                        ((StatisticsViewModel)Startup.ServiceProvider.GetService(typeof(StatisticsViewModel))!).Refresh(false);
                                    }

                                    // The threshold is measured from the last accepted step, not
                                    // from the press point, so a slow drag still advances.
                                    _move = aPoint;

                                    StaticDataNew.ForceRepaint = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Hover hit-test, which keeps the Above* fields current for the next press
                        // or click.
                        OPoint point = mapRect.SKPointToMaxLevelOfDetailOPoint(aPoint);
                        OMN2Core.GPX.GPXSelection.AboveObject(point, maxPixels, maxPixelsHandles, aZoom, mapRect);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Like every method here, any exception is logged and rethrown.
        /// </summary>
        public void SetPreviousPointRight(SKPoint point)
        {
            try
            {
                prevPointRight = point;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public void SetMenuOpen(bool menuOpen)
        {
            try
            {
                MenuOpen = menuOpen;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public bool IsMenuOpen()
        {
            try
            {
                return MenuOpen;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// The caller should set MenuOpen to false first. The right-click position from
        /// SetPreviousPointRight becomes the route's first point.
        /// </summary>
        public async Task StartRouteAsync(MapRect mapRect)
        {//to start a route:
            //ensure that MenuOpen is set to false
            try
            {
                // Creates a GPX in the "My Routes" folder and saves it, so the open-files list can
                // be reloaded and show it.
                tGPX = await GPXManager.NewGPXAsync(false, "", "My Routes");
                tGPX.ShowOnMap = true;
                // Reloads the folder list from the database, then expands the folder whose Name
                // matches the new GPX's Folder so the new file is visible.
                if (tGPX != null) { await GPXManager.SaveAsync(tGPX); await App.SharedApp!.OpenVM.PopulateFromDbAsync(); 
                    if(App.SharedApp.OpenVM.Folders != null)
                    {
                        GpxFolder? folder = App.SharedApp.OpenVM.Folders.Where(x => x.Name == tGPX.Folder).FirstOrDefault();
                        int index = App.SharedApp.OpenVM.Folders.IndexOf(folder);
                        App.SharedApp.OpenVM.Folders[index].IsExpanded = true;
                    }
                }
                // The route is named with the current short time, so each new route gets a
                // distinguishable default name.
                tRoute = tGPX.CreateNewRoute("New Route " + DateTime.Now.ToShortTimeString());
                tRoute.ShowOnMap = true;
                await ((StatisticsViewModel)Startup.ServiceProvider.GetService(typeof(StatisticsViewModel))!).Set(tRoute);
                // From here, presses prepare route points and clicks append them in
                // OnLeftMouseDownAsync and OnLeftMouseUpAsync.
                StaticDataNew.PlottingRoute = true;
                MenuOpen = false;
                
                // Guarded by its own semaphore, which only this method uses. A failure while
                // adding the first point is logged without being thrown, so list refreshes still
                // run.
                await startRouteAccess.WaitAsync();

                try { 
                    Waypoint firstWpt = new(tRoute!.RoutePoints, StaticSettings.DefaultRtIcon, await mapRect.SKPointToWGS84Pt(prevPointRight), mapRect);
                    // The true argument is the only difference from the naming used for clicked
                    // route points.
                    firstWpt.name = StaticDataNew.GetNextWaypointName(true);
                    tRoute.AddWaypoint(firstWpt);
                    StaticDataNew.ForceRepaint = true;
                }
                catch (Exception ex)
                {
                    ex.LogException();
                }
                finally
                {
                    startRouteAccess.Release();
                }

                GPXManager.SelectWaypointsForListView();

                GMItem.RefreshList?.Invoke();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }
        /// <summary>
        /// Both semaphores are static with a single slot, so each serialises its work across all
        /// instances of this service.
        /// </summary>
        private static readonly SemaphoreSlim startRouteAccess = new(1, 1);
        private static readonly SemaphoreSlim addWaypoitAccess = new(1, 1);

        /// <summary>
        /// StatisticsViewModel.Set is called without a route here, unlike StartRouteAsync and
        /// ContinueRouteAsync, which pass the route being plotted.
        /// </summary>
        public void EndRoute(MapRect mapRect, double aZoom)
        {
            try
            {
                ((StatisticsViewModel)Startup.ServiceProvider.GetService(typeof(StatisticsViewModel))!).Set();
                StaticDataNew.PlottingRoute = false;
                StaticDataNew.SelectedRouteArc1 = null;
                StaticDataNew.ForceRepaint = true;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Resolves to the private SKPoint overload and places the waypoint at the last right-click
        /// position.
        /// </summary>
        public async Task AddWaypointAsync(MapRect mapRect)
        {
            try
            {
                await AddWaypointAsync(mapRect, prevPointRight);
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
            
        }

        /// <summary>
        /// Same steps as the screen-point overload, but the position comes already in WGS84 and is
        /// converted synchronously.
        /// </summary>
        public async Task AddWaypointAsync(MapRect mapRect, GPGrid_WGS84 wGS84)//used from Track Stats
        {
            try
            {
                tGPX = await GPXManager.GetSelectedOrNewGPXAsync();
                // The target GPX is the selected one or a new one. It is saved and the list is
                // reloaded before the waypoint is added.
                if (tGPX != null) { await GPXManager.SaveAsync(tGPX); await App.SharedApp.OpenVM.PopulateFromDbAsync(); }

                await addWaypoitAccess.WaitAsync();

                try
                {
                    Waypoint wpt = new(tGPX!.Waypoints, StaticSettings.DefaultWpIcon, mapRect.WGS84ToWGS84Pt(wGS84), mapRect);
                    tGPX.AddWaypoint(wpt);
                    GPXManager.SelectItemById(wpt.Id);
                    // The new waypoint is marked as the one under the pointer, so the next
                    // interaction treats it as hovered.
                    StaticDataNew.SetAboveWaypoint(tGPX, wpt, false);
                }
                catch (Exception ex)
                {
                    // The result of LogException is not thrown here, so a failure is only logged
                    // and the method continues to refresh the list and window.
                    ex.LogException();
                }
                finally
                {
                    addWaypoitAccess.Release();
                }

                GPXManager.SelectWaypointsForListView();

                ((IDEWindow)Startup.ServiceProvider.GetService(typeof(IDEWindow))!).Refresh();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Converts the screen point to WGS84 under the shared semaphore, adds it to the GPX's
        /// loose waypoints rather than to a route, and then refreshes the list views.
        /// </summary>
        private async Task AddWaypointAsync(MapRect mapRect, SKPoint sKPoint)
        {
            try
            {
                tGPX = await GPXManager.GetSelectedOrNewGPXAsync();
                if (tGPX != null) { await GPXManager.SaveAsync(tGPX); await App.SharedApp.OpenVM.PopulateFromDbAsync(); }

                await addWaypoitAccess.WaitAsync();

                try
                {
                    Waypoint wpt = new(tGPX!.Waypoints, StaticSettings.DefaultWpIcon, await mapRect.SKPointToWGS84Pt(sKPoint), mapRect);
                    tGPX.AddWaypoint(wpt);
                    GPXManager.SelectItemById(wpt.Id);
                    StaticDataNew.SetAboveWaypoint(tGPX, wpt, false);
                }
                catch (Exception ex)
                {
                    ex.LogException();
                }
                finally
                {
                    addWaypoitAccess.Release();
                }

                GPXManager.SelectWaypointsForListView();

                ((IDEWindow)Startup.ServiceProvider.GetService(typeof(IDEWindow))!).Refresh();

                GMItem.RefreshList?.Invoke();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Does the same insert into a route or track arc as the first drag step in OnMouseMove,
        /// but it first selects the host GPX found from the arc point's Id. It does not clear
        /// waypoint highlights, MouseOver flags or AddingWpToLine.
        /// </summary>
        private void InsertWaypointInRouteOrTrack(OPoint point, MapRect mapRect, int t100PintsinPixels, float aZoom)
        {
            try
            {
                if (StaticDataNew.WaypointToAdd != null && StaticDataNew.AboveRouteArc1 != null)
                {
                    GPX? hostGpx = GPXManager.GetGpxFromId(StaticDataNew.AboveRouteArc1.Id);
                    GPXManager.SelectItemById(hostGpx.Id);
                    //we dont check for sevents here since we are above the middle of an arc. In function AboveObject() encosing circle radius is set to half way.
                    int index = StaticDataNew.WaypointList!.IndexOf(StaticDataNew.AboveRouteArc1);
                    StaticDataNew.WaypointToAdd.WpStyle = StaticDataNew.AboveRouteArc1.WpStyle;
                    StaticDataNew.WaypointToAdd.LineStyle = StaticDataNew.AboveRouteArc1.LineStyle;

                    StaticDataNew.WaypointList.Insert(index, StaticDataNew.WaypointToAdd);
                    GPXManager.SelectWaypointsForListView();
                    //just setting StaticDataNew.AboveWaypoint does not refresh the Stats.
                    StaticDataNew.AboveRouteArc1 = null;

                    if (StaticDataNew.AboveRoute != null)
                    {
                        lock(StaticDataNew.AboveRoute.RoutePoints) { 
                        StaticDataNew.SelectedRouteArc1 = StaticDataNew.AboveRoute.RoutePoints[index];
                        StaticDataNew.SelectedRouteArc2 = StaticDataNew.AboveRoute.RoutePoints[index + 1];
                        }
                    }
                    else if (StaticDataNew.AboveTrkSeg != null)
                    {
                        lock (StaticDataNew.AboveTrkSeg.TrackPoints) {
                            StaticDataNew.SelectedRouteArc1 = StaticDataNew.AboveTrkSeg.TrackPoints[index];
                            StaticDataNew.SelectedRouteArc2 = StaticDataNew.AboveTrkSeg.TrackPoints[index + 1];
                        }
                    }

                    StaticDataNew.AboveWaypoint = StaticDataNew.WaypointToAdd;//selected wp remains last selected item
                    GPXManager.SelectItemById(StaticDataNew.WaypointToAdd.Id);
                    StaticDataNew.AboveWaypoint.Update(point, mapRect,
                        StaticDataNew.GrabHandleSelected, t100PintsinPixels, aZoom);
                    //whilst adding a waypoint above an arc, the line above will become AbovewaypointArc so we cant use MovingWaypoint 
                    StaticDataNew.MovingWaypoint = (Waypoint)StaticDataNew.WaypointToAdd;
                    StaticDataNew.WaypointToAdd = null;
                    StaticDataNew.ForceRepaint = true;
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Takes the shared semaphore. It does nothing unless exactly one waypoint is selected and
        /// that waypoint belongs to a route; the early returns still release the semaphore through
        /// finally.
        /// </summary>
        public async Task ContinueRouteAsync(MapRect mapRect)
        {
            await addWaypoitAccess.WaitAsync();

            try
            {
                if (!GPXManager.JustOneWaypointsSelected()) { return; }
                Waypoint? wp = GPXManager.GetOneSelectedWaypoint();
                if (wp == null) { return; }
                Route? route = GPXManager.GetRouteContainsWaypointId(wp.Id);
                if (route == null) { return; }
                // The found route becomes the plotting target, so later clicks append to it as
                // they do for a route from StartRouteAsync.
                tRoute = route;
                await ((StatisticsViewModel)Startup.ServiceProvider.GetService(typeof(StatisticsViewModel))!).Set(tRoute);
                StaticDataNew.PlottingRoute = true;
                MenuOpen = false;
                // Highlights and hover state are cleared so the first press in plotting mode
                // starts from a clean selection.
                GPXManager.UnSelectAllWaypoints();
                StaticDataNew.AboveWaypoint = null;
                StaticDataNew.AboveRouteArc1 = null;

                GPXManager.SelectWaypointsForListView();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
            finally
            {
                addWaypoitAccess.Release();
            }
        }
    }
}
