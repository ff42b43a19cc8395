/*
 * Builds a popup that shows only a running activity spinner, with the header, footer and close
 * button turned off so the popup offers the user no way to dismiss it; opening and closing are
 * left to the code that creates it.
 */
using Xamarin.Forms;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms.Xaml;

namespace OMN3.Alert
{
    public class ActivityIndicatorPopup : SfPopupLayout
    {
        public ActivityIndicatorPopup()
        {
            // The template is a factory, so a fresh spinner and layout are built each time the
            // popup renders its content.
            DataTemplate template = new DataTemplate(() =>
            {
                ActivityIndicator activityIndicator = new ActivityIndicator
                {
                    IsRunning = true,
                    IsVisible = true
                };

                StackLayout stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 5,
                    Padding = new Thickness(5, 5, 5, 5)
                };
                
                stackLayout.Children.Add(activityIndicator);

                return stackLayout;
            });

            PopupView.ShowHeader = false;
            PopupView.ShowFooter = false;
            PopupView.ShowCloseButton = false;
            PopupView.ContentTemplate = template;
        }
    }
}
