using OMN3.Azure;
using Xamarin.Forms;

namespace OMN3.ViewModels
{
    /// <summary>
    /// The sync page's message, following the progress the cloud sync reports.
    /// </summary>
    public class SyncViewModel : BaseViewModel
    {
        private string _message = "Syncing with Melvatra Cloud. Please wait.";

        public SyncViewModel()
        {
            AzureCloud.SyncEvent += OnSyncEvent;
        }

        public string Message
        {
            // SetProperty raises the change notification only when the value differs, so the same
            // message twice does not refresh the page.
            get => _message;
            set => SetProperty(ref _message, value);
        }

        private void OnSyncEvent(double aPct, string aMessage)
        {
            // Progress reports that carry no text leave the last message on screen.
            if (string.IsNullOrEmpty(aMessage))
                return;
            // Sync events can arrive on a background thread, and a bound property must change on
            // the UI thread.
            Device.BeginInvokeOnMainThread(() => Message = aMessage);
        }
    }
}
