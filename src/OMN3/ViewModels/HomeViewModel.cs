/*
 * Holds the state the home screen binds to: whether each side panel is visible, which panel type
 * each side shows, and the child view models those panels display. Setting CurrentLeftPanel or
 * CurrentRightPanel stores the value and then raises change notices for the values derived from
 * it. This lets one assignment refresh the header text and, on the right side, the sync-button and
 * IsRTW flags. SMVM and EditWaypointVM are read from shared static or app-level objects on each
 * access rather than stored here. The child view models such as GMVM and MM stay null until
 * something assigns them.
 */
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;
using OMN2;
using OMN2.Map;
using OMN3.Map;
using OMN3.Utils;

namespace OMN3.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        GMViewModel gm;
        ManageMapsViewModel mm;
        IconManagerViewModel iconVM;
        SettingsPanelViewModel settingsPanelVM;
        PanelType currentLeftPanel;
        PanelType currentRightPanel;
        /// <summary>
        /// The constructor overrides these starting values for both panels and for ShowGE, so only
        /// showFind keeps its true value.
        /// </summary>
        bool showFind = true;
        bool showGE = true;
        bool showRightPanel = true;
        bool showLeftPanel = true;

        int leftPanelRowSpan = 2;

        public HomeViewModel()
        {
            ShowRightPanel = false;
            ShowLeftPanel = false;
            // This writes the field directly, so unlike the two panel flags above, no change
            // notice is raised for ShowGE.
            showGE = false;
            CurrentRightPanel = PanelType.PANEL_FIND;
            CurrentLeftPanel = PanelType.PANEL_GM;
            // The handler is attached to a static event, so each GPX selection update makes
            // bindings re-read EditWaypointVM.
            GPXManager.GPXSelectionEventUpdate += GpxManagerOnGpxSelectionEventUpdate;
        }

        public GMViewModel GMVM
        {
            get => gm;
            set
            {
                SetProperty(ref gm, value);
            }
        }

        public ManageMapsViewModel MM
        {
            get => mm;
            set
            {
                SetProperty(ref mm, value);
            }
        }

        public SMViewModel SMVM
        {
            get { return StaticDataNew.SMViewModel; }
        }


        public IconManagerViewModel IconVM
        {
            get => iconVM;
            set
            {
                SetProperty(ref iconVM, value);
            }
        }

        public SettingsPanelViewModel SettingsPanelVM
        {
            get => settingsPanelVM;
            set
            {
                SetProperty(ref settingsPanelVM, value);
            }
        }
        
        public bool ShowRightPanel
        {
            get => showRightPanel;
            set
            {
                SetProperty(ref showRightPanel, value);
            }
        }

        public bool ShowLeftPanel
        {
            get => showLeftPanel;
            set
            {
                SetProperty(ref showLeftPanel, value);
            }
        }

        public bool ShowFind
        {
            get => showFind;
            set
            {
                SetProperty(ref showFind, value);
            }
        }

        public bool ShowGE
        {
            get => showGE;
            set
            {
                SetProperty(ref showGE, value);
            }
        }


        public PanelType CurrentLeftPanel
        {
            get => currentLeftPanel;
            set
            {
                SetProperty(ref currentLeftPanel, value);
                // LeftPanelHeader has no setter and is computed from the panel type, so announcing
                // it here is the only way its binding refreshes.
                RaisePropertyChanged("LeftPanelHeader");
            }
        }

        public PanelType CurrentRightPanel
        {
            get => currentRightPanel;
            set
            {
                SetProperty(ref currentRightPanel, value);
                RaisePropertyChanged("RightPanelHeader");
                // For example, setting PANEL_MANAGE_MAPS makes IsSyncButtonVisible true and IsRTW
                // false, while PANEL_GM gives the reverse.
                RaisePropertyChanged("IsSyncButtonVisible");
                RaisePropertyChanged("IsRTW");
            }
        }

        public bool IsSyncButtonVisible => CurrentRightPanel == PanelType.PANEL_MANAGE_MAPS;

        public bool IsRTW => CurrentRightPanel == PanelType.PANEL_GM;

        public EditWaypointViewModel EditWaypointVM => App.SharedApp.EditWaypointVM;

        void GpxManagerOnGpxSelectionEventUpdate()
        {
            // EditWaypointVM is fetched from App.SharedApp on every read, so this notice is what
            // makes bindings pick up a replaced instance.
            RaisePropertyChanged("EditWaypointVM"); 
        }

        #region Colors

        public Color HeaderColor => Color.White;

        #endregion

        /// <summary>
        /// These read the backing fields and only refresh through the notices raised in the two
        /// panel setters.
        /// </summary>
        public string LeftPanelHeader => GetPanelName(currentLeftPanel);
        public string RightPanelHeader => GetPanelName(currentRightPanel);

        public int LeftPanelRowSpan
        {
            get => leftPanelRowSpan;
            set
            {
                SetProperty(ref leftPanelRowSpan, value);
            }
        }


        /// <summary>
        /// Maps each of the nine listed panel types to its header title. Any other value falls to
        /// the default and returns an empty string, never null.
        /// </summary>
        string GetPanelName(PanelType panelType)
        {
            string result = null;
            switch (panelType)
            {
                case PanelType.PANEL_FIND:
                    result = "Find";
                    break;
                case PanelType.PANEL_EDIT_WAYPOINT:
                    result = "Edit Waypoint";
                    break;
                case PanelType.PANEL_GM:
                    result = "Routes, Tracks & Waypoints";
                break;
                case PanelType.PANEL_MANAGE_MAPS:
                    result = "Manage Maps";
                    break;
                case PanelType.PANEL_PREFERENCES:
                    result = "Preferences";
                    break;
                case PanelType.PANEL_PRINT:
                    result = "Print";
                    break;
                case PanelType.PANEL_WAYPOINT_STYLE:
                    result = "Waypoint Style";
                    break;
                case PanelType.PANEL_LINE_STYLE:
                    result = "Line Style";
                    break;
                case PanelType.PANEL_ICON_MANAGER:
                    result = "Icon Manager";
                    break;
                default:
                    result = string.Empty;
                    break;
            }

            return result;
        }


    }
}
