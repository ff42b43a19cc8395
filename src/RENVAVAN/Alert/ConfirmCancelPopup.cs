/*
 * Shows a Yes/No popup with a close button and turns the user's choice into a three-way answer on
 * the caller's TaskCompletionSource<bool?>: true for Yes, false for No, null when the popup closes
 * without either. Each command and the Closed handler check Task.IsCompleted first, so the first
 * of them to run fixes the answer and later ones leave it untouched. The message label is built
 * lazily inside the content template.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using OMN3;

namespace RENVAVAN.Alert
{
    class ConfirmCancelPopup : SfPopupLayout
    {
        /// <summary>
        /// Shared by the three completion paths; its Task is what the caller awaits.
        /// </summary>
        private readonly TaskCompletionSource<bool?> _TaskCompletionSource;

        public ConfirmCancelPopup(string title, string message, TaskCompletionSource<bool?> tcs)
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
                    Padding = new Thickness(5, 5, 5, 5),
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
            PopupView.ShowCloseButton = true;
            PopupView.ContentTemplate = customTemplate;

            var navStackCount = (App.SharedApp.MainPage.Navigation.NavigationStack).Count;
            var modalStackCount = (App.SharedApp.MainPage.Navigation.ModalStack).Count;

            
            // Subscribed so that dismissing through the close button, which is shown here, still
            // completes the task instead of leaving the caller waiting.
            this.Closed += ConfirmCancelPopup_Closed;
        }

        private void ConfirmCancelPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                // If Yes or No already completed the task, closing afterwards must not replace
                // their answer with null, and SetResult would throw anyway.
                if (_TaskCompletionSource != null && !_TaskCompletionSource.Task.IsCompleted)
                {
                    _TaskCompletionSource.SetResult(null);
                }
            }
            catch (Exception ex)
            {
                // ignored
            }
        }

        private void AcceptClicked()
        {
            try
            {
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
                    // False means an explicit No, distinct from the null that a dismissal
                    // produces.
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
