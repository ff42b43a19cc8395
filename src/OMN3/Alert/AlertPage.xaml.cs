/*
 * Code-behind for a XAML alert page that fills in a title and message, and completes the caller's
 * TaskCompletionSource when OK is pressed so the caller can await the user's acknowledgement.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace OMN3.Alert
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertPage 
    {
        private readonly TaskCompletionSource<object> _TaskCompletionSource;
        
        /// <summary>
        /// Skips InitializeComponent and leaves the completion source null, so OK does nothing on a
        /// page built this way.
        /// </summary>
        public AlertPage()
        {
        }

        public AlertPage(string title, string message, TaskCompletionSource<object> tcs)
        {
            InitializeComponent();

            _TaskCompletionSource = tcs;

            TxtTitle.Text = title;
            TxtMessage.Text = message;
        }

        private void OkClicked(object sender, EventArgs e)
        {
            try
            {
                if (_TaskCompletionSource != null && !_TaskCompletionSource.Task.IsCompleted)
                {
                    _TaskCompletionSource.SetResult(null);
                }
            }
            catch (Exception ex)
            {
                var xx = ex.Message;
            }
        }
    }
}
