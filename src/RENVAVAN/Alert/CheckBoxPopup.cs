/*
 * Shows a one-button message popup with a switch and reports, through the caller's
 * TaskCompletionSource, whether the switch was on. The constructor builds the content lazily in a
 * DataTemplate, so the switch field is only assigned once the popup instantiates that template.
 * Both the OK command and the Closed event write to the same task; whichever runs first decides
 * the result, and the other finds it already completed.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace RENVAVAN.Alert
{
    public class CheckBoxPopup : SfPopupLayout
    {
        /// <summary>
        /// Owned by the caller, who awaits its Task; the popup only completes it, with the switch
        /// state.
        /// </summary>
        private readonly TaskCompletionSource<bool> _TaskCompletionSource;

        /// <summary>
        /// Set inside the template factory, so it stays null until the content is built; the Closed
        /// handler's null checks fall back to false in that case.
        /// </summary>
        private Switch swtDontShow;
        public CheckBoxPopup(string title,string message,TaskCompletionSource<bool> tcs)
        {
            _TaskCompletionSource = tcs;
            Label lblMessage;
            DataTemplate customTemplate = new DataTemplate(() =>
            {
                lblMessage = new Label
                {
                    Text = message,
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Start
                };

                Label lblSwitch = new Label
                {
                    Text = "Don't show this message again",
                    FontSize = 13
                };

                swtDontShow = new Switch
                {
                    IsToggled = false
                };

                StackLayout switchLayout = new StackLayout
                {
                    Spacing = 2,
                    Padding = new Thickness(2, 2, 2, 2),
                    Orientation = StackOrientation.Horizontal,
                    Children = { lblSwitch, swtDontShow }
                };

                StackLayout layout = new StackLayout
                {
                    Spacing = 4,
                    Padding = new Thickness(4, 4, 4, 4),
                    Orientation = StackOrientation.Vertical,
                    Children = { lblMessage, switchLayout }
                };

                return layout;

            });
            
            // One button only; OK completes the task, and closing the popup any other way completes it too.
            Closed += (sender, e) => _TaskCompletionSource?.TrySetResult(swtDontShow?.IsToggled ?? false);
            PopupView.AppearanceMode = AppearanceMode.OneButton;
            PopupView.AcceptButtonText = "Ok";
            PopupView.AcceptCommand = new Command(AcceptClicked);
            PopupView.HeaderTitle = title;
            
            PopupView.ShowHeader = true;
            PopupView.ShowFooter = true;
            PopupView.ShowCloseButton = false;
            PopupView.ContentTemplate = customTemplate;
        }

        private void AcceptClicked()
        {
            try
            {
                // SetResult throws once the task is completed, so this check skips a second
                // completion attempt instead of letting it throw.
                if (_TaskCompletionSource != null && !_TaskCompletionSource.Task.IsCompleted)
                {
                    _TaskCompletionSource.SetResult(swtDontShow.IsToggled);
                }
            }
            catch (Exception e)
            {
                // ignored
            }
        }
    }
}
