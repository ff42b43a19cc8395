/*
 * Window with separate awaitable Init and Show calls, plus synchronous Close, Refresh and a
 * closing handler.
 */
namespace OMN3Core.Interfaces.CoreWindows
{
    using System.Threading.Tasks;

    public interface IOpenWindow
    {
        Task Init();
        Task Show();

        void Close();

        void Refresh();

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);
    }
}
