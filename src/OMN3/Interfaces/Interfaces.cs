/*
 * Service contracts for the app: analytics event logging and user id; selectable items that notify
 * property changes and carry a jump command; print-area rectangles, visibility and view model; and
 * interactive route editing on the map.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using OMN2.Grids.GPs;

using OMN3.ViewModels.MyMaps;

using OMN3Core.Map;
using OMN3Core.OGrids;

using SkiaSharp;

using Xamarin.Forms;
using TelreTra.OGrids;

namespace OMN3.Interfaces
{
    public interface IFirebaseService
    {
        void LogEvent(string eventId);

        void LogEvent(string eventId, string param, string value);

        /// <summary>
        /// Logs one event with any number of name-value parameters; the two overloads above send
        /// none or one.
        /// </summary>
        void LogEvent(string eventId, IDictionary<string, string> parameters);

        void SetUserId(string userId);
    }

    public interface IGMItem : INotifyPropertyChanged
    {
        Task SelectItemAsync();

        bool IsSelected { get; set; }

        Command CommandJump { get; set; }
    }

    public interface IPrintService
    {
        List<OPointRect> GetRectangles();

        Task CalculateRectanglesAsync();

        void Reset();

        Task InitAsync();

        void Refresh();

        PrintingViewModel GetPrintingViewModel();

        void SetVisible(bool isVisible);

        bool GetIsVisible();
    }

    /// <summary>
    /// Pointer handlers take the screen point as an SKPoint along with the current MapRect and
    /// zoom. AddWaypointAsync has an overload that takes an explicit WGS84 point.
    /// </summary>
    public interface IRouteService
    {
        Task StartRouteAsync(MapRect mapRect);

        void EndRoute(MapRect mapRect, double aZoom);

        Task AddWaypointAsync(MapRect mapRect);

        Task AddWaypointAsync(MapRect mapRect, GPGrid_WGS84 wGS84);

        bool OnMouseMove(SKPoint aPoint, MapRect mapRect, bool aLeftMouseButtonPressed, double aZoom);

        Task OnLeftMouseDownAsync(SKPoint aPoint, MapRect mapRect, double aZoom);

        Task OnLeftMouseUpAsync(MapRect mapRect, float aZoom);

        void SetPreviousPointRight(SKPoint point);

        Task ContinueRouteAsync(MapRect mapRect);

        void SetMenuOpen(bool menuOpen);

        bool IsMenuOpen();
    }
}
