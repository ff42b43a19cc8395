/*
 * Awaitable Show, synchronous Close and a closing handler; no Refresh or Save is declared.
 */
namespace OMN3Core.Interfaces.CoreWindows
{
    using System.Threading.Tasks;

    public interface ISyncWindow
    {
        Task Show();
        void Close();
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);

    }
}
