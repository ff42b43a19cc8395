/*
 * Hosts a main page that puts a map in the middle of a grid, with a right panel, a left panel and
 * a bottom panel that can each open and close. Init builds the view model, the find panel and the
 * map. It then gives StaticDataNew the toggle delegates so other code can switch panels, fills the
 * panels and attaches size handlers. Each toggle first changes the view model's flags, then
 * rebuilds that side's content, then calls AdjustPanels, which sizes grid rows and columns to 400
 * or 0 to match the flags. Some panels are built once and reused, while others are rebuilt every
 * time they open.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN3.Interfaces;
using OMN3.UI;
using OMN3.Utils;
using OMN3.ViewModels;
using OMN3Core.Interfaces;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Holds which panel each side shows and whether the sides and the bottom panel are
        /// visible; it is reassigned as BindingContext after every change.
        /// </summary>
        HomeViewModel homeViewModel;

        FindPanelMainMacOS find;
        PrintPanel printPanel;
        MainMapPageMacOS map;
        GM gm;

        /// <summary>
        /// Last known bounds of the four containers, copied by UpdateBounds whenever any of them
        /// resizes or the bottom panel toggles.
        /// </summary>
        Rectangle rightPanelRect;
        Rectangle geRect;
        Rectangle mapRect;
        Rectangle leftPanelRect;

        /// <summary>
        /// ManageMaps, PrintPanel and GM are built on first opening and kept; WaypointStyle,
        /// LineStyle and IconManager are rebuilt on each opening; GEPanel is built when the bottom
        /// panel opens and disposed when it closes.
        /// </summary>
        ManageMaps manageMaps;
        SettingsPanel settings;
        GEPanel gePanel;
        EditWaypoint editWaypoint;
        WaypointStyle waypointStyle;
        LineStyle lineStyle;
        IconManager iconManager;

        public HomePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must finish before any toggle delegate runs, because the toggles read homeViewModel and
        /// the panels built here.
        /// </summary>
        public async Task Init()
        {
            homeViewModel = new HomeViewModel();

            find = new FindPanelMainMacOS();
            await find.InitAsync();

            map = new MainMapPageMacOS();
            await map.MapControl.Init();

            settings = new SettingsPanel();

            // The host's toolbar and the map open and close the panels through these.
            StaticDataNew.RightPanelToggle = RightPanelToggled;
            StaticDataNew.LeftPanelToggle = LeftPanelToggled;
            StaticDataNew.OnGEToggle = Map_OnGEToggle;

            // Built before the first UpdateRighPanel call, since PANEL_EDIT_WAYPOINT adds its
            // content without a null check; the same holds for find and settings.
            editWaypoint = new EditWaypoint();

            // The panels are filled before AdjustPanels, so the first layout already matches the
            // view model's flags.
            await UpdateRighPanel();
            await UpdateLeftPanel();


            StkMapContainer.Children.Add(map.Content);

            BindingContext = homeViewModel;
            AdjustPanels();

            // Attached last, so the cached bounds are first filled on the first resize after Init.
            StkMapContainer.SizeChanged += StkMainPanel_SizeChanged;
            StkRightPanel.SizeChanged += StkRightPanel_SizeChanged;
            StkBottomPanel.SizeChanged += StkBottomPanel_SizeChanged;
            StkLeftPanel.SizeChanged += StkLeftPanel_SizeChanged;
        }

        /// <summary>
        /// Runs on every right-side toggle. It empties the content and hides the print service each
        /// time, so only the PANEL_PRINT case makes it visible again.
        /// </summary>
        private async Task UpdateRighPanel()
        {
            // Clear right panel
            StkRightPanelContent.Children?.Clear();

            ServiceProviderServiceExtensions.GetService<IPrintService>(Startup.ServiceProvider).Reset();
            ServiceProviderServiceExtensions.GetService<IPrintService>(Startup.ServiceProvider).SetVisible(false);

            // Clear the selected map coverage unless the manage maps panel stays open
            if (homeViewModel.CurrentRightPanel == PanelType.PANEL_MANAGE_MAPS)
            {
                if (!homeViewModel.ShowRightPanel)
                {
                    ServiceProviderServiceExtensions.GetService<IMyMapsService>(Startup.ServiceProvider).SelectedMapCoverage = null;
                }
            }
            else
            {
                ServiceProviderServiceExtensions.GetService<IMyMapsService>(Startup.ServiceProvider).SelectedMapCoverage = null;
            }

            // When ShowRightPanel is false the content stays empty; a PanelType with no case here,
            // such as PANEL_NONE, also leaves it empty.
            if (homeViewModel.ShowRightPanel)
            {
                switch (homeViewModel.CurrentRightPanel)
                {
                    case PanelType.PANEL_FIND:
                        StkRightPanelContent.Children.Add(find.Content);
                        break;
                    case PanelType.PANEL_MANAGE_MAPS:
                        // Created once, and its view model is published through homeViewModel.MM;
                        // later openings reuse the same instance and its state.
                        if (manageMaps == null)
                        {
                            manageMaps = await ManageMaps.CreateAsync();
                            homeViewModel.MM = manageMaps.GetViewModel();
                        }
                        StkRightPanelContent.Children.Add(manageMaps.Content);
                        break;
                    case PanelType.PANEL_PRINT:
                        // The print service becomes visible before the panel is created or
                        // refreshed.
                        ServiceProviderServiceExtensions.GetService<IPrintService>(Startup.ServiceProvider).SetVisible(true);
                        if (printPanel == null)
                        {
                            printPanel = await PrintPanel.CreateAsync();
                        }
                        // Called on every opening, including when the panel instance is reused.
                        printPanel.Refresh();
                        StkRightPanelContent.Children.Add(printPanel.Content);
                        break;
                    case PanelType.PANEL_PREFERENCES:
                        // The settings panel comes from Init; its view model is reassigned and its
                        // UI updated each time it opens.
                        homeViewModel.SettingsPanelVM = settings.GetViewModel();
                        StkRightPanelContent.Children.Add(settings.Content);
                        settings.UpdateUI();
                        break;
                    case PanelType.PANEL_EDIT_WAYPOINT:
                        StkRightPanelContent.Children.Add(editWaypoint.Content);
                        break;
                    case PanelType.PANEL_WAYPOINT_STYLE:
                        // A new instance is built and initialized every time this panel opens,
                        // replacing the one held before; LineStyle below works the same way.
                        waypointStyle = new WaypointStyle();
                        await waypointStyle.InitAsync();
                        StkRightPanelContent.Children.Add(waypointStyle.Content);
                        break;
                    case PanelType.PANEL_LINE_STYLE:
                        lineStyle = new LineStyle();
                        await lineStyle.InitAsync();
                        StkRightPanelContent.Children.Add(lineStyle.Content);
                        break;
                    case PanelType.PANEL_ICON_MANAGER:
                        // Reads StaticDataNew.SelectedIconManagerMode at the moment of opening, so
                        // the mode must be set before the toggle.
                        iconManager = await IconManager.CreateAsync(StaticDataNew.SelectedIconManagerMode);
                        homeViewModel.IconVM = iconManager.GetViewModel();
                        StkRightPanelContent.Children.Add(iconManager.Content);
                        break;
                    case PanelType.PANEL_GM:
                        // Uses the same GM instance as the left panel, through GMContentAsync.
                        StkRightPanelContent.Children.Add(await GMContentAsync());
                        break;
                }
            }

            // Set after every update, whether or not any content was added.
            StaticDataNew.ForceRepaint = true;
        }

        /// <summary>
        /// Only PANEL_GM is shown on the left; any other CurrentLeftPanel, or a hidden left panel,
        /// leaves the content empty.
        /// </summary>
        private async Task UpdateLeftPanel()
        {
            StkLeftPanelContent.Children?.Clear();

            if (homeViewModel.ShowLeftPanel && homeViewModel.CurrentLeftPanel == PanelType.PANEL_GM)
                StkLeftPanelContent.Children.Add(await GMContentAsync());
        }

        /// <summary>The GPX manager's content, made once for whichever panel shows it.</summary>
        private async Task<View> GMContentAsync()
        {
            // Lazily built on the first request from either side; homeViewModel.GMVM is set only
            // then.
            if (gm == null)
            {
                gm = new GM();
                await gm.Init();
                homeViewModel.GMVM = gm.GetViewModel();
            }
            return gm.Content;
        }

        void StkRightPanel_SizeChanged(object sender, EventArgs e)
        {
            UpdateBounds();
        }

        void StkMainPanel_SizeChanged(object sender, EventArgs e)
        {
            UpdateBounds();
        }

        void StkBottomPanel_SizeChanged(object sender, EventArgs e)
        {
            UpdateBounds();
        }

        void StkLeftPanel_SizeChanged(object sender, EventArgs e)
        {
            UpdateBounds();
        }

        /// <summary>
        /// Called by all four size handlers and by the bottom-panel toggle, so all four rectangles
        /// are refreshed together.
        /// </summary>
        void UpdateBounds()
        {
            mapRect = StkMapContainer.Bounds;
            rightPanelRect = StkRightPanel.Bounds;
            geRect = StkBottomPanel.Bounds;
            leftPanelRect = StkLeftPanel.Bounds;
        }

        /// <summary>
        /// With forceClose false, ShowGE flips (false becomes true, true becomes false); with
        /// forceClose true it always ends false. The bounds are then re-read after AdjustPanels has
        /// changed the grid.
        /// </summary>
        private void Map_OnGEToggle(bool forceClose)
        {
            if (!forceClose)
            {
                homeViewModel.ShowGE = !homeViewModel.ShowGE;
            }
            else
            {
                homeViewModel.ShowGE = false;
            }

            BindingContext = homeViewModel;
            AdjustPanels();
            UpdateBounds();
        }

        /// <summary>
        /// Given to StaticDataNew.RightPanelToggle in Init; LeftPanelToggled plays the same role
        /// for the left side.
        /// </summary>
        private async Task RightPanelToggled(PanelType panelType)
        {
            await ToggleRightPanel(panelType);
        }

        private async Task LeftPanelToggled(PanelType panelType)
        {
            await ToggleLeftPanel(panelType);
        }

        /// <summary>
        /// Choosing the panel already current flips visibility, so opening Find twice closes it.
        /// Choosing a different panel switches to it and always shows it. For example, from Find
        /// showing, choosing Print shows Print.
        /// </summary>
        private async Task ToggleRightPanel(PanelType panelType)
        {
            if (homeViewModel.CurrentRightPanel == panelType)
            {
                homeViewModel.ShowRightPanel = !homeViewModel.ShowRightPanel;
            }
            else
            {
                homeViewModel.CurrentRightPanel = panelType;
                homeViewModel.ShowRightPanel = true;
            }

            // Done whenever Preferences is chosen, whether this call opens or closes it.
            if (panelType == PanelType.PANEL_PREFERENCES)
            {
                StaticDataNew.PreviousPanel = PanelType.PANEL_NONE;
            }

            // Closing the right panel also turns off the bottom panel flag; the bottom panel
            // itself is removed by the AdjustPanels call at the end.
            if (!homeViewModel.ShowRightPanel)
            {
                homeViewModel.ShowGE = false;
                StaticDataNew.CurrentPanel = PanelType.PANEL_NONE;
            }
            else
            {
                StaticDataNew.CurrentPanel = panelType;
            }

            BindingContext = homeViewModel;

            // The content is rebuilt before the column widths change.
            await UpdateRighPanel();

            AdjustPanels();
        }

        private async Task ToggleLeftPanel(PanelType panelType)
        {
            if (homeViewModel.CurrentLeftPanel == panelType)
                homeViewModel.ShowLeftPanel = !homeViewModel.ShowLeftPanel;
            else
            {
                homeViewModel.CurrentLeftPanel = panelType;
                homeViewModel.ShowLeftPanel = true;
            }

            // As on the right, closing the left panel also turns the bottom panel flag off.
            if (!homeViewModel.ShowLeftPanel)
            {
                homeViewModel.ShowGE = false;
            }

            BindingContext = homeViewModel;

            await UpdateLeftPanel();

            AdjustPanels();
        }

        /// <summary>
        /// Column 0 is the left panel, column 1 the map at star width, column 2 the right panel;
        /// row 0 is the map and row 1 the bottom panel. Each open side gets 400 units and each
        /// closed side gets 0.
        /// </summary>
        private void AdjustPanels()
        {
            if (homeViewModel.ShowGE)
            {
                // Building only when null means repeated calls while open keep the same panel; the
                // two refresh delegates run only when the panel is first added.
                if (gePanel == null)
                {
                    gePanel = new GEPanel();
                    StkBottomPanel.Children.Add(gePanel.Content);
                    mainGrid.RowDefinitions[1].Height = new GridLength(400, GridUnitType.Absolute);
                    mainGrid.RowDefinitions[0].Height = new GridLength(1.0, GridUnitType.Star);

                    GEPanel.RefreshGEInfo?.Invoke();
                    GEPanel.RefreshGEGrid?.Invoke();
                }
            }
            else
            {
                // Runs on every call with the bottom panel hidden, including the first one from
                // Init, when gePanel is still null.
                StkBottomPanel?.Children?.Clear();
                StkBottomPanel.Layout(new Rectangle(0, 0, -1, -1));
                gePanel?.Dispose();
                gePanel = null;
                mainGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Absolute);
                mainGrid.RowDefinitions[0].Height = new GridLength(1.0, GridUnitType.Star);
            }

            // Column 1 is reset to star in every branch, so the map always takes the width the
            // side panels leave.
            if (homeViewModel.ShowRightPanel)
            {
                mainGrid.ColumnDefinitions[2].Width = new GridLength(400, GridUnitType.Absolute);
                mainGrid.ColumnDefinitions[1].Width = new GridLength(1.0, GridUnitType.Star);
            }
            else
            {
                mainGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Absolute);
                mainGrid.ColumnDefinitions[1].Width = new GridLength(1.0, GridUnitType.Star);

                StkRightPanel.Layout(new Rectangle(0, 0, -1, -1));
            }

            if (homeViewModel.ShowLeftPanel)
            {
                mainGrid.ColumnDefinitions[0].Width = new GridLength(400, GridUnitType.Absolute);
                mainGrid.ColumnDefinitions[1].Width = new GridLength(1.0, GridUnitType.Star);
            }
            else
            {
                mainGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Absolute);
                mainGrid.ColumnDefinitions[1].Width = new GridLength(1.0, GridUnitType.Star);

                StkLeftPanel.Layout(new Rectangle(0, 0, -1, -1));
            }

            BindingContext = homeViewModel;
        }

        /// <summary>
        /// Returns null until Init has run.
        /// </summary>
        public MainMapPageMacOS GetMap()
        {
            return map;
        }

        private void GETapped(object sender, EventArgs e)
        {
        }

        private void FindTapped(object sender, EventArgs e)
        {
        }

        private void GMTapped(object sender, EventArgs e)
        {
        }

        private void PrinterTapped(object sender, EventArgs e)
        {
        }

        private void SettingsTapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Toggles whichever right panel is current, so it closes an open panel and reopens the
        /// same one if closed.
        /// </summary>
        public async void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            await ToggleRightPanel(homeViewModel.CurrentRightPanel);
        }

        public void CloseLeftPanelTapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Zooms the map out one step; the handler below zooms in through the same control.
        /// </summary>
        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            map.mapControl.ZoomOut();
            
        }

        private void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            map.mapControl.ZoomIn();
        }
    }
}
