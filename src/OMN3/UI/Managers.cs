/*
 * Shows a Xamarin.Forms page whose tapped list entries open manager windows resolved from the
 * app's service provider, and which closes itself by popping the navigation stack.
 */
using System;
using OMN3.Models;
using OMN3Core.Interfaces.CoreWindows;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Managers : ContentPage
    {
        public Managers()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tapped item is cast to string, so the list must hold strings; entries are matched by
        /// exact text, and any unmatched entry does nothing.
        /// </summary>
        async void ItemTapped(Object sender, ItemTappedEventArgs e)
        {
            var item = (string)e.Item;

            switch (item)
            {
                case "Icon Manager":
                    Startup.ServiceProvider.GetService<IIconManagerWindow>().Show(SelectCommandEnum.GPXManager);
                    break;
                case "Waypoint Style Manager":
                    Startup.ServiceProvider.GetService<ISMWpWindow>().Show();
                    break;
                case "Line Style Manager":
                    Startup.ServiceProvider.GetService<ISMLineWindow>().Show();
                    break;
                default:
                    break;

            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Removes the top page from the navigation stack, returning to the previous page.
        /// </summary>
        public void OnCancel(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
