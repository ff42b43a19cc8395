/*
 * Same synchronous member list as IDEWindow: show, close, refresh, RefreshColumns and a closing
 * handler.
 */
namespace OMN3Core.Interfaces.CoreWindows
{
    public interface IInfoWindow
    {
        void Show();

        void Close();

        void Refresh();

        void RefreshColumns();

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);
    } 
}
