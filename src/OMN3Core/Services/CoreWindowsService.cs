/*
 * Implements the core-window interface with members that do nothing: Show, Refresh, Close and the
 * closing handler are empty, and Save returns an already completed task.
 */
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Forms;

using OMN3Core.Interfaces.CoreWindows;

namespace OMN3Core.Services
{
    class CoreWindowsService : ICoreWindowsService
    {
        public void Show()
        {
        }

        public void Refresh()
        {
        }

        public void Close()
        {
        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        public Task Save()
        {
            return Task.CompletedTask;
        }
    }
}
