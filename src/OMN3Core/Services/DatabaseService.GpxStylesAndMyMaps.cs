using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using OMN2.Map;
using OMN3.Util;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Services.ServiceSupport;
using omn3Functions.Shared.Suppot.Utils;
using SQLite;

namespace OMN3Core.Services
{
    public partial class DatabaseService : MobileServiceClient, IDatabaseService
    {
        /// <summary>
        /// One lock for the whole service. It is not reentrant: a Locked method runs under the
        /// lock its public caller took and must not call a public member.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        private Task TakeLockAsync()
        {
            // Waits with no timeout or cancellation. Every public caller pairs it with ReleaseLock
            // in a finally block, so an exception cannot leave the lock held.
            return _lock.WaitAsync();
        }

        private void ReleaseLock()
        {
            _lock.Release();
        }

        /// <summary>
        /// Passes sync progress to the sync event; a silent sync shows nothing.
        /// </summary>
        private void Notify(bool aSilent, double aPct, string aMessage)
        {
            if (aSilent)
            {
                return;
            }

            OMN3.Azure.AzureCloud.NotifySync(aPct, aMessage);
        }

        /// <summary>
        /// Calls a custom API without logging in first, as Auth and AuthAccountCreate must. A
        /// reply that is not a success throws.
        /// </summary>
        private Task<T> InvokeApiAsyncNoCheck<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters)
        {
            return InvokeApiAsync<T>(apiName, method, parameters);
        }

        #region Gpx

        /// <summary>
        /// Reads only the local store and never pulls. The result holds the current user's records.
        /// A failure returns null, which is not the same as an empty list.
        /// </summary>
        public async Task<List<GpxDb>> GetGpxDbCollectionAsync()
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<GpxDb> table = GetSyncTable<GpxDb>();
                List<GpxDb> result = await table.Where(u => u.UserId == StaticSettings.UserId).ToListAsync();
                return result;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// The record the GPX was loaded from or saved to (its DatabaseID).
        /// </summary>
        public async Task<MobileServiceCollection<GpxDb, GpxDb>> GetGpxDbCollectionAsync(GPX gpx)
        {
            // A null gpx is not short-circuited; its null id is passed on to the lookup.
            return await GetGpxDbCollectionAsync(gpx?.DatabaseID);
        }

        public async Task<MobileServiceCollection<GpxDb, GpxDb>> GetGpxDbCollectionAsync(string Id)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<GpxDb> table = GetSyncTable<GpxDb>();
                // Matches by id alone, so any user's record held locally can be returned.
                MobileServiceCollection<GpxDb, GpxDb> result = await table.Where(u => u.Id == Id).ToCollectionAsync();
                return result;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        public async Task<MobileServiceCollection<GpxDb, GpxDb>> GetGpxDbCollectionByFolderAsync(string folder)
        {
            // Uses the user id current at the time of the call.
            return await GetGpxDbCollectionByFolderAsync(folder, StaticSettings.UserId);
        }

        public async Task<MobileServiceCollection<GpxDb, GpxDb>> GetGpxDbCollectionByFolderAsync(string folder, long userId)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<GpxDb> table = GetSyncTable<GpxDb>();
                MobileServiceCollection<GpxDb, GpxDb> result = await table
                    .Where(u => u.UserId == userId && u.Folder == folder)
                    .ToCollectionAsync();
                return result;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        public async Task<MobileServiceCollection<GpxDb, GpxDb>> GetGpxDbCollectionByFolderFileAsync(string folder, string file)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<GpxDb> table = GetSyncTable<GpxDb>();
                MobileServiceCollection<GpxDb, GpxDb> result = await table
                    .Where(u => u.UserId == StaticSettings.UserId && u.Folder == folder && u.FileName == file)
                    .ToCollectionAsync();
                return result;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Stores the record locally and queues it for the next push. Unlike the style writers,
        /// a failure reaches the caller, so a GPX is not taken as saved when it was not.
        /// </summary>
        public async Task SaveGpxAsync(GpxDb aGpx)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<GpxDb> table = GetSyncTable<GpxDb>();
                // The insert goes to the local store and the operations queue only. The server
                // sees it at the next push.
                await table.InsertAsync(aGpx);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public async Task UpdateGpxAsync(GpxDb aGpx)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<GpxDb> table = GetSyncTable<GpxDb>();
                // Like SaveGpxAsync, a failure is logged and then rethrown to the caller.
                await table.UpdateAsync(aGpx);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public async Task DeleteGpxAsync(GpxDb aGpx)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<GpxDb> table = GetSyncTable<GpxDb>();
                // The delete is queued like any other change. UndeleteGpxDbAsync can restore it
                // once it has reached the server.
                await table.DeleteAsync(aGpx);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// The file names of the current user's GPX files in the folder. A failure returns null.
        /// </summary>
        public async Task<List<string>> GetGpxFilesAsync(string aFolder)
        {
            return await GetGPXFileNamesByFolderAsync(aFolder, StaticSettings.UserId);
        }

