/*
 * ShowAsync is awaitable, while Close, Refresh and the closing handler run synchronously.
 */
namespace OMN3Core.Interfaces.CoreWindows
{
    using System.Threading.Tasks;

    public interface IMyMapsWindow
    {
        Task ShowAsync();
        
        void Close();

        void Refresh();

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);
    }
}
