/*
 * Shows the shared settings view model's subscription list on a Xamarin.Forms page and copies
 * cloud sync status messages into a label. The constructor hooks the static sync event, and the
 * list source is read again whenever the page appears and after a manual sync.
 */
using System;
using OMN3.ViewModels;
using OMN3.Azure;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Subscription : ContentPage
	{
		SettingsPanelViewModel settingsPanelVM;

		public Subscription()
		{
			InitializeComponent();

			AzureCloud.SyncEvent += Handler;

			BindingContext = this;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			listView.ItemsSource = App.SharedApp?.SettingsVM?.Subscriptions;
		}

        public SettingsPanelViewModel SettingsPanelVM
        {
            get
            {
                if (settingsPanelVM == null)
                {
                    // Created on first read and kept for later reads.
                    settingsPanelVM = new SettingsPanelViewModel();
                }
                return settingsPanelVM;
            }
        }


        async void SyncSubscriptionsClicked(object sender, EventArgs e)
        {
            try
            {
                await App.SharedApp?.SettingsVM?.SubsSyncAsync(false);
                // Reassigned after the sync so the list shows the collection the view model holds
                // afterwards.
                listView.ItemsSource = App.SharedApp?.SettingsVM?.Subscriptions;
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
        }


        private void Handler(double aPct, string aMessage)
        {
            try
            {
                // The label text is set on the main thread, and the progress percentage is not
                // used.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LblMessage.Text = aMessage;
                });
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }
    }
}
