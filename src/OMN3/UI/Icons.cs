/*
 * Shows a modal list of icons that are favourites or whose lowercased display name is among the
 * names from GPXManager.GetIconNamesOnSelections, and applies a chosen icon to waypoints through
 * the shared MenuViewModel. The page must be built with CreateAsync, which stores the option,
 * fills the list, prepares each icon's bytes and binds the view model. The stored option decides
 * whether a tap or clear changes one waypoint icon or the icons along a route.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OMN2.Map;
using OMN3.Services;
using OMN3.ViewModels;
using OMN3Core.Interfaces.CoreWindows;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Icons : ContentPage
    {
       
        private List<MelvatraIcon> _icons;

        private MenuViewModel _menuViewModel;

        private RouteEditingIconOption _option;


        /// <summary>
        /// Only the XAML is loaded here; the option is stored by CreateAsync, so the page is usable
        /// only through that factory.
        /// </summary>
        private Icons(RouteEditingIconOption option)
        {
            InitializeComponent();
        }

        public static async Task<Icons> CreateAsync(RouteEditingIconOption option)
        {
            var icons = new Icons(option);

            icons._option = option;
            icons._icons = icons.FavoriteIcons;

            // Icons are prepared one at a time, each awaited in turn, before ItemsSource is set.
            foreach (var icon in icons._icons) await icon.SaveIconToBytesAsync();
            
            icons._menuViewModel = App.SharedApp.MenuVM;
            icons.BindingContext = icons._menuViewModel;

            icons.listView.ItemsSource = icons._icons;
            return icons;
        }

        private List<MelvatraIcon> FavoriteIcons
        {
            get
            {
                var selectionNames = GPXManager.GetIconNamesOnSelections();
                var icons = new List<MelvatraIcon>();

                foreach (var folder in Services.IconManager.IconFolders)
                {
                    foreach (var icon in folder.Icons)
                    {
                        // Icons are collected in folder order, and an icon qualifies if it is a
                        // favourite or its lowercased display name is among the selection names.
                        if (icon.Favourite || selectionNames.Contains(icon.DisplayName.ToLowerInvariant()))
                        {
                            icons.Add(icon);
                        }
                    }
                }

                return icons;
            }
        }

        void IconTapped(object sender, ItemTappedEventArgs e)
        {
            var icon = (MelvatraIcon) e.Item;


            // For any other option value the tap does nothing and the page stays open.
            switch (_option)
            {
                case RouteEditingIconOption.WpIcon:
                    _menuViewModel.ChangeWpIcon(icon.DisplayName);
                    Close();
                    break;
                case RouteEditingIconOption.WpIconOnRoute:
                    _menuViewModel.ChangeWpIconsOnRoute(icon.DisplayName);
                    Close();
                    break;
            }
        }


        public void ClearIconClicked(object sender, EventArgs e)
        {
            // The empty name is sent through the path that matches the option the page was opened with.
            if (_option == RouteEditingIconOption.WpIconOnRoute)
                _menuViewModel.ChangeWpIconsOnRoute("");
            else
                _menuViewModel.ChangeWpIcon("");
            Close();
        }

        public void MoreClicked(object sender, EventArgs e)
        {
            // The modal is popped without awaiting, then the icon manager window is shown with the
            // same option.
            Close();

            var iconsWindow = Startup.ServiceProvider.GetService<IIconManagerWindow>();
            
            iconsWindow.Show(_option);
        }

        public void OnCancel(object sender, EventArgs e)
        {
            Close();
        }


        public void Close()
        {
            // The pop is not awaited; when Navigation is null nothing happens.
            Navigation?.PopModalAsync();
        }
    }
}
