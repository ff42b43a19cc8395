/*
 * Login window whose Show returns a Task for callers to await; it declares no Refresh.
 */
namespace OMN3Core.Interfaces.CoreWindows
{
    using System.Threading.Tasks;

    public interface ILoginWindow
    {
        Task Show();

        void Close();

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);
    }
}
