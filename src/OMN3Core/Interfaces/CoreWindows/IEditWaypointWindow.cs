/*
 * Internal window contract, usable only inside its own assembly: synchronous show, close, refresh
 * and a closing handler.
 */
namespace OMN3Core.Interfaces.CoreWindows
{
    internal interface IEditWaypointWindow
    {
        void Show();

        void Close();

        void Refresh();

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);
    }
}
