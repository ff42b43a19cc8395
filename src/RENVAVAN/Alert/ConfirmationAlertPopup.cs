/*
 * Asks a Yes/No question in a popup and completes the caller's TaskCompletionSource<bool> with the
 * answer. Yes gives true; No and any other close give false, so a caller cannot tell a decline
 * from a dismissal. The accept and decline commands check Task.IsCompleted before SetResult, and
 * the Closed handler uses TrySetResult, so whichever path runs first wins and later ones change
 * nothing.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.Data;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace RENVAVAN.Alert
{
    public class ConfirmationAlertPopup : SfPopupLayout
    {
        /// <summary>
        /// Not created here; the caller supplies it and awaits its Task.
        /// </summary>
        private readonly TaskCompletionSource<bool> _TaskCompletionSource;


        /// <summary>
        /// The close button is only shown when showCancel is true, and closing the popup without
        /// an answer completes the caller's task with false.
        /// </summary>
        public ConfirmationAlertPopup(string title,string message,TaskCompletionSource<bool> tcs,bool showCancel = false)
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

                StackLayout layout = new StackLayout
                {
                    Spacing = 5,
                    Padding = new Thickness(5,5,5,5),
                    Orientation = StackOrientation.Vertical,
                    Children = { lblMessage }
                };

                return layout;

            });

            PopupView.AppearanceMode = AppearanceMode.TwoButton;
            PopupView.AcceptButtonText = "Yes";
            PopupView.DeclineButtonText = "No";
            PopupView.AcceptCommand = new Command(AcceptClicked);
            PopupView.DeclineCommand = new Command(DeclineClicked);
            PopupView.HeaderTitle = title;

            PopupView.ShowHeader = true;
            PopupView.ShowFooter = true;
            PopupView.ShowCloseButton = showCancel;
            PopupView.ContentTemplate = customTemplate;
            // TrySetResult returns false instead of throwing when a button has already completed
            // the task, so a Yes given before closing stays true.
            Closed += (sender, args) => _TaskCompletionSource?.TrySetResult(false);
        }

        private void AcceptClicked()
        {
            try
            {
                // Needed because SetResult throws on an already completed task, for example after
                // Closed has set false.
                if (_TaskCompletionSource != null && !_TaskCompletionSource.Task.IsCompleted)
                {
                    _TaskCompletionSource.SetResult(true);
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
                if (_TaskCompletionSource != null && !_TaskCompletionSource.Task.IsCompleted)
                {
                    _TaskCompletionSource.SetResult(false);
                }
            }
            catch (Exception e)
            {
                // ignored
            }
        }
    }
}