        public async Task<List<string>> GetGPXFileNamesByFolderAsync(string folder, long userId)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<GpxDb> table = GetSyncTable<GpxDb>();
                List<string> result = await table
                    .Where(u => u.UserId == userId && u.Folder == folder)
                    .Select(x => x.FileName)
                    .ToListAsync();
                return result;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Ids of the current user's records with this folder and file name; empty when there is
        /// none, null on failure.
        /// </summary>
        public async Task<List<string>> GetGpxFilesIdsAsync(string aFolder, string aFileName)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<GpxDb> table = GetSyncTable<GpxDb>();
                List<string> result = await table
                    .Where(u => u.UserId == StaticSettings.UserId && u.Folder == aFolder && u.FileName == aFileName)
                    .Select(x => x.Id)
                    .ToListAsync();
                return result;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Restores a record deleted on the server and pulls it back. Pending changes are pushed
        /// first, so a delete not yet sent is sent and then undone.
        /// </summary>
        public async Task<bool> UndeleteGpxDbAsync(string aId)
        {
            // An empty id returns before the lock is taken and never contacts the server.
            if (string.IsNullOrEmpty(aId))
            {
                return false;
            }

            await TakeLockAsync();
            try
            {
                // The undelete and the pull both go to the server, so the user must be logged in
                // before either.
                await LoginIfNotLoggedInLockedAsync();
                await CheckInitilisedLockedAsync();
                // The push runs first so a queued delete reaches the server before the undelete.
                // Otherwise the delete would be sent afterwards and remove the record again.
                await SyncContext.PushAsync();

                // Only the id is filled in, because the server needs nothing else to find the
                // record.
                await GetTable<GpxDb>().UndeleteAsync(new GpxDb { Id = aId });

                var table = GetSyncTable<GpxDb>();
                // A named query pulls incrementally, starting from the last change it saw under
                // this name. The pull brings the restored record back into the local store.
                await table.PullAsync("Gpx" + StaticSettings.GUID,
                    table.Where(u => u.UserId == StaticSettings.UserId));
                return true;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return false;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// The record as the server has it now, or null when the server has none (or it was
        /// deleted) or cannot be reached.
        /// </summary>
        public async Task<GpxDb> GetServerGpxAsync(string id)
        {
            await TakeLockAsync();
            try
            {
                await LoginIfNotLoggedInLockedAsync();
                // Reads the server table directly, so this method does not initialise the local
                // store.
                return await GetTable<GpxDb>().LookupAsync(id);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        #endregion

        #region Icons

        public async Task InsertIconAsync(IconDb icon)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<IconDb> table = GetSyncTable<IconDb>();
                // Unlike the GPX writers, a failure is only logged here. The caller sees the task
                // complete whether or not the icon was stored.
                await table.InsertAsync(icon);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public async Task UpdateIconAsync(IconDb icon)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<IconDb> table = GetSyncTable<IconDb>();
                await table.UpdateAsync(icon);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public async Task DeleteIconAsync(IconDb iconDb)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                // Rethrows inside, so the catch below logs the failure a second time.
                await DeleteIconLockedAsync(iconDb);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Must run under the lock, after CheckInitilisedLockedAsync. It rethrows, leaving the
        /// decision to the public caller.
        /// </summary>
        private async Task DeleteIconLockedAsync(IconDb iconDb)
        {
            try
            {
                IMobileServiceSyncTable<IconDb> table = GetSyncTable<IconDb>();
                await table.DeleteAsync(iconDb);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Ids of the current user's icons of this name, matched without case as the style ids
        /// are. A failure returns null.
        /// </summary>
        public async Task<List<string>> GetIconsAsync(string name)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<IconDb> table = GetSyncTable<IconDb>();
                List<string> result = await table
                    .Where(u => u.UserId == StaticSettings.UserId && u.Name.ToLowerInvariant() == name.ToLowerInvariant())
                    .Select(x => x.Id)
                    .ToListAsync();
                return result;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// The icon with this id, or null when there is none.
        /// </summary>
        public async Task<IconDb> GetIconAsync(string aId)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                return await GetIconLockedAsync(aId);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        private async Task<IconDb> GetIconLockedAsync(string aId)
        {
            try
            {
                IMobileServiceSyncTable<IconDb> table = GetSyncTable<IconDb>();
                // FirstOrDefault returns null when no local icon has this id.
                List<IconDb> result = await table.Where(u => u.Id == aId).ToListAsync();
                return result.FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Id and name of each of the current user's icons.
        /// </summary>
        public async Task<List<Tuple<string, string>>> GetIconsAsync()
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<IconDb> table = GetSyncTable<IconDb>();
                List<Tuple<string, string>> result = await table
                    .Where(u => u.UserId == StaticSettings.UserId)
                    .Select(x => new Tuple<string, string>(x.Id, x.Name))
                    .ToListAsync();
                return result;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        public async Task<MobileServiceCollection<IconDb, IconDb>> GetIconDbCollectionAsync(string aId)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<IconDb> table = GetSyncTable<IconDb>();
                // Matches by id alone, not by user.
                MobileServiceCollection<IconDb, IconDb> result = await table.Where(u => u.Id == aId).ToCollectionAsync();
                return result;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        #endregion

        #region Styles

        /// <summary>
        /// The line style with this id, or null when there is none or the lookup fails.
        /// </summary>
        public async Task<StyleLineDb> GetStyleLineDbFromDbAsync(string aId)
        {
            var collection = await GetStyleLineDbCollectionAsync(aId);
            // A failed lookup gives a null collection, and this passes null on instead of
            // throwing.
            return collection?.FirstOrDefault();
        }

        public async Task<StyleWpDb> GetStyleWpDbFromDbAsync(string aId)
        {
            var collection = await GetStyleWpDbCollectionAsync(aId);
            return collection?.FirstOrDefault();
        }

        #endregion

        #region MyMaps and MyCoverages

        // Built on the device from subscriptions, maps and map types (CreateLocalDataLockedAsync),
        // so they are plain tables of the local database file rather than sync tables.

        public async Task SaveMyMapsAsync(List<MyMapsDb> myMapsDbs)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                await SaveMyMapsLockedAsync(myMapsDbs);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public async Task SaveMyCoveragesAsync(List<MyCoverageDb> myCoverageDbs)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                await SaveMyCoveragesLockedAsync(myCoverageDbs);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// The list replaces every map stored before.
        /// </summary>
        private async Task SaveMyMapsLockedAsync(List<MyMapsDb> myMapsDbs)
        {
            await ReplaceLocalRowsLockedAsync(myMapsDbs);
        }

        /// <summary>
        /// The list replaces every coverage stored before.
        /// </summary>
        private async Task SaveMyCoveragesLockedAsync(List<MyCoverageDb> myCoverageDbs)
        {
            await ReplaceLocalRowsLockedAsync(myCoverageDbs);
        }

        /// <summary>
        /// Empty until the first sync has stored any.
        /// </summary>
        public async Task<List<MyCoverageDb>> GetMyCoveragesAsync()
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                return await ReadLocalRowsLockedAsync<MyCoverageDb>();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public async Task<List<MyMapsDb>> GetMyMapsAsync()
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                return await ReadLocalRowsLockedAsync<MyMapsDb>();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// The stored map with this map id, or null.
        /// </summary>
        public async Task<MyMapsDb> GetMyMapDbAsync(string mapId)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                var maps = await ReadLocalRowsLockedAsync<MyMapsDb>();
                // Loads every stored map and filters in memory. When map ids repeat, the first row
                // read wins.
                return maps.FirstOrDefault(u => u.MapId == mapId);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }
        }

        private async Task<List<T>> ReadLocalRowsLockedAsync<T>() where T : new()
        {
            SQLiteConnection conn = null;
            // The path is fetched before the try block. If that fails, no connection has been
            // taken, so none is released.
            string databaseFullPathName = await DatabaseFullPathNameAsync();
            try
            {
                conn = FileAccessControl.GetConnection(databaseFullPathName, false);
                // No file or no table yet: nothing has been stored.
                if (conn == null || conn.GetTableInfo(typeof(T).Name).Count == 0)
                {
                    return new List<T>();
                }

                return conn.Table<T>().ToList();
            }
            finally
            {
                // Releases the file only if a connection was actually obtained.
                if (conn != null)
                {
                    FileAccessControl.ReleaseConnection(databaseFullPathName);
                }
            }
        }

        private async Task ReplaceLocalRowsLockedAsync<T>(List<T> rows) where T : new()
        {
            SQLiteConnection conn = null;
            string databaseFullPathName = await DatabaseFullPathNameAsync();
            try
            {
                conn = FileAccessControl.GetConnection(databaseFullPathName, true);
                if (conn == null)
                {
                    throw new InvalidOperationException("The local database cannot be written: " + databaseFullPathName);
                }

                // Creates the table on first use and adds any new columns later. ImplicitPK makes
                // a property named Id the primary key.
                conn.CreateTable<T>(CreateFlags.ImplicitPK);
                // Deleting and inserting in one transaction means a failed insert rolls back to
                // the old rows. Readers never see the table half replaced.
                conn.RunInTransaction(() =>
                {
                    conn.DeleteAll<T>();
                    // A null list clears the table.
                    conn.InsertAll(rows ?? new List<T>());
                });
            }
            finally
            {
                if (conn != null)
                {
                    FileAccessControl.ReleaseConnection(databaseFullPathName);
                }
            }
        }

        #endregion
    }
}
