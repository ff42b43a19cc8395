using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Realms;
using Realms.Sync;
using Realms.Sync.Exceptions;
using Newtonsoft.Json.Linq;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;

using omn3Functions.Shared.Suppot;
using omn3Functions.Shared.Suppot.DataObject;
using omn3Functions.Shared.Suppot.Utils;

using OMN2.Map;
using OMN3.Interfaces;
using OMN3.Util;

using static OMN3.App;

using OMN3.Services;

using OMN3Core.DataObject;
using OMN3Core.Interfaces;

namespace OMN3Core.Services
{
    public partial class DatabaseService : MobileServiceClient, IDatabaseService
    {
        /// <summary>
        /// Syncs icons asynchronously.
        /// </summary>
        /// <param name="aSilent">Indicates if silence is required.</param>
        /// <param name="userId">Specifies the user's unique identifier.</param>
        public async Task SyncIconsAsync(bool aSilent, long userId)
        {
            await TakeLockAsync();
            try
            {
                await LoginIfNotLoggedInLockedAsync();
                await CheckInitilisedLockedAsync();
                await SyncIconsLockedAsync(aSilent, userId);
            }
            catch (Exception lException)
            {
                LoggingHelper.LogException(lException, string.Empty);
            }
            finally
            {
                ReleaseLock();
            }
        }


        /// <summary>
        /// Asynchronously sync icons locked.
        /// </summary>
        /// <param name="aSilent">Indicates if silence is required.</param>
        /// <param name="userId">Specifies the user's unique identifier.</param>
        private async Task SyncIconsLockedAsync(bool aSilent, long userId)
        {
            // A userId below 2 means there is no per-user icon data to sync, so the method returns
            // without pushing or pulling.
            if (userId < 2)
            {
                return;
            }

            try
            {
                // push any pending changes

                await this.SyncContext.PushAsync();

                Notify(aSilent, 0.95, "Synching Icons. This may take a few moments.");

                var iconDbTable = GetSyncTable<IconDb>();

                // Pulls once, merges icon duplicates locally, then pulls again. The second pull
                // brings back the server state after the deletes made by the merge. Both pulls
                // share one query id, so the second pull carries on from the first one's
                // incremental point.
                await iconDbTable.PullAsync("Icon" + StaticSettings.GUID,
                    iconDbTable.Where(u => u.UserId == StaticSettings.UserId));

                await RenameIconDuplicatesLockedAsync();

                await iconDbTable.PullAsync("Icon" + StaticSettings.GUID,
                    iconDbTable.Where(u => u.UserId == StaticSettings.UserId));
            }
            catch (Exception lException)
            {
                LoggingHelper.LogException(lException, string.Empty);
            }
        }

        /// <summary>
        /// Removes the duplicate line style, leaving the youngest.
        /// </summary>
        /// <param name="aID1">The first identifier.</param>
        /// <param name="aID2">The second identifier.</param>
        private async Task RemoveDuplicateLineStyleLockedAsync(string aID1, string aID2)
        {
            if (string.IsNullOrEmpty(aID1) || string.IsNullOrEmpty(aID2))
            {
                return;
            }

            var l1 = await GetStyleLineDbCollectionLockedAsync(aID1);

            // FirstOrDefault gives null when no line style has this Id, and the Id access below
            // then throws. Callers must pass Ids that exist locally.
            var l1Result = l1.FirstOrDefault();

            var l2 = await GetStyleLineDbCollectionLockedAsync(aID2);

            var l2Result = l2.FirstOrDefault();

            // The number after the last '-' in each Id decides which entry is kept. For "abc-1700"
            // against "abc-1650", 1700 > 1650, so the "-1650" entry is deleted. On equal numbers
            // the first is deleted. long.Parse throws if that tail is not purely numeric.
            var l1N = l1Result.Id.LastIndexOf('-');

            var l2N = l2Result.Id.LastIndexOf('-');

            var l1T = l1Result.Id.Substring(l1N + 1, l1Result.Id.Length - l1N - 1);

            var l2T = l2Result.Id.Substring(l2N + 1, l2Result.Id.Length - l2N - 1);

            var l1Value = long.Parse(l1T);

            var l2Value = long.Parse(l2T);

            if (l1Value > l2Value)
            {
                await DeleteLineStyleLockedAsync(l2Result);
            }
            else
            {
                await DeleteLineStyleLockedAsync(l1Result);
            }
        }


