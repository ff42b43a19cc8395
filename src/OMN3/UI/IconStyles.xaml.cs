/*
 * Shows a modal list of waypoint style names and hands the tapped name to the app's shared menu
 * view model, then closes. The constructor's option decides which change method receives the name.
 * Cancel closes the page without changing anything. The list is built once, in the constructor,
 * from the style manager's style dictionary.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using OMN2.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OMN2.Map;
using OMN3.ViewModels;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconStyles : ContentPage
    {
        private readonly MenuViewModel _menuViewModel;

        readonly RouteEditingIconStyleOption _option;

        readonly List<string> _styles;

        public IconStyles(RouteEditingIconStyleOption option)
        {
            InitializeComponent();
            _option = option;
            // The view model is fetched once here, so taps act on whichever MenuVM the app held
            // when the page was built.
            _menuViewModel = App.SharedApp.MenuVM;
            _styles = WaypoinStyles;
            listView.ItemsSource = _styles;
        }

        List<string> WaypoinStyles
        {
            get
            {
                // This result is not used; the list shows every style registered in
                // MelvatraStyleManager.WpStyles.
                List<string> wpStyles = GPXManager.GetWpStylesOnCollection();

                List<string> values = new List<string>();
                // Each entry's value supplies the displayed name, not its key, and the rows follow
                // the dictionary's enumeration order.
                foreach (KeyValuePair<string, WpStyle> item in MelvatraStyleManager.WpStyles)
                {
                    values.Add(item.Value.Name);
                }
                return values;

            }
        }

        void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var option = (string)e.Item;

            // An option value matching neither case makes a tap do nothing, and the page stays
            // open.
            switch (_option)
            {
                case RouteEditingIconStyleOption.WpIconStyle:
                    _menuViewModel.ChangeWpIconStyle(option);
                    this.Close();
                        break;
                case RouteEditingIconStyleOption.WpIconStyleOnRoute:
                    _menuViewModel.ChangeWpIconStyleOnRoute(option);
                    this.Close();
                    break;

            }
        }

        public void OnCancel(object sender, EventArgs e)
        {
            Close();
        }
        
        public void Close()
        {
            // The returned task is not awaited, so Close returns before the pop finishes.
            Navigation?.PopModalAsync();
        }
    }
}
