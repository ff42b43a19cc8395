/*
 * Runs a full pull synchronisation of the offline store from the mobile service, then rebuilds the
 * coverage and tile caches. The first phase runs under the lock taken by TakeLockAsync and calls
 * only the Locked helpers. It purges and re-pulls subscriptions and derives product ids from them
 * to filter the maps pulled. It then pulls the reference tables and syncs sessions, subscriptions,
 * GPX files, estimated time, styles and icons before creating local data. The lock is released in
 * the finally block, and the cache refresh runs after it, where exceptions are only written to the
 * console.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Nito.AsyncEx;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using omn3Functions.Shared.Suppot.DataObject;
using omn3Functions.Shared.Suppot.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OMN3;
using OMN3.Interfaces;
using OMN3.Util;
using Microsoft.AppCenter.Analytics;
using Microsoft.WindowsAzure.MobileServices.Eventing;
using static OMN3.Startup;

namespace OMN3Core.Services
{
    public partial class DatabaseService : MobileServiceClient, IDatabaseService
    {
        public async Task SyncAsync(bool aSilent, long aUserid)
        {
            // Every helper called below is a Locked variant run while this lock is held; the
            // finally block releases it even when a step throws.
            await TakeLockAsync();
            try
            {
                await LoginIfNotLoggedInLockedAsync();

                await CheckInitilisedLockedAsync();

                //Clear out OMN3Subs on this device
                var storeSubs = GetSyncTable<OMN3Subs>();
                // Purging with force true discards local OMN3Subs rows, along with any pending
                // local changes, so the following pull repopulates the table only with rows
                // matching this user or the standard subscription id.
                await storeSubs.PurgeAsync(true);
                //Get subscriptions for this device
                await storeSubs.PullAsync(null, storeSubs.Where(u => u.UserId == aUserid || u.UserId == StandardMapSubscriptionId()));
                //Get the product ids from the users subscriptions, use to get accessable products
                var subscriptions = await GetSubscriptionsLockedAsync(aUserid);
                var productIds = new List<int>();
                foreach (var item in subscriptions)
                {
                    var mapSubscriptionIds = item.MibProductIds;
                    if (!String.IsNullOrEmpty(mapSubscriptionIds))
                    {
                        // For example, MibProductIds "3,7,12" yields 3, 7 and 12; a non-numeric
                        // entry makes int.Parse throw, which the catch logs and rethrows.
                        var ids = mapSubscriptionIds.Split(char.Parse(",")).Select(int.Parse);
                        productIds.AddRange(ids);

                    }
                }

                // Ids shared by several subscriptions are collapsed; for example, "3,7" and "7,12"
                // give 3, 7 and 12.
                productIds = productIds.Distinct().ToList();
                var storeMaps = GetSyncTable<OMN3Map>();
                await storeMaps.PurgeAsync(true);
                // Maps are pulled when they belong to the user or to any product in the subscribed
                // id list.
                await storeMaps.PullAsync(null, storeMaps.Where(u => u.UserId == aUserid || productIds.Contains(u.ProductId)));

                var store3 = GetSyncTable<CartographerDb>();
                // A named query id makes these pulls incremental, and appending
                // StaticSettings.GUID ties the stored sync state to that value.
                await store3.PullAsync("Cartographer" + StaticSettings.GUID, store3.CreateQuery());

                var store4 = GetSyncTable<OMN3MapType>();
                await store4.PullAsync("mapTypes" + StaticSettings.GUID, store4.CreateQuery());

                var store5 = GetSyncTable<WebLinks>();
                await store5.PullAsync("WebLinks" + StaticSettings.GUID, store5.CreateQuery());

                var store6 = GetSyncTable<GazetteerDb>();
                await store6.PullAsync("GazetteerDb" + StaticSettings.GUID, store6.CreateQuery());
                // The map type service is reset only after the map type table has been pulled.
                OMN3.Startup.ServiceProvider.GetService<IMapTypeService>().Reset();

                await SyncSessionsLockedAsync();
                await SyncSubscriptionsLockedAsync();
                await SyncGPXFilesLockedAsync(aSilent, aUserid);
                Notify(aSilent, 0.8, "Synching Estimated Time settings");
                await SyncEstimatedTimeLockedAsync(aUserid);
                await SyncStylesLockedAsync(aSilent, aUserid);
                await SyncIconsLockedAsync(aSilent, aUserid);

                await CreateLocalDataLockedAsync();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }

            try
            {
                // This runs after the lock is released; coverage is initialised before the tile
                // cache is emptied and its coverage is loaded.
                await OMN3.Startup.ServiceProvider.GetService<IMyCoverageService>().InitAsync();
                OMN3.Startup.ServiceProvider.GetService<ITileCacheService>().EmptyCache();
                await OMN3.Startup.ServiceProvider.GetService<ITileCacheService>().LoadCoverage();
            }
            catch (Exception ex)
            {
                // Failures in this phase are written to the console and not rethrown, so the final
                // Notify still runs.
                System.Console.WriteLine(ex);
            }
            Notify(aSilent, 100, "Sync Finished");
        }

    }
}
