/*
 * Prompts for a line of text in an OK/Cancel popup and hands the result to the caller through a
 * TaskCompletionSource<string>. OK completes the task with the entry's current text, while Cancel
 * and any other close complete it with null. The entry is created inside the content template and
 * kept in a field so the accept command can read it later; the Closed handler uses TrySetResult so
 * it cannot override an answer already given.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace RENVAVAN.Alert
{
    class InputAlertPopup : SfPopupLayout
    {
        private readonly TaskCompletionSource<string> _TaskCompletionSource;
        
        /// <summary>
        /// Null until the template factory runs; each build of the content replaces it with the
        /// newly created entry.
        /// </summary>
        private Entry TxtInput;

        public InputAlertPopup(string title, string message, string initialText, TaskCompletionSource<string> tcs,bool showCancel = false)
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

                // initialText pre-fills the field, so accepting without editing returns it
                // unchanged.
                TxtInput = new Entry
                {
                    Text = initialText
                }; ;

                StackLayout layout = new StackLayout
                {
                    Spacing = 5,
                    Padding = new Thickness(5, 5, 5, 5),
                    Orientation = StackOrientation.Vertical,
                    Children = { lblMessage,TxtInput }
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
            Closed += (sender, args) => _TaskCompletionSource?.TrySetResult(null);
            PopupView.ContentTemplate = customTemplate;
        }

        private void AcceptClicked()
        {
            try
            {
                if (TxtInput != null)
                {
                    // Drops keyboard focus from the entry before the result is delivered.
                    TxtInput.Unfocus();
                }

                // Text is passed on as is, without trimming, so an empty string from OK is a
                // different outcome from the null of a cancel.
                var text = TxtInput.Text;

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
                if (TxtInput != null)
                {
                    TxtInput.Unfocus();
                }

                if (_TaskCompletionSource != null && !_TaskCompletionSource.Task.IsCompleted)
                {
                    // Null marks a cancel; closing with the close button also gives null.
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
