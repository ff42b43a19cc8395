/*
 * Code-behind for a statistics page: it binds to the StatisticsViewModel from the app's service
 * provider, and while it is shown it reloads its list each time GPXManager raises RefreshGEInfo.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OMN2.Map;
using OMN2.ViewModels;
using System.Threading.Tasks;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPanel : ContentPage
    {


        public InfoPanel()
        {
            InitializeComponent();

            var statsViewModel = ServiceProviderServiceExtensions.GetService<StatisticsViewModel>(Startup.ServiceProvider);
            BindingContext = statsViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The event is static, so the handler is only attached while this page is shown.
            GPXManager.RefreshGEInfo -= RefreshInfoPanel;
            // Removing the handler just before adding it means a repeated OnAppearing leaves one
            // subscription, not two that would refresh the list twice.
            GPXManager.RefreshGEInfo += RefreshInfoPanel;
        }

        protected override void OnDisappearing()
        {
            GPXManager.RefreshGEInfo -= RefreshInfoPanel;
            base.OnDisappearing();
        }

        private async Task RefreshInfoPanel()
        {
            var svm = ServiceProviderServiceExtensions.GetService<StatisticsViewModel>(Startup.ServiceProvider);
            // Swaps in the whole freshly awaited stats collection.
            LstInfo.ItemsSource = await svm.GetStatsCols();
        }
    }
}
