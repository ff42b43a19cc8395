/*
 * A window that shows, closes, refreshes and saves asynchronously, with a closing handler shaped
 * like a CancelEventHandler.
 */
namespace OMN3Core.Interfaces.CoreWindows
{
    using System.Threading.Tasks;

    public interface ICoreWindow
    {
        void Show();
        void Close();
        void Refresh();

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);

        Task Save();
    }
}
