/*
 * Same member list as ISMLineWindow: awaitable Show and Save, synchronous Close, Refresh and
 * closing handler.
 */
namespace OMN3Core.Interfaces.CoreWindows
{
    using System.Threading.Tasks;

    public interface ISMWpWindow
    {
        Task Show();

        void Close();

        void Refresh();

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);

        Task Save();
    }
}