        /// <summary>
        /// Removes the duplicate icon, leaving the youngest.
        /// </summary>
        /// <param name="aID1">The first identifier.</param>
        /// <param name="aID2">The second identifier.</param>
        private async Task RemoveDuplicateIconLockedAsync(string aID1, string aID2)
        {
            if (string.IsNullOrEmpty(aID1) || string.IsNullOrEmpty(aID2))
            {
                return;
            }

            IconDb l1 = new IconDb();

            IconDb l2 = new IconDb();

            // Read under the lock already held: IconDb.LoadFromDbAsync would wait for it.
            l1 = await GetIconLockedAsync(aID1) ?? l1;

            l2 = await GetIconLockedAsync(aID2) ?? l2;

            // The number after the last '-' in each Id decides which icon is kept: the larger
            // value survives and the other is deleted. On equal values the first is deleted.
            var l1N = l1.Id.LastIndexOf('-');

            var l2N = l2.Id.LastIndexOf('-');

            var l1T = l1.Id.Substring(l1N + 1, l1.Id.Length - l1N - 1);

            var l2T = l2.Id.Substring(l2N + 1, l2.Id.Length - l2N - 1);

            var l1Value = long.Parse(l1T);

            var l2Value = long.Parse(l2T);

            var dbService = OMN3.Startup.ServiceProvider.GetService<IDatabaseService>();

            if (l1Value > l2Value)
            {
                await DeleteIconLockedAsync(l2);
            }
            else
            {
                await DeleteIconLockedAsync(l1);
            }
        }

        /// <summary>
        /// Syncs the database gpx using the specified account.
        /// </summary>
        public async Task SyncDbGPXAsync()
        {
            // UserId 1 has no GPX data of its own to sync, so no lock is taken and nothing is
            // pushed or pulled.
            if (StaticSettings.UserId == 1)
            {
                return;
            }

            await TakeLockAsync();
            try
            {
                await LoginIfNotLoggedInLockedAsync();
                await CheckInitilisedLockedAsync();

                MobileServicePushFailedException error = null;

                try
                {
                    await SyncContext.PushAsync();
                }
                catch (MobileServicePushFailedException ex)
                {
                    // Only a failure that carries a PushResult is kept for the per-item handling
                    // below. Without one, the failure is dropped and the pull still runs.
                    if (ex.PushResult != null)
                    {
                        error = ex;
                    }
                }

                // If there is an error in performing a sync for any operations, you can access the MobileServicePushFailedException.PushResult.Errors collection to get the list of errors, encapsulated as a MobileServiceTableOperationError object.

                if (error != null)
                {
                    foreach (var err in error.PushResult.Errors)
                    {
                        // A failed update that has a server copy is replaced locally by that
                        // server version. Every other failed operation is discarded, so those
                        // local changes are lost rather than retried.
                        if (err.OperationKind == MobileServiceTableOperationKind.Update && err.Result != null)
                        {
                            await err.CancelAndUpdateItemAsync(err.Result);
                        }
                        else
                        {
                            await err.CancelAndDiscardItemAsync();
                        }
                    }
                }


                var table2 = this.GetSyncTable<GpxDb>();

                // The pull is filtered on StaticSettings.UserId. Its query id includes the device
                // GUID, so incremental sync state is kept per device.
                await table2.PullAsync("Gpx" + StaticSettings.GUID,
                    table2.Where(u => u.UserId == StaticSettings.UserId));
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex, string.Empty);
            }
            finally
            {
                ReleaseLock();
            }

            // Load changes after the database has been updated!
            await GPXManager.LoadChangesAsync();
        }

