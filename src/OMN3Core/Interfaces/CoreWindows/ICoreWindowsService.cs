/*
 * Same members as ICoreWindow under a service name; Save is the only member that returns a Task.
 */
namespace OMN3Core.Interfaces.CoreWindows
{
    using System.Threading.Tasks;

    public interface ICoreWindowsService
    {
        void Show();

        void Close();

        void Refresh();

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);

        Task Save();
    }
}
