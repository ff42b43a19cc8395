/*
 * Asks for a password in an OK/Cancel popup with a masked entry and completes the caller's
 * TaskCompletionSource<string> with it. OK sets the entry's text; Cancel sets null, and the Closed
 * event routes through the same decline method, so the close button or any other dismissal also
 * yields null. Because every path checks Task.IsCompleted first, the earliest completion wins and
 * a close after OK leaves the password in place.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace RENVAVAN.Alert
{
    class InputPasswordPopup : SfPopupLayout
    {
        private readonly TaskCompletionSource<string> _TaskCompletionSource;
        /// <summary>
        /// Assigned by the template factory when the content is built; before that it is null.
        /// </summary>
        private Entry TxtPassword;
        public InputPasswordPopup(string title, string message, string initialText, TaskCompletionSource<string> tcs, bool showCancel = false)
        {
            _TaskCompletionSource = tcs;

            Label lblMessage;
            DataTemplate customTemplate = new DataTemplate(() =>
            {
                lblMessage = new Label
                {
                    Text = message,
                    HorizontalTextAlignment = TextAlignment.Start
                };

                // IsPassword masks the typed characters; the placeholder only shows while the
                // field is empty.
                TxtPassword = new Entry
                {
                    Text = initialText,
                    IsPassword = true,
                    Placeholder = "Password"
                }; ;

                StackLayout layout = new StackLayout
                {
                    Spacing = 5,
                    Padding = new Thickness(5, 5, 5, 5),
                    Orientation = StackOrientation.Vertical,
                    Children = { lblMessage, TxtPassword }
                };

                return layout;

            });

            PopupView.AppearanceMode = AppearanceMode.TwoButton;
            PopupView.AcceptButtonText = "OK";
            PopupView.DeclineButtonText = "Cancel";
            PopupView.AcceptCommand = new Command(AcceptClicked);
            PopupView.DeclineCommand = new Command(DeclineClicked);
            PopupView.HeaderTitle = title;

            PopupView.ShowHeader = true;
            PopupView.ShowFooter = true;
            PopupView.ShowCloseButton = showCancel;
            PopupView.ContentTemplate = customTemplate;
            // Any other dismissal (close button, outside tap) completes the task like Cancel.
            Closed += (sender, e) => DeclineClicked();
        }

        private void AcceptClicked()
        {
            try
            {
                if (TxtPassword != null)
                {
                    TxtPassword.Unfocus();
                }

                // The raw text, without trimming, is what the caller receives; an empty field is
                // not turned into null.
                var text = TxtPassword.Text;

                if (_TaskCompletionSource != null && !_TaskCompletionSource.Task.IsCompleted)
                {
                    _TaskCompletionSource.SetResult(text);
                }
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        private void DeclineClicked()
        {
            try
            {
                if (TxtPassword != null)
                {
                    TxtPassword.Unfocus();
                }

                // Also reached from Closed, so without this check a close after OK would call
                // SetResult a second time and throw.
                if (_TaskCompletionSource != null && !_TaskCompletionSource.Task.IsCompleted)
                {
                    _TaskCompletionSource.SetResult(null);
                }
            }
            catch (Exception e)
            {
                // ignored
            }
        }
    }
}