        /// <summary>
        /// Synchronizes Waypoint styles asynchronously.
        /// </summary>
        /// <param name="aSilent">Indicates if silence is required.</param>
        public async Task SyncWpStylesAsync(bool aSilent)
        {
            await TakeLockAsync();
            try
            {
                await LoginIfNotLoggedInLockedAsync();
                await CheckInitilisedLockedAsync();
                await SyncWpStylesLockedAsync(aSilent);
            }
            catch (Exception lException)
            {
                LoggingHelper.LogException(lException, string.Empty);
            }
            finally
            {
                ReleaseLock();
            }

            // Runs outside the lock and even when the style sync failed.
            await GPXManager.LoadChangesAsync();
        }
        /// <summary>
        /// Synchronizes Waypoint styles asynchronously.
        /// </summary>
        /// <param name="aSilent">Indicates if silence is required.</param>
        private async Task SyncWpStylesLockedAsync(bool aSilent)
        {
            try
            {
                await this.SyncContext.PushAsync();

                Notify(aSilent, 0.9, "Synching Waypoint Styles");

                var syncTable = this.GetSyncTable<StyleWpDb>();

                await syncTable.PullAsync("WpStyle" + StaticSettings.GUID,
                    syncTable.Where(u => u.UserId == StaticSettings.UserId));

                // Duplicates are removed only after the pull, so styles that arrived from the
                // server are merged too.
                await RemoveStyleWpDuplicatesLockedAsync();
            }
            catch (Exception lException)
            {
                LoggingHelper.LogException(lException, string.Empty);
            }
        }

