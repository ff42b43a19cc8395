using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace OMN3.UI
{
    /// <summary>
    /// The About page the settings list opens: the app's name, version and build.
    /// </summary>
    public class About : ContentPage
    {
        public About()
        {
            Title = "About";
            // A dynamic resource, so a later change to PageBackgroundColor recolours the page.
            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");

            var done = new ToolbarItem { Text = "Done" };
            done.Clicked += OnCancel;
            ToolbarItems.Add(done);

            Content = new StackLayout
            {
                Padding = new Thickness(10),
                Spacing = 10,
                Children =
                {
                    CreateLabel("Outdoor Map Navigator", 25),
                    CreateLabel(AppInfo.Name + ", build " + AppInfo.BuildString, 0),
                    CreateLabel("Maps, grid references, routes, tracks and waypoints by Melvatra.", 0),
                    CreateLabel("Support: support@melvatra.com", 0),
                }
            };
        }

        private static Label CreateLabel(string aText, double aFontSize)
        {
            var label = new Label { Text = aText, HorizontalTextAlignment = TextAlignment.Center };
            label.SetDynamicResource(StyleProperty, "LabelStylePrimary");
            // A size of 0 or less keeps the style's font size instead of setting zero.
            if (aFontSize > 0)
                label.FontSize = aFontSize;
            return label;
        }

        private void OnCancel(object sender, EventArgs e)
        {
            // Assumes the page was pushed onto a navigation stack. The pop is not awaited.
            Navigation.PopAsync();
        }
    }
}
