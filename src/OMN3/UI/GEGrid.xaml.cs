/*
 * Shows the program's waypoints in a Syncfusion data grid on a Xamarin.Forms page and offers a
 * long-press menu of waypoint actions. The constructor sets up the grid, builds columns from the
 * view model's keys and the saved StaticSettings arrays, and subscribes to GPXManager's static
 * refresh and selection events and to the view model's UpdateGrid event; Dispose removes those
 * subscriptions. Finishing a column resize writes the layout back into StaticSettings, which
 * RefreshColumns reads on the next rebuild. A long press selects the record and shows a menu of
 * labels in StkContainer, and tapping a label passes its text to ProcessContextMenuActionAsync,
 * which dispatches on that text.
 */
using OMN2.Map;
using OMN3.Controls;
using OMN3.Models;
using OMN3.Util;
using OMN3.ViewModels;
using OMN3.Utils;
using omn3Functions.Shared.Suppot.Utils;
using OMN3Core;
using OMN3Core.Interfaces.CoreWindows;
using OMN2.Grids.GPs;
using OMN2.Map;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfRadialMenu.XForms;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using OMN3.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace OMN3.UI
{
    public partial class GEGrid : ContentPage
    {
        /// <summary>
        /// Supplies Items, the column keys and mappings, and the UpdateGrid event; it is assigned
        /// in the constructor before RefreshColumns, which skips all work while it is null.
        /// </summary>
        readonly GEGridViewModel viewModel;

        /// <summary>
        /// Used as the menu's WidthRequest and for centring; MenuHeight only enters the centring,
        /// e.g. a 400 by 600 container puts the menu at (100, 200).
        /// </summary>
        int MenuWidth = 200;
        int MenuHeight = 200;
        SfRadialMenu radialMenu;
        bool isradialDisplayed;
        /// <summary>
        /// Set to the MappingName of the column that was long-pressed.
        /// </summary>
        string currentColumnName;

        /// <summary>
        /// True while contextMenu is a child of StkContainer; DismissMenu resets it.
        /// </summary>
        bool isContextMenuDisplayed;
        StackLayout contextMenu;
        /// <summary>
        /// Reassigned for every item in CreateContextMenu, so it ends up holding the last label
        /// built.
        /// </summary>
        Label sortButton;
        Label clearSortButton;


        public GEGrid()
        {
            // Must run first so that dataGrid and StkContainer exist before they are configured.
            InitializeComponent();
            viewModel = new GEGridViewModel();

            dataGrid.GridStyle = new GridStyle();
            // Columns are built by hand in RefreshColumns from the view model's keys and the saved
            // visibility and width settings.
            dataGrid.AutoGenerateColumns = false;
            dataGrid.AllowResizingColumn = true;
            dataGrid.SelectionMode = Syncfusion.SfDataGrid.XForms.SelectionMode.Single;
            dataGrid.ScrollingMode = ScrollingMode.PixelLine;
            dataGrid.EnableDataVirtualization = true;

            // A long press opens the context menu and a plain tap closes it.
            dataGrid.GridLongPressed += DataGrid_GridLongPressed;
            dataGrid.GridTapped += DataGrid_GridTapped;

            dataGrid.ColumnResizing += DataGrid_ColumnResizing;

            // viewModel is already assigned here, so this builds the initial columns.
            RefreshColumns();

            // These static events keep a reference to this page until Dispose unsubscribes.
            GPXManager.RefreshGEColumns += RefreshColumns;
            GPXManager.RefreshGEGrid += Refresh;
            GPXManager.GPXSelectionEventUpdate += GPXManager_GPXSelectionEventUpdate;

            // Runs Refresh and any other subscribers to load the first rows; the returned task is
            // not awaited, so the constructor returns before loading finishes.
            GPXManager.RefreshGEGrid?.Invoke();
            viewModel.UpdateGrid += UpdateGrid;
        }

        private void GPXManager_GPXSelectionEventUpdate()
        {
            MoveGridToSelectedWaypoint();
        }

        private void MoveGridToSelectedWaypoint()
        {
            // When no single waypoint is selected, the grid's selection and scroll position stay
            // as they are.
            Waypoint wp = GPXManager.GetOneSelectedWaypoint();

            if (wp != null)
            {
                // Clearing first leaves only wp selected, so SelectedIndex then gives wp's row,
                // which is scrolled to the top without animation.
                dataGrid.SelectedItems.Clear();
                dataGrid.SelectedItems.Add(wp);
                var rowindex = dataGrid.SelectedIndex;
                dataGrid.ScrollToRowIndex(rowindex, false, ScrollToPosition.Start);
            }
        }

        private void DataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // Mirrors the grid's selection into Waypoint.IsSelected; removals run before
            // additions, so an item in both lists ends up selected.
            foreach (var item in e.RemovedItems)
            {
                var record = (item as Waypoint);
                record.IsSelected = false;
            }

            foreach (var item in e.AddedItems)
            {
                var record = (item as Waypoint);
                record.IsSelected = true;
            }
        }

        private void DataGrid_ColumnResizing(object sender, GridResizingEventArgs e)
        {
            // Saving only on Completed writes the layout once per resize instead of on every drag
            // step.
            if (e.ResizingState == ProgressStates.Completed)
            {
                SaveGridPref();
            }
        }

        private void DataGrid_GridTapped(object sender, GridTappedEventArgs e)
        {
            DismissMenu();
        }

        private void DismissMenu()
        {
            // contextMenu is null until the first long press has built it.
            if (contextMenu != null)
            {
                StkContainer.Children.Remove(contextMenu);
            }
            isContextMenuDisplayed = false;
        }

        async void DataGrid_GridLongPressed(object sender, GridLongPressedEventArgs e)
        {
            // Any menu already open is closed before a new one is built.
            DismissMenu();

            // Rows that do not map to a Waypoint give null here, and then no menu is shown.
            var rec = dataGrid.GetRecordAtRowIndex(e.RowColumnIndex.RowIndex) as Waypoint;

            if (rec != null)
            {
                // Marks the record and tells GPXManager by Id so the rest of the program shares
                // the selection; the menu is rebuilt each time so it reflects the current MenuVM
                // flags.
                rec.IsSelected = true;
                GPXManager.SelectItemById(rec.Id);
                CreateContextMenu();
                if (!isContextMenuDisplayed)
                {

                    currentColumnName = dataGrid.Columns[e.RowColumnIndex.ColumnIndex].MappingName;

                    Point pt = dataGrid.RowColumnIndexToPoint(e.RowColumnIndex);

                    // The menu is centred in StkContainer using the container's size at this
                    // moment, not placed at the touched cell.
                    StkContainer.Children.Add(
                        contextMenu,
                        Constraint.Constant((StkContainer.Width - MenuWidth) / 2),
                        Constraint.Constant((StkContainer.Height - MenuHeight) / 2));

                    isContextMenuDisplayed = true;
                }
                else
                {
                    StkContainer.Children.Remove(contextMenu);
                    isContextMenuDisplayed = false;
                }
            }
        }

        /// <summary>
        /// The strings here are also the action keys matched in ProcessContextMenuActionAsync, so a
        /// change to a label's text must be matched there. With DeleteEnabled true and
        /// SegmentMenuVisible false, the list is Goto, the delete header, Edit Waypoint, Waypoint
        /// Icon and Waypoint Style.
        /// </summary>
        List<string> GetMenuItems()
        {
            List<string> list = new List<string>();

            {
                list.Add("Goto");

                if (App.SharedApp.MenuVM.DeleteEnabled)
                {
                    list.Add(App.SharedApp.MenuVM.DeleteWaypointHeader);
                }

                if (App.SharedApp.MenuVM.DeleteEnabled)
                {
                    list.Add("Edit Waypoint");
                }
            }

            list.Add("Waypoint Icon");
            list.Add("Waypoint Style");
            if (App.SharedApp.MenuVM.SegmentMenuVisible)
            {
                list.Add("Segment Line Style");
            }

            return list;
        }

        public void CreateContextMenu()
        {
            List<string> menuItems = GetMenuItems();

            // Each call builds a new StackLayout and drops the old reference, so the old menu must
            // already be removed, as DismissMenu does in the long-press handler.
            contextMenu = new StackLayout
            {
                Spacing = 2,
                WidthRequest = MenuWidth,
                BackgroundColor = Color.Gray
            };

            foreach (string itemName in menuItems)
            {
                sortButton = new Label
                {
                    Text = itemName,
                    BackgroundColor = Color.LightGray,
                    TextColor = Color.Black,
                    WidthRequest = 160,
                    HeightRequest = 40,
                    Padding = 5,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The handler reads the Text of the tapped label, so the displayed text is the
                // action that runs.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += async (s, e) =>
                {
                    var label = s as Label;
                    // Process Action
                    await ProcessContextMenuActionAsync(label.Text);
                };
                sortButton.GestureRecognizers.Add(tapGestureRecognizer);
                contextMenu.Children.Add(sortButton);
            }
        }

        async Task ProcessContextMenuActionAsync(string action)
        {
            // Closing the menu first keeps it from staying on screen behind the map or modal pages
            // opened below.
            DismissMenu();

            if (action.Equals("Goto"))
            {
                // Goto acts on GPXManager's single selected waypoint; with none, nothing happens.
                var wp = GPXManager.GetOneSelectedWaypoint();
                if (wp != null)
                {
                    var getMMC = OMN3.Utils.StaticDataNew.Map;

                  // The point is stored in StaticDataNew.FindPlaceResult and also passed to
                  // SetCentre, which is awaited before the repaint flag is set.
                  var fpr = new GPGrid_WGS84(wp.lat, wp.lon);
                  StaticDataNew.FindPlaceResult = fpr;
                await  getMMC.SetCentre(fpr, true);

                    StaticDataNew.ForceRepaint = true;

                    // pop to the root page, i.e the map page
                    await Application.Current.MainPage.Navigation.PopToRootAsync(false);

                    //in Android the stack must be managed because this is not modal by default.

                    Startup.ServiceProvider.GetService<IDEWindow>().Close();
                }

            }
            else if (action.Equals("Edit Waypoint"))
            {
                // The edit window is resolved from the DI container and shown; it works on
                // whatever selection GPXManager holds.
                var awy = Startup.ServiceProvider.GetService<IEditWaypointWindow>();
                awy.Show();
            }
            else if (action.Equals(App.SharedApp.MenuVM.DeleteWaypointHeader))
            {
                // Delete entries are compared with the MenuVM header strings at tap time, so they
                // must still equal the text that GetMenuItems put on the label;
                // StaticDataNew.SetClear runs after each delete.
                await GPXManager.DeleteSelections();
                StaticDataNew.SetClear();
            }
            else if (action.Equals(App.SharedApp.MenuVM.DeleteRouteTrackHeader))
            {
                await GPXManager.DeleteCollection();
                StaticDataNew.SetClear();
            }

            else if (action.Equals("Waypoint Icon"))
            {
                // Each style page is wrapped in a NavigationPage with its bar hidden and pushed
                // modally without animation; the icon page is built through an async factory.
                Icons icons = await Icons.CreateAsync(RouteEditingIconOption.WpIcon);
                NavigationPage.SetHasNavigationBar(icons, false);
                await App.SharedApp.MainPage.Navigation.PushModalAsync(new NavigationPage(icons), false);
            }
            else if (action.Equals("Waypoint Style"))
            {
                IconStyles iconStyles = new IconStyles(RouteEditingIconStyleOption.WpIconStyle);
                NavigationPage.SetHasNavigationBar(iconStyles, false);
                await App.SharedApp.MainPage.Navigation.PushModalAsync(new NavigationPage(iconStyles), false);
            }
            else if (action.Equals("Segment Line Style"))
            {
                LineStyles lineStyles = new LineStyles(RouteEditingLineStyleOption.SegmentStyle);
                NavigationPage.SetHasNavigationBar(lineStyles, false);
                await App.SharedApp.MainPage.Navigation.PushModalAsync(new NavigationPage(lineStyles), false);
            }
        }

        void DataGrid_ItemsSourceChanged(object sender, GridItemsSourceChangedEventArgs e)
        {
        }

        void DataGrid_GridLoaded(object sender, GridLoadedEventArgs e)
        {
        }

        // called periodically to see we need more rows
        bool CanLoadMore()
        {
            // Lifted comparison of nullable ints gives false when either list is null, so no more
            // rows are requested then.
            return viewModel.NewItems?.Count < viewModel.Items?.Count;
        }

        // add more rows
        void ExecuteLoadMoreCommand()
        {
            // Position is read before LoadMoreItems so the grid can scroll back to the row the
            // user was on.
            dataGrid.IsBusy = true;
            var pos = viewModel.Position;
            viewModel.LoadMoreItems();
            dataGrid.ScrollToRowIndex(pos, true, ScrollToPosition.Start);
            dataGrid.IsBusy = false;
        }

        /// <summary>
        /// Rebuilds every column from scratch in key order.
        /// </summary>
        void RefreshColumns()
        {
            if (viewModel != null)
            {
                viewModel.RefreshColumns();
                dataGrid.Columns.Clear();

                for (int i = 0; i < viewModel.TotalKeys; i++)
                {
                    // Keys beyond the saved ColVisible array count as visible, e.g. with 3 saved
                    // flags and TotalKeys 5, columns 3 and 4 are always added.
                    if (i >= StaticSettings.ColVisible.Length || StaticSettings.ColVisible[i])
                    {
                        var col = new GridTextColumn { MappingName = viewModel._allMappings[i], HeaderText = viewModel._allKeys[i] };
                        if (i < StaticSettings.ColWidth.Length)
                        {
                            // A saved width of zero or less, including the -1 that SaveGridPref
                            // writes for hidden columns, becomes 100; keys beyond the ColWidth
                            // array keep the grid's default width.
                            if (StaticSettings.ColWidth[i] <= 0)
                            {
                                col.Width = 100;
                            }
                            else
                            {
                                col.Width = StaticSettings.ColWidth[i];
                            }
                        }
                        dataGrid.Columns.Add(col);
                    }
                }
            }
        }

        /// <summary>
        /// Records, for each key index, whether that key has a column, the column's current display
        /// index and its rendered width. A column matches only when both MappingName and HeaderText
        /// are equal.
        /// </summary>
        void SaveGridPref()
        {
            var t = viewModel.TotalKeys;

            var ColVisible = new bool[t];
            var ColPosition = new string[t];
            var ColWidth = new int[t];

            for (int i = 0; i < t; i++)
            {
                var MappingName = viewModel._allMappings[i];
                var HeaderText = viewModel._allKeys[i];

                var column = dataGrid.Columns.Where(x => x.MappingName == MappingName && x.HeaderText == HeaderText).FirstOrDefault();
                if (column != null)
                {
                    var index = dataGrid.Columns.IndexOf(column);
                    // If IndexOf fails, the slot keeps its defaults of false, null and 0.
                    if (index != -1)
                    {
                        ColVisible[i] = true;
                        ColPosition[i] = index.ToString();
                        ColWidth[i] = (int)column.ActualWidth;
                    }
                }
                else
                {
                    // Missing columns keep their key index as position and store -1 as width,
                    // which RefreshColumns turns into 100 if the column is shown again.
                    ColVisible[i] = false;
                    ColPosition[i] = i.ToString();
                    ColWidth[i] = -1;
                }
            }

            // All three arrays have TotalKeys entries and replace the previous settings together.
            StaticSettings.ColVisible = ColVisible;
            StaticSettings.ColPosition = ColPosition;
            StaticSettings.ColWidth = ColWidth;
        }

        // this is also called from GPXManager when there is an async. 

        async Task Refresh()
        {
 
            // The view model is cleared and its items bound, and BeginInit defers the view's
            // updates while Refresh loads.
            viewModel.Reset();
            dataGrid.ItemsSource = viewModel.Items;
            dataGrid?.View?.BeginInit(true);
            await viewModel.Refresh();
            // Items is assigned again after the await so the grid binds the collection as it
            // stands after loading; EndInit then lets the view update.
            dataGrid.ItemsSource = viewModel.Items;
            dataGrid?.View?.EndInit();
            // Selection and scroll position are restored after the new rows are in place.
            MoveGridToSelectedWaypoint();

        }

        void SetHeaderColor()
        {
            // throws a null reference sometimes.
            var drd = dataGrid.GetRowGenerator().Items.Where(x => x.RowIndex == 0).FirstOrDefault();
            if (drd != null)
            {
                // The row's private WholeRowElement field is read through reflection to reach the
                // control that draws the whole row.
                var vcc = (VirtualizingCellsControl)drd.GetType().GetRuntimeFields().Where(x => x.Name.Equals("WholeRowElement")
                                                          ).FirstOrDefault().GetValue(drd);

                if (vcc != null)
                {
                    vcc.BackgroundColor = Color.Red;
                }
            }
        }

        async Task UpdateGrid(Waypoint waypoint)
        {
            if (waypoint != null)
            {

                // Recomputes the waypoint's statistics before its row is recoloured.
                await waypoint.StatsPropertyChanged();

                // Row 0 is the header, so the item at Items index 0 is on grid row 1.
                var rowIndex = viewModel.Items.IndexOf(waypoint) + 1;
                var dataRow = dataGrid.GetRowGenerator().Items.Where(x => x.RowIndex == rowIndex).FirstOrDefault();

                // Rows that are not realised, such as those scrolled out of view under
                // virtualisation, are not found, and then nothing is recoloured.
                if (dataRow != null)
                {
                    var virtualizingCellsControl = (VirtualizingCellsControl)dataRow.GetType().GetRuntimeFields().Where(x => x.Name.Equals("WholeRowElement")).FirstOrDefault().GetValue(dataRow);
                    if (virtualizingCellsControl != null)
                    {
                        // MouseOver wins over IsSelected, and a row with neither is painted white.
                        if (waypoint.MouseOver)
                        {
                            virtualizingCellsControl.BackgroundColor = OMN3.Util.StaticSettings.SecondaryHoverColor;
                        }
                        else if (waypoint.IsSelected)
                        {
                            virtualizingCellsControl.BackgroundColor = OMN3.Util.StaticSettings.SelectedColor;
                        }
                        else
                        {
                            virtualizingCellsControl.BackgroundColor = Color.White;
                        }
                    }
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Unsubscribes from the static events before the page is left.
            Dispose();
            return base.OnBackButtonPressed(); // return false to block back button
        }

        public void Dispose()
        {
            try
            {
                // The static GPXManager events would otherwise keep calling into this page after
                // it is gone.
                GPXManager.RefreshGEColumns -= RefreshColumns;
                GPXManager.RefreshGEGrid -= Refresh;
                GPXManager.GPXSelectionEventUpdate -= GPXManager_GPXSelectionEventUpdate;
                viewModel.UpdateGrid -= UpdateGrid;
                viewModel?.Reset();
                // Clears the container and disposes the grid, and both references are set to null.
                StkContainer?.Children?.Clear();
                StkContainer = null;
                dataGrid?.Dispose();
                dataGrid = null;
            }
            catch (Exception ex)
            {
                // LoggingHelper.LogException returns the exception, which is then rethrown.
                throw LoggingHelper.LogException(ex);
            }
        }
    }
}