        /// <summary>
        /// Unlike the other sync entry points this one does not log in first, so it relies on an
        /// existing session. Exceptions are rethrown after logging, although the inner method
        /// already catches its own.
        /// </summary>
        public async Task SyncEstimatedTimeAsync(long userId)
        {
            await TakeLockAsync();

            try
            {
                await CheckInitilisedLockedAsync();

                await SyncEstimatedTimeLockedAsync(userId);
            }
            catch (Exception lException)
            {
                throw LoggingHelper.LogException(lException, string.Empty);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Synchronises the estimated time async.
        /// </summary>
        private async Task SyncEstimatedTimeLockedAsync(long userId)
        {
            if (userId < 2)
            {
                return;
            }

            try
            {
                var syncTable = this.GetSyncTable<EstimatedTimeDb>();

                // Filters on the userId parameter rather than StaticSettings.UserId.
                await syncTable.PullAsync("EstimatedTime" + StaticSettings.GUID,
                    syncTable.Where(u => u.UserId == userId));
            }
            catch (Exception lException)
            {
                LoggingHelper.LogException(lException, string.Empty);
            }
        }

        /// <summary>
        /// Remove the duplicate waypoint style, leaving the youngest.
        /// </summary>
        /// <param name="aID1">The first identifier.</param>
        /// <param name="aID2">The second identifier.</param>
        private async Task RemoveDuplicateWpStyleLockedAsync(string aID1, string aID2)
        {
            if (string.IsNullOrEmpty(aID1) || string.IsNullOrEmpty(aID2))
            {
                return;
            }

            var l1 = await GetStyleWpDbCollectionLockedAsync(aID1);

            var l1Result = l1.FirstOrDefault();

            var l2 = await GetStyleWpDbCollectionLockedAsync(aID2);

            var l2Result = l2.FirstOrDefault();

            // The number after the last '-' in each Id decides which waypoint style survives: the
            // larger value stays. long.Parse throws if the tail is not numeric.
            var l1N = l1Result.Id.LastIndexOf('-');

            var l2N = l2Result.Id.LastIndexOf('-');

            var l1T = l1Result.Id.Substring(l1N + 1, l1Result.Id.Length - l1N - 1);

            var l2T = l2Result.Id.Substring(l2N + 1, l2Result.Id.Length - l2N - 1);

            var l1Value = long.Parse(l1T);

            var l2Value = long.Parse(l2T);

            var dbService = OMN3.Startup.ServiceProvider.GetService<IDatabaseService>();

            if (l1Value > l2Value)
            {
                await DeleteStyleWpLockedAsync(l2Result);
            }
            else
            {
                await DeleteStyleWpLockedAsync(l1Result);
            }
        }
        /// <summary> 
        /// Gets the mapType for the specified maptype identifier. 
        /// </summary> 
        /// <returns>OMN3MapType if exists else null.</returns> 
        public async Task<OMN3MapType> GetMapTypeAsync(int mapTypeId)
        {

            await TakeLockAsync();

            try
            {
                var result = await GetMapTypeLockedAsync(mapTypeId);

                return result;
            }
            catch (Exception lException)
            {
                throw LoggingHelper.LogException(lException, string.Empty);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary> 
        /// Gets the mapType for the specified maptype identifier. 
        /// </summary> 
        /// <returns>OMN3MapType if exists else null.</returns> 
        private async Task<OMN3MapType> GetMapTypeLockedAsync(int mapTypeId)
        {

            try
            {

                await CheckInitilisedLockedAsync();

                var syncTable = this.GetSyncTable<OMN3MapType>();

                var result = await syncTable.Where(u => u.MapTypeId == mapTypeId).ToListAsync();

                // Several rows with the same MapTypeId may exist. The first one returned by the
                // local store is used.
                return result.Count > 0 ? result[0] : null;
            }
            catch (Exception lException)
            {
                throw LoggingHelper.LogException(lException, string.Empty);
            }
        }

        /// <summary> 
        /// Gets the mapType for the specified full name. 
        /// </summary> 
        /// <returns>OMN3MapType if exists else null.</returns> 
        public async Task<OMN3MapType> GetMapTypeAsync(string fullName)
        {

            await TakeLockAsync();

            try
            {
                await CheckInitilisedLockedAsync();

                var syncTable = this.GetSyncTable<OMN3MapType>();

                var result = await syncTable.Where(u => u.FullName == fullName).ToListAsync();

                return result.Count > 0 ? result[0] : null;
            }
            catch (Exception lException)
            {
                throw LoggingHelper.LogException(lException, string.Empty);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Retrieves all mapType identifier as a List of int asynchronously.
        /// </summary>
        /// <returns>List of all mapType Ids. Empty, if there are none.</returns>
        public async Task<List<int>> GetMapTypeIdsAsync()
        {
            await TakeLockAsync();

            try
            {
                await CheckInitilisedLockedAsync();

                var result = await GetMapTypeIdsLockedAsync();

                return result;
            }
            catch (Exception lException)
            {
                throw LoggingHelper.LogException(lException, string.Empty);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Retrieves all mapType identifier as a List of int asynchronously.
        /// </summary>
        /// <returns>List of all mapType Ids. Empty, if there are none.</returns>
        private async Task<List<int>> GetMapTypeIdsLockedAsync()
        {
            try
            {
                var syncTable = this.GetSyncTable<OMN3MapType>();

                var result = await syncTable.ToListAsync();

                return result.Select(x => x.MapTypeId).ToList();
            }
            catch (Exception lException)
            {
                throw LoggingHelper.LogException(lException, string.Empty);
            }
        }

        /// <summary> 
        /// Gets the cartographer licence text for the specified maptype identifier. 
        /// </summary> 
        /// <returns>String if exists else empty string.</returns> 
        public async Task<string> GetCartographerTextAsync(int mapTypeId)
        {
            await TakeLockAsync();


            try
            {
                // A one-entry cache keyed by mapTypeId. On a miss the id is reset to 0, so a
                // lookup for mapTypeId 0 always hits the cache and returns "" without querying.
                if (this._cachedCartographerTextId == mapTypeId)
                {
                    return this._cachedCartographerText;
                }

                await CheckInitilisedLockedAsync();

                // The cartographer row Id is the map type id as text.
                var syncTable = this.GetSyncTable<CartographerDb>();

                var result = await syncTable.Where(u => u.Id == mapTypeId.ToString()).ToListAsync();

                if (result.Count > 0)
                {
                    this._cachedCartographerTextId = mapTypeId;
                    this._cachedCartographerText = result[0].LicenseText;
                }
                else
                {
                    this._cachedCartographerTextId = 0;
                    this._cachedCartographerText = "";
                }

                return result.Count > 0 ? result[0].LicenseText : "";
            }
            catch (Exception lException)
            {
                throw LoggingHelper.LogException(lException, string.Empty);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary> 
        /// Gets the cartographer logo for the specified maptype identifier. 
        /// </summary> 
        /// <returns>Logo bytes if exists else null.</returns> 
        public async Task<byte[]> GetCartographerLogoAsync(int mapTypeId)
        {
            await TakeLockAsync();

            try
            {
                // Same one-entry cache as the licence text, kept apart from it. A miss stores id 0
                // and a null logo, so later calls for id 0 return null from the cache.
                if (this._cachedCartographerLogoId == mapTypeId)
                {
                    return this._cachedCartographerLogo;
                }

                await CheckInitilisedLockedAsync();

                var syncTable = this.GetSyncTable<CartographerDb>();

                var result = await syncTable.Where(u => u.Id == mapTypeId.ToString()).ToListAsync();

                if (result.Count > 0)
                {
                    this._cachedCartographerLogoId = mapTypeId;
                    this._cachedCartographerLogo = result[0].Logo;
                }
                else
                {
                    this._cachedCartographerLogoId = 0;
                    this._cachedCartographerLogo = null;
                }

                return this._cachedCartographerLogo;
            }
            catch (Exception lException)
            {
                throw LoggingHelper.LogException(lException, string.Empty);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Gets the list of subscriptions for the user and standard map. Checks dates.
        /// </summary>
        /// <param name="aUserId">A user identifier.</param>
        /// <returns>
        /// If there are no subscriptions an empty list.
        /// </returns>
        public async Task<List<SubscriptionObject>> GetSubscriptionsAsync(long aUserId)
        {
            await TakeLockAsync();

            try
            {
                await CheckInitilisedLockedAsync();

                var result = await GetSubscriptionsLockedAsync(aUserId);

                return result;
            }
            catch (Exception lException)
            {
                throw LoggingHelper.LogException(lException, string.Empty);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Gets the list of subscriptions for the user and standard map. Checks dates.
        /// </summary>
        /// <param name="aUserId">A user identifier.</param>
        /// <returns>
        /// If there are no subscriptions an empty list.
        /// </returns>
        private async Task<List<SubscriptionObject>> GetSubscriptionsLockedAsync(long aUserId)
        {
            var tRes = new List<SubscriptionObject>();

            try
            {
                // GetSubsLockedAsync returns null when it fails. The foreach then throws, and the
                // catch here turns that into an empty list.
                var tObjects = await GetSubsLockedAsync(aUserId);

                foreach (var lProductNew in tObjects)
                {
                    // Entries whose bytes cannot be loaded are skipped rather than failing the
                    // whole list.
                    var tSub = SubscriptionObject.Load(lProductNew.SubBytes);

                    if (tSub == null)
                    {
                        continue;
                    }

                    // A subscription counts one day before its start date and stays valid for two
                    // days after its end date, both measured in UTC.
                    if (DateTime.UtcNow.AddDays(1) < tSub.StartDate)
                    {
                        continue;
                    }

                    if (DateTime.UtcNow > tSub.EndDate.AddDays(2))
                    {
                        continue;
                    }

                    tRes.Add(tSub);
                }
            }
            catch (Exception lException)
            {
                LoggingHelper.LogException(lException, string.Empty);
            }

            return tRes;
        }

        /// <summary>
        /// Gets the list of subscriptions for the user and standard map. Does not check dates, 
        /// so useful for the subscription management page.
        /// </summary>
        /// <param name="aUserId">A user identifier.</param>
        /// <returns>
        /// The subscriptions found, or null on failure.
        /// </returns>
        public async Task<List<OMN3Subs>> GetSubsAsync(long aUserId)
        {
            await TakeLockAsync();

            try
            {
                var result = await GetSubsLockedAsync(aUserId);

                return result;
            }
            catch (Exception lException)
            {
                throw LoggingHelper.LogException(lException, string.Empty);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Gets the subs locked.
        /// </summary>
        /// <param name="aUserId">A user identifier.</param>
        private async Task<List<OMN3Subs>> GetSubsLockedAsync(long aUserId)
        {
            try
            {
                var table1 = this.GetSyncTable<OMN3Subs>();

                // Rows for the standard map subscription id are included alongside the user's own,
                // so every user gets the standard maps.
                var data = await table1.Where(u => u.UserId == aUserId || u.UserId == StandardMapSubscriptionId()).ToListAsync();

                return data;
            }
            catch (Exception lException)
            {
                LoggingHelper.LogException(lException, string.Empty);
                // Returns null instead of rethrowing, so GetSubsAsync callers must handle null as
                // well as an empty list.
                return null;
            }
        }

        public async Task<List<string>> GetSubsVersionsAsync(long userId)
        {
            await TakeLockAsync();

            try
            {
                await CheckInitilisedLockedAsync();

                var table1 = this.GetSyncTable<OMN3Subs>();

                // Versions come from the same user-or-standard filter as GetSubsLockedAsync. On
                // any failure null is returned.
                var versions = await table1.Where(u => u.UserId == userId || u.UserId == StandardMapSubscriptionId()).Select(u => u.Version).ToListAsync();

                return versions;
            }
            catch (Exception lException)
            {
                LoggingHelper.LogException(lException, string.Empty);
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }
    }
}
