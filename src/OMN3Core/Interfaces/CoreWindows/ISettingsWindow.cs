/*
 * Here Refresh, not Show, is the awaitable member; Show, Close and the closing handler are
 * synchronous.
 */
namespace OMN3Core.Interfaces.CoreWindows
{
    using System.Threading.Tasks;

    public interface ISettingsWindow
    {
        void Show();
        void Close();
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);
        Task Refresh();
    }
}
