/*
 * Runs the app's full data sync with its follow-up loading, and saves GPX data to the database.
 * FullSyncBackgroundTaskAsync optionally shows the sync window, then SyncTasksAsync syncs the
 * database and calls LoadDataAsync, which refreshes subscriptions, estimated times, styles, icons
 * and GPX changes in a fixed order. Progress reaches listeners through the static SyncEvent raised
 * by NotifySync. Services are resolved from Startup.ServiceProvider on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using omn3Functions.Shared.Suppot.Utils;
using OMN3.Services;
using OMN3.Util;
using OMN3.ViewModels;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Interfaces.CoreWindows;
using OMN3Core.Models;
using OMN3Core.Utils;
using OMN2.Map;
using OMN2.Models;
using OMN3.UI;
using Xamarin.Forms;

namespace OMN3.Azure
{
    // ReSharper disable once InconsistentNaming
    public static class AzureCloud
    {
        public delegate void SyncUpdateHandler(double aPct, string aMessage);
        public static event SyncUpdateHandler SyncEvent;

        public static void NotifySync(double aPct, string aMessage)
        {
            SyncEvent?.Invoke(aPct, aMessage);
        }

        public static async Task FullSyncBackgroundTaskAsync(bool performSync = true)
        {
            try
            {
                if (performSync)
                {
                    await (Startup.ServiceProvider?.GetService<ISyncWindow>()?.Show());
                }

                await SyncTasksAsync();
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(e);
            }
            finally
            {
                // Closing runs in finally so the sync window is dismissed whether the sync
                // succeeded or failed; a failure to close is only logged.
                try
                {
                    Startup.ServiceProvider?.GetService<ISyncWindow>()?.Close();
                }
                catch (Exception exc)
                {
                    LoggingHelper.LogException(exc);
                }
            }
        }

        private static async Task SyncTasksAsync()
        {
            try
            {
                await (Startup.ServiceProvider?.GetService<IDatabaseService>()?.SyncAsync(false, StaticSettings.UserId));

                await LoadDataAsync();
            }
            catch (Exception e)
            {
                // Logs the failure and throws what LogException returns, so the error reaches the
                // caller; FullSyncBackgroundTaskAsync logs it and stops there.
                throw LoggingHelper.LogException(e);
            }
        }

        public static async Task LoadDataAsync(bool loadIconManager = true)
        {
            //Init Data (Subs this needs to be done sooner rather than later)
            await MySubscriptions.RefreshAsync();
            // Runs straight after the subscription refresh, since the check reads subscriptions
            // from SettingsVM.
            await GotoCartPageIfNoSubscriptionsAsync();
            await EstimatedTimeViewModel.LoadAsync();
            await MelvatraStyleManager.LoadAsync();
            if (loadIconManager)
            {
                await OMN3.Services.IconManager.LoadAsync();
            }

            await GPXManager.LoadChangesAsync();
        }

        private static async Task GotoCartPageIfNoSubscriptionsAsync()
        {
            //Check to see if any subs and send the user there if none
            var page = App.SharedApp.MainPage.Navigation.NavigationStack.LastOrDefault();
            if (page != null)
            {
                var pageName = page.GetType().Name;
                // Skipping when the top page is already Cart or Subscription avoids pushing a
                // second cart over a page where the user is dealing with subscriptions.
                if (!pageName.Equals("Cart") && !pageName.Equals("Subscription")) 
                {
                    var obsSubs = App.SharedApp?.SettingsVM?.Subscriptions;
                    // Standard Maps does not count: a list holding only Standard Maps, an empty
                    // list or a missing settings view model all send the user to the cart.
                    var subs = obsSubs?.Where(x => x.Name != "Standard Maps");
                    if (subs == null || !subs.Any())
                    {
                        var cartPage = await Cart.CreateAsync();
                        if (cartPage != null)
                        {
                            NavigationPage.SetHasNavigationBar(cartPage, false);
                            await App.SharedApp.MainPage.Navigation.PushAsync(cartPage, false);
                        }
                    }
                }
            }
        }

        public static async Task<string> SaveGpxToDatabaseAsync(GPX aGpx, string aFolder, string aFileName = "")
        {
            try
            { 
                aGpx.SetMelvatraExtensionsFromStyles(); 
                var bytes = aGpx.SaveToCompressedBytes();
                
                var gpx = new GpxDb()
                {
                    UserId = (int)StaticSettings.UserId,
                    Folder = aFolder,
                    FileName = aFileName,
                    GpxBytes = bytes
                };

                var tList = await Startup.ServiceProvider.GetService<IDatabaseService>().GetGpxFilesIdsAsync(aFolder, aFileName);
                
                // No record with this folder and file name exists yet, so the GPX is inserted; the
                // returned Id is whatever the object carries after SaveGpxAsync.
                if (tList == null || tList.Count == 0)
                {
                    await Startup.ServiceProvider.GetService<IDatabaseService>().SaveGpxAsync(gpx);
                }
                else
                {
                    // A match whose first id differs from this GPX's DatabaseID is a different
                    // file, so the user must confirm the overwrite; declining returns an empty
                    // string and saves nothing.
                    if (aGpx.DatabaseID != tList.FirstOrDefault())
                    {
                        var res = await MessageBoxShared.ShowQuestionAsync("A file of this name: " + aFileName + " already exists in this folder. Overwrite?", "Overwrite ?");
                        if (!res)
                        {
                            return "";
                        }
                    }
                    // Reusing the existing id makes this an update of that record rather than a
                    // second entry.
                    gpx.Id = tList.FirstOrDefault();
                    await Startup.ServiceProvider.GetService<IDatabaseService>().UpdateGpxAsync(gpx);
                }
                return gpx.Id;
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }
    }
}
