/*
 * View-model enums and a callback: geolocation follow states, the side panel shown, the settings
 * pages, and tracklog recording state.
 */
using System.Threading.Tasks;

namespace OMN3.ViewModels
{
    public enum GeolocationStatus
    {
        Off,
        OnCentred,
        OnDelayedCentred,
        OnNotCentred,
        OnDelayedNotCentred
    }

    /// <summary>
    /// Same shape as OMN3.UI.GotoDelegate, but a separate type, so one cannot be assigned to the
    /// other.
    /// </summary>
    public delegate Task GotoDelegate();

    public enum PanelType
    {
        PANEL_NONE,
        PANEL_FIND,
        PANEL_MANAGE_MAPS,
        PANEL_GM,
        PANEL_PRINT,
        PANEL_PREFERENCES,
        PANEL_EDIT_WAYPOINT,
        PANEL_WAYPOINT_STYLE,
        PANEL_LINE_STYLE,
        PANEL_ICON_MANAGER
    }

    /// <summary>
    /// Values are explicit and out of order: Setting_Editing is 3, between Coordinates (2) and
    /// Styles_Icons (4). Code that stores or compares these numbers depends on the values, not the
    /// order.
    /// </summary>
    public enum SettingsType
    {
        Setting_Units = 1,
        Setting_Coordinates = 2,
        Setting_Styles_Icons = 4,
        Setting_Waypoint_Info = 5,
        Setting_Estimated_Time = 6,
        Setting_Data = 7,
        Setting_My_Subscriptions = 8,
        Setting_My_Account = 9,
        Setting_Reset = 10,
        Setting_Editing = 3
    }

    public enum TracklogStatus
    {
        Stopped,
        Paused,
        Recording
    }
}
