/*
 * Builds and at once opens a one-button alert popup showing a bold title and a message, and
 * completes the caller's TaskCompletionSource when the user presses Ok or the popup closes any
 * other way. The caller awaits the source's Task to pause until the alert is dismissed. Both
 * completion paths check for or tolerate an already finished task, so the result is set once.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace OMN3.Alert
{
    public class AlertPopup : SfPopupLayout
    {
        private readonly TaskCompletionSource<object> _TaskCompletionSource;

        /// <summary>
        /// A fontSize of 0 keeps the default label size; any other value sizes the message, and the
        /// title gets that size plus 4.
        /// </summary>
        public AlertPopup(string title, string message, TaskCompletionSource<object> tcs, int fontSize = 0)
        {
            _TaskCompletionSource = tcs;

            var template = new DataTemplate(() =>
            {
                var lblMessage = new Label
                {
                    Text = message
                };

                if (fontSize != 0)
                {
                    lblMessage.FontSize = fontSize;
                }

                lblMessage.HorizontalTextAlignment = TextAlignment.Start;

                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 5,
                    Padding = new Thickness(5, 5, 5, 5)
                };

                stackLayout.Children.Add(lblMessage);

                return stackLayout;
            });

            PopupView.AppearanceMode = AppearanceMode.OneButton;
            PopupView.AcceptButtonText = "Ok";
            PopupView.AcceptCommand = new Command(AcceptClicked);
            PopupView.HeaderTitle = title;

            var template2 = new DataTemplate(() =>
            {
                var lblHeader = new Label
                {
                    Text = title,
                    FontAttributes = FontAttributes.Bold,
                };

                if (fontSize != 0)
                {
                    // For example, a fontSize of 14 gives a message of 14 and a title of 18.
                    lblHeader.FontSize = fontSize + 4;
                }

                lblHeader.HorizontalTextAlignment = TextAlignment.Start;

                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 5,
                    Padding = new Thickness(5, 5, 5, 5)
                };

                stackLayout.Children.Add(lblHeader);

                return stackLayout;
            });
            PopupView.HeaderTemplate = template2;

            PopupView.ShowHeader = true;
            PopupView.ShowFooter = true;
            PopupView.ShowCloseButton = false;
            PopupView.ContentTemplate = template;
            // TrySetResult is used because Ok may already have set the result; if Ok ran first,
            // this call leaves the completed task as it is.
            Closed += (sender, args) => _TaskCompletionSource?.TrySetResult(null);
            try
            {
                // The popup shows itself from the constructor, so callers only create it and await
                // the task.
                if (!IsOpen)
                {
                    Show();
                }
            }
            catch (Exception)
            {
            }
        }

        private void AcceptClicked()
        {
            try
            {
                if (_TaskCompletionSource != null && !_TaskCompletionSource.Task.IsCompleted)
                {
                    _TaskCompletionSource.SetResult(null);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
