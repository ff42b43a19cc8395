using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN3.Utils;
using OMN3Core.Interfaces;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    /// <summary>
    /// Lists the maps the user has at the centre of the map, smallest scale first, the one shown
    /// marked with "*"; tapping one shows it at the same place.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GotoMap : ContentPage
    {
        public GotoMap()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                await LoadMapsAsync();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }
        }

        public async Task LoadMapsAsync()
        {
            List<string> maps = await App.SharedApp.MainVM.GetMapsAtCurrentLocation();
            listView.ItemsSource = maps;
            LblNoMaps.IsVisible = maps == null || maps.Count == 0;
        }

        private async void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The map shown is listed as "*" and its name.
                var name = ((string)e.Item).TrimStart('*');
                var mapTypeId = await ServiceProviderServiceExtensions.GetService<IMapTypeService>(Startup.ServiceProvider).GetMapTypeIdAsync(name);

                await StaticDataNew.Map.ChangeMap(mapTypeId);

                await ClosePageAsync();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }
        }

        private async void OnCancel(object sender, EventArgs e)
        {
            try
            {
                await ClosePageAsync();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// The page is pushed on the main navigation (Android) or shown modally as the root of its
        /// own navigation page (macOS).
        /// </summary>
        private async Task ClosePageAsync()
        {
            if (Navigation.NavigationStack.Count > 1)
                await Navigation.PopAsync(false);
            else
                await Navigation.PopModalAsync(false);
        }
    }
}
