/*
 * Shows a list of maps for management and lets the user act on each one. The page is built through
 * CreateAsync, which awaits the view model's Init before handing the page out. The constructor
 * subscribes to AzureCloud sync events and shows each message in a label. Tapping a map's image
 * builds an action sheet from that map's capability checks and runs the command for the chosen
 * entry. Leaving the page clears the selected map coverage on the shared maps service.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using OMN3.Azure;
using OMN3.ViewModels;
using OMN3Core.Map;
using OMN3Core.Interfaces;
using OMN3Core.Models;
using omn3Functions.Shared.Suppot.Utils;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageMaps : ContentPage
    {
        public ManageMapsViewModel MM { get; }

        /// <summary>
        /// Private so that callers must use CreateAsync, which also initializes the view model.
        /// </summary>
        private ManageMaps()
        {
            try
            {

                InitializeComponent();
                MM = new ManageMapsViewModel();
                // Bindings resolve against the page itself, not directly against the view model.
                BindingContext = this;

                // From here on, every sync event raised by AzureCloud updates this page's message
                // label.
                AzureCloud.SyncEvent += Handler;

            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        public static async Task<ManageMaps> CreateAsync()
        {
            try
            {
                ManageMaps ret = new ManageMaps();
                // Awaited before returning, so callers never receive a page whose view model is
                // still loading.
                await ret.MM.Init();
                return ret;
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        public ManageMapsViewModel GetViewModel()
        {
            return this.MM;
        }

        /// <summary>
        /// Only the message is shown; the percentage argument is not used.
        /// </summary>
        private void Handler(double aPct, string aMessage)
        {
            try
            {
                // Sync events may arrive on a background thread, so the label update is moved to
                // the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                        LblMessage.Text = aMessage;
                });

            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
            
        }

        /// <summary>
        /// An async void event handler: exceptions are logged and rethrown from here.
        /// </summary>
        private async void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                await MM.OnItemTapped(e.Item);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }

        }

        private void OnCancel(object sender, EventArgs e)
        {
            try
            {
                // The page only closes when the progress view is hidden, so it stays open while an
                // operation is running.
                if (progressView.IsVisible == false)
                    ClosePage();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }

        }

        public void ClosePage()
        {
            try
            {
                this.Navigation.PopAsync();
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        private async void Handle_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // While a sync is running, taps on map images are ignored.
                if (MM.IsSyncRunning) return;

                // The tapped image's binding context must be a Map; otherwise the tap does
                // nothing.
                if (!(((Image)sender).BindingContext is OMN3Core.Map.Map map)) return;
                List<string> options = new List<string>();

                // The checks run in sequence, so entries appear as Download, View Map, Update,
                // Remove, Cancel. For example, a map that can only be viewed and removed shows two
                // entries.
                if (await map.CanDownload())
                    options.Add("Download");
                
                if (await map.CanView())
                    options.Add("View Map");

                if (await map.CanUpdate())
                    options.Add("Update");

                if (await map.CanRemove())
                    options.Add("Remove");

                if (await map.OnCanCancel())
                    options.Add("Cancel");

                // Returns the text of the tapped button. "Close" or a dismissal matches no case
                // below, so no command runs.
                var action = await App.SharedApp.MainPage.DisplayActionSheet("OMN", "Close", null, options.ToArray());

                switch (action)
                {
                    case "Download":
                        map.CommandDownload.Execute(null);
                        break;
                    case "View Map":
                        map.CommandViewMap.Execute(null);
                        break;
                    case "Update":
                        map.CommandUpdate.Execute(null);
                        break;
                    case "Verify":
                        map.CommandVerify.Execute(null);
                        break;
                    case "Remove":
                        map.CommandRemove.Execute(null);
                        break;
                    case "Cancel":
                        map.CommandCancel.Execute(null);
                        break;
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            
        }

        protected override void OnDisappearing()
        {
            try
            {

                // Clears the selection so it does not carry over once the page is left.
                Startup.ServiceProvider.GetService<IMyMapsService>().SelectedMapCoverage = null;
                base.OnDisappearing();
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

    }
}
