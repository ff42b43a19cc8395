/*
 * Icon manager window with two awaitable Show overloads, one per selection type, picked at compile
 * time by the argument's static type.
 */
namespace OMN3Core.Interfaces.CoreWindows
{
    using OMN3.UI;
    using System.Threading.Tasks;

    /// <summary>
    /// Implicit values run from 0 to 4, so GPXManager is also default(SelectCommandEnum).
    /// </summary>
    public enum SelectCommandEnum
    {
        GPXManager,
        DefaultWaypointIcon,
        DefaultRoutepointIcon,
        DefaultTrackpointIcon,
        GPSMarker

    }

    public interface IIconManagerWindow
    {
        Task Show(SelectCommandEnum aSelectCommandEnum);
        Task Show(RouteEditingIconOption aSelectCommandEnum);
        
        void Close();
        void Refresh();

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);

        void Sync();
    }
}
