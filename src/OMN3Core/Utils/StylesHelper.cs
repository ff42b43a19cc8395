/*
 * Builds and handles the map's context menu and its Styles submenu. GetMenuItemsForMap turns the
 * MenuVM flags into the labels to show. ProcessContextMenuActionForMap receives the label the user
 * picked and dispatches it by string comparison to the route service, GPXManager, the share sheet
 * or a window. The labels in both methods must therefore match exactly, including the two delete
 * headers read from MenuVM. The Styles choice leads to PerformStylesMenuAction, which shows a
 * second action sheet and pushes the matching modal style page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using SkiaSharp;
using OMN2.Map;
using OMN3;
using OMN3.UI;
using OMN3.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using OMN3.Utils;
using Syncfusion.SfDataGrid.XForms;
using omn3Functions.Shared.Suppot.DataObject;
using Syncfusion.Data.Extensions;
using Syncfusion.Data;
using OMN3Core.Models;
using OMN3Core.Map;
using omn3Functions.Shared.Suppot.Utils;
using XLabs.Ioc;
using OMN3Core.Interfaces;
using OMN3.Util;
using OMN3.Helpers;
using System.Linq;
using OMN3Core.OGrids;
using OMN2;
using Microsoft.AppCenter.Crashes;
using OMN3Core.Interfaces.CoreWindows;

namespace OMN3Core.Utils
{
    public static class StylesHelper
    {
        #region Private Fields
              
        static SKPoint startPoint;
        private static MapRect _screenMapRect;
        private static float AbsoluteZoom;
        #endregion

        #region Public  Methods

        /// <summary>
        /// The order of the checks sets the order of the menu entries, and each entry appears only
        /// while its MenuVM flag is true.
        /// </summary>
        public static List<string> GetMenuItemsForMap()
        {
            List<string> displayMenu = new List<string>();

            if (App.SharedApp.MenuVM.AddWaypoint)
            {
                displayMenu.Add("Add Waypoint");
            }
            if (App.SharedApp.MenuVM.StartRoute)
            {
                displayMenu.Add("Start Route");
            }
            if (App.SharedApp.MenuVM.EndRoute)
            {
                displayMenu.Add("End Route");
            }
            if (App.SharedApp.MenuVM.CanContinueRoute)
            {
                displayMenu.Add("Continue Route");
            }
            // DeleteEnabled adds two entries: Edit Waypoint here and the delete-waypoint header
            // below.
            if (App.SharedApp.MenuVM.DeleteEnabled)
            {
                displayMenu.Add("Edit Waypoint");
            }
            if (App.SharedApp.MenuVM.DeleteEnabled)
            {
                // The label comes from MenuVM rather than a fixed string. The handler compares
                // against the same property, so its value must be the same when the menu is shown
                // and when the choice is handled.
                displayMenu.Add(App.SharedApp.MenuVM.DeleteWaypointHeader);
            }

            if (App.SharedApp.MenuVM.DeleteRouteTrackEnabled)
            {
                displayMenu.Add(App.SharedApp.MenuVM.DeleteRouteTrackHeader);
            }

            // DeleteRouteTrackEnabled likewise adds two entries: the delete header above and
            // Reverse.
            if (App.SharedApp.MenuVM.DeleteRouteTrackEnabled)
            {
                displayMenu.Add("Reverse");
            }

            if (App.SharedApp.MenuVM.StylesMenuVisible)
                displayMenu.Add("Styles");
            if (App.SharedApp.MenuVM.ShareGridRef)
            {
                displayMenu.Add("Share Grid Reference");
            }
            return displayMenu;
        }

        /// <summary>
        /// Dispatches one menu label, and labels that match no branch do nothing beyond passing the
        /// press point to the route service. The action must not be null because Equals is called
        /// on it. Exceptions are logged and rethrown to the caller.
        /// </summary>
        public static async Task ProcessContextMenuActionForMap(string action, SKPoint startPoint, MapRect _screenMapRect,
            float AbsoluteZoom, Waypoint waypointToAdd)
        {
            try
            {
                // This runs before any branch is checked, so every action, even an unmatched one,
                // hands the press point to the route service first.
                Startup.ServiceProvider.GetService<IRouteService>()
                    .SetPreviousPointRight(startPoint);
                // Branches use ordinal, case-sensitive string Equals, so a label that differs from
                // GetMenuItemsForMap in any character falls through.
                if (action.Equals("Start Route"))
                {
                    await Startup.ServiceProvider.GetService<IRouteService>()
                        .StartRouteAsync(_screenMapRect);
                }
                else if (action.Equals("End Route"))
                {
                    // The waypoint is put into StaticDataNew before the mouse-up and end-route
                    // calls, so it is already set when they run.
                    StaticDataNew.WaypointToAdd = waypointToAdd;
                    // End Route performs a left mouse-up at the current zoom first and only then
                    // ends the route.
                    await Startup.ServiceProvider.GetService<IRouteService>()
                        .OnLeftMouseUpAsync(_screenMapRect, AbsoluteZoom);
                    Startup.ServiceProvider.GetService<IRouteService>()
                        .EndRoute(_screenMapRect, AbsoluteZoom);
                }
                else if (action.Equals("Add Waypoint"))
                {
                    try
                    {
                        await Startup.ServiceProvider.GetService<IRouteService>()
                            .AddWaypointAsync(_screenMapRect);

                        //Make sure the magnify is correctly positioned in the routestatectrl
                        Startup.ServiceProvider.GetService<IRouteService>()
                            .OnMouseMove(startPoint, _screenMapRect, StaticDataNew.PlottingRoute,
                                AbsoluteZoom);
                        // After the move, a left press and release at the same point follow, in
                        // that order, as a click on the map would produce.
                        await Startup.ServiceProvider.GetService<IRouteService>()
                            .OnLeftMouseDownAsync(startPoint, _screenMapRect, AbsoluteZoom);
                        await Startup.ServiceProvider.GetService<IRouteService>()
                            .OnLeftMouseUpAsync(_screenMapRect, AbsoluteZoom);
                    }
                    catch (Exception ex)
                    {                        
                        // The rethrown exception also passes through the outer catch, which calls
                        // LogException on it again.
                        throw ex.LogException();
                    }
                }
                else if (action.Equals("Share Grid Reference") || action.Equals("Copy Grid Reference"))
                {
                    // Only the text before the first '|' is shared, so 'A|B' becomes 'A'. When
                    // there is no '|', the whole text is sent.
                    string message = App.SharedApp.MainVM.MousePositionText;
                    var i = message.IndexOf("|");
                    if (i != -1)
                    {
                        message = message.Substring(0, i);
                    }
                    // Copy Grid Reference is accepted by the same branch, though
                    // GetMenuItemsForMap offers only the Share label.
                    var st = new ShareTextRequest { Text = message, Title = "Share Grid Reference" };
                    await Share.RequestAsync(st);                                       
                }
                else if (action.Equals("Continue Route"))
                {
                    await Startup.ServiceProvider.GetService<IRouteService>()
                        .ContinueRouteAsync(_screenMapRect);
                }
                else if (action.Equals("Reverse"))
                {
                    // The selected route, track segment and track are each checked separately.
                    // Whichever are present get reversed, and the list view is reselected by that
                    // item's id.
                    Route route =
                        GPXManager.GetSelectedRoute();
                    if (route != null)
                    {
                        route.Reverse();
                        GPXManager.SelectWaypointsForListView(route.Id);
                    }
                    var segment = GPXManager.GetSelectedTrkSeg();
                    if (segment != null)
                    {
                        segment.Reverse();
                        GPXManager.SelectWaypointsForListView(segment.Id);
                    }

                    var track = GPXManager.GetSelectedTrack();
                    if (track != null)
                    {
                        // The track's Reverse is awaited, unlike the synchronous reversal of the
                        // route and segment above.
                        await track.Reverse();
                        GPXManager.SelectWaypointsForListView(track.Id);
                    }

                    // The grid refresh runs once after all three checks, and is skipped when no
                    // handler is attached.
                    GPXManager.RefreshGEGrid?.Invoke();
                }
                else if (action.Equals("Edit Waypoint"))
                {
                    // Edit Waypoint only opens the window and does not use the press point or
                    // waypointToAdd.
                    Startup.ServiceProvider.GetService<IEditWaypointWindow>().Show();
                }                
                else if (action.Equals(App.SharedApp.MenuVM.DeleteWaypointHeader))
                {
                    // StaticDataNew.SetClear runs only after the awaited delete has finished.
                    await GPXManager.DeleteSelections();
                    StaticDataNew.SetClear();
                }
                else if (action.Equals(App.SharedApp.MenuVM.DeleteRouteTrackHeader))
                {
                    await GPXManager.DeleteCollection();
                    StaticDataNew.SetClear();
                }
                else if (action.Equals("Styles"))
                {
                    // This call passes no flags, so only the MenuVM visibility flags decide which
                    // style options appear.
                    await PerformStylesMenuAction();
                    
                }

            }
            catch (Exception ex)
            {                
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Each flag adds options on top of the MenuVM flags. showGPXMenu adds the waypoint pair
        /// and Line Style, and showWaypointMenu adds the waypoint pair. showRouteMenu adds the
        /// three route entries and also suppresses Segment Line Style. If no condition holds, the
        /// sheet offers only Cancel.
        /// </summary>
        public static async Task PerformStylesMenuAction(bool showGPXMenu = false, bool showWaypointMenu = false,
            bool showRouteMenu = false)
        {
            List<string> options = new List<string>();
            if (App.SharedApp.MenuVM.WaypointMenuVisible || showWaypointMenu || showGPXMenu)
            {
                options.Add("Waypoint Icon");
                options.Add("Waypoint Style");
            }
            if (showGPXMenu)
            {
                options.Add("Line Style");
            }
            if (App.SharedApp.MenuVM.LineMenuVisible || showRouteMenu)
            {
                options.Add("Waypoint Icons on Route");
                options.Add("Waypoint Styles on Route");
                options.Add("Route Line Style");
            }
            if (App.SharedApp.MenuVM.SegmentMenuVisible && !showRouteMenu)
            {
                options.Add("Segment Line Style");
            }

            // The sheet title is the current mouse position text. Choosing Cancel returns the
            // string 'Cancel', which matches no case below and so does nothing.
            string t = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(App.SharedApp.MainVM.MousePositionText, "Cancel",
                null, options.ToArray());

            if (t == null)
            {
                return;
            }

            switch (t)
            {
                // Icon pages are created through the async factory, while style pages use
                // constructors. Each page is wrapped in a NavigationPage with its bar hidden and
                // pushed modally without animation.
                case "Waypoint Icon":
                    Icons popUpIconsPage =
                        await Icons.CreateAsync(RouteEditingIconOption.WpIcon);
                    NavigationPage.SetHasNavigationBar(popUpIconsPage, false);
                    await App.SharedApp.MainPage.Navigation.PushModalAsync(
                        new NavigationPage(popUpIconsPage), false);
                    break;
                case "Waypoint Icons on Route":
                    Icons popUpIconsRoutePage = await Icons.CreateAsync(RouteEditingIconOption.WpIconOnRoute);
                    NavigationPage.SetHasNavigationBar(popUpIconsRoutePage, false);
                    await App.SharedApp.MainPage.Navigation.PushModalAsync(
                        new NavigationPage(popUpIconsRoutePage), false);
                    break;
                case "Waypoint Style":
                    IconStyles popUpIconStylesPage = new IconStyles(RouteEditingIconStyleOption.WpIconStyle);
                    NavigationPage.SetHasNavigationBar(popUpIconStylesPage, false);
                    await App.SharedApp.MainPage.Navigation.PushModalAsync(
                        new NavigationPage(popUpIconStylesPage), false);
                    break;
                case "Waypoint Styles on Route":
                    IconStyles popUpIconStylesRoutePage = new IconStyles(RouteEditingIconStyleOption.WpIconStyleOnRoute);
                    NavigationPage.SetHasNavigationBar(popUpIconStylesRoutePage, false);
                    await App.SharedApp.MainPage.Navigation.PushModalAsync(
                        new NavigationPage(popUpIconStylesRoutePage), false);
                    break;
                // Route Line Style and Line Style open the same page with the LineStyle option.
                // Only Segment Line Style uses SegmentStyle.
                case "Route Line Style":
                case "Line Style":
                    LineStyles popUpLineStylesPage = new LineStyles(RouteEditingLineStyleOption.LineStyle);
                    NavigationPage.SetHasNavigationBar(popUpLineStylesPage, false);
                    await App.SharedApp.MainPage.Navigation.PushModalAsync(
                        new NavigationPage(popUpLineStylesPage), false);
                    break;
                case "Segment Line Style":
                    LineStyles popUpLineStylesRoutePage =
                        new LineStyles(RouteEditingLineStyleOption.SegmentStyle);
                    NavigationPage.SetHasNavigationBar(popUpLineStylesRoutePage, false);
                    await App.SharedApp.MainPage.Navigation.PushModalAsync(
                        new NavigationPage(popUpLineStylesRoutePage), false);
                    break;
            }
        }

        #endregion
    }
}
