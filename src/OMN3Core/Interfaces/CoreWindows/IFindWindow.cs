/*
 * Synchronous show, close and refresh, plus a closing handler that, once attached, can set
 * e.Cancel to stop the close.
 */
namespace OMN3Core.Interfaces.CoreWindows
{
    public interface IFindWindow
    {
        void Show();

        void Close();

        void Refresh();

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);
    } 
}
