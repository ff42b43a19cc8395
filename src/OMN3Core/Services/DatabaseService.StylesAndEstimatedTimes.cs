/*
 * Wraps the offline sync tables for line styles, waypoint styles and estimated times in insert,
 * update, delete and query methods. Each public method takes the shared service lock, makes sure
 * the local store is initialised, works on one sync table and releases the lock in finally, so
 * callers run one at a time. Each write logs and swallows failures, so its task completes even
 * when nothing was stored. Each query logs and returns null on failure, which callers must tell
 * apart from an empty result. The private Locked helpers assume the wrapper already holds the lock
 * and has initialised the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using OMN2.Models;
using OMN3.Services;
using OMN3.Util;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3Core.Services
{
    public partial class DatabaseService : MobileServiceClient, IDatabaseService
    {
        /// <summary>
        /// Every public call follows the same order: take the lock, make sure the store is
        /// initialised, do the work, then release the lock in finally. Initialising while holding
        /// the lock keeps two callers from setting up the store at once.
        /// </summary>
        public async Task InsertLineStyleAsync(StyleLineDb styleLineDb)
        {
            // TakeLockAsync sits outside the try, so if taking the lock fails the finally does not
            // run and ReleaseLock is not called for a lock that was never held.
            await TakeLockAsync();
            try
            {
                // Initialisation runs inside the try, so a failure while setting up the store is
                // logged and swallowed just like a failed insert, and the row is not written.
                await CheckInitilisedLockedAsync();
                // The insert goes to the local offline table and is queued as a pending operation;
                // this method does not push it to the server.
                IMobileServiceSyncTable<StyleLineDb> table = GetSyncTable<StyleLineDb>();
                // Failures are logged and swallowed, so the caller's task completes normally even
                // when the row was not written.
                await table.InsertAsync(styleLineDb);
            }
            catch (Exception ex)
            {
                // The exception is only logged and not rethrown, so the caller cannot tell a
                // failed insert from a successful one by the task result.
                LoggingHelper.LogException(ex);
            }
            finally
            {
                // The finally runs after a success and after a swallowed error alike, so a write
                // never leaves the lock held.
                ReleaseLock();
            }
        }

        /// <summary>
        /// Follows the insert's lock, initialise, write and swallow order. The sync table finds the
        /// row to change by its Id, so the object passed in must carry the id of a stored style.
        /// </summary>
        public async Task UpdateLineStyleAsync(StyleLineDb styleLineDb)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<StyleLineDb> table = GetSyncTable<StyleLineDb>();
                await table.UpdateAsync(styleLineDb);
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

        public async Task DeleteLineStyleAsync(StyleLineDb styleLineDb)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                // The helper swallows its own errors, so this catch only sees failures from the
                // initialisation step.
                await DeleteLineStyleLockedAsync(styleLineDb);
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
        /// The Locked suffix means the caller must already hold the lock and have initialised the
        /// store. It does not take the lock itself, and the public method already holds it, so
        /// taking it here would block if the lock is not reentrant.
        /// </summary>
        private async Task DeleteLineStyleLockedAsync(StyleLineDb aStyleLineDb)
        {
            try
            {
                IMobileServiceSyncTable<StyleLineDb> table = GetSyncTable<StyleLineDb>();
                // DeleteAsync removes the row from the local table and queues the delete for the
                // next push.
                await table.DeleteAsync(aStyleLineDb);
            }
            catch (Exception ex)
            {
                // Unlike the waypoint version, this swallows the error, so the outer catch never
                // sees a failed line-style delete.
                LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Matches by exact, case-sensitive name with no UserId filter, so rows belonging to any
        /// user stored locally are returned. A failure returns null rather than an empty
        /// collection.
        /// </summary>
        public async Task<MobileServiceCollection<StyleLineDb, StyleLineDb>> GetLineStylesAsync(LineStyle aLineStyle)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<StyleLineDb> table = GetSyncTable<StyleLineDb>();
                // The name is read from aLineStyle when the query runs inside the try, so a null
                // aLineStyle raises an exception there and ends in the null return.
                MobileServiceCollection<StyleLineDb, StyleLineDb> result = await table.Where(u => u.Name == aLineStyle.Name).ToCollectionAsync();
                return result;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                // Returning from the catch still runs the finally, so the lock is released before
                // the caller receives null.
                return null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Case-insensitive name match limited to StaticSettings.UserId. For example, "Main" and
        /// "MAIN" both match. A failure returns null, while no match gives an empty list.
        /// </summary>
        public async Task<List<string>> GetLineStylesIdsAsync(LineStyle aLineStyle)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<StyleLineDb> table = GetSyncTable<StyleLineDb>();
                // For a current user with rows named Main and main, searching for MAIN returns
                // both ids, while another user's Main is left out. The query sets no order for the
                // ids.
                List<string> result = await table
                    .Where(u => u.UserId == StaticSettings.UserId && u.Name.ToLowerInvariant() == aLineStyle.Name.ToLowerInvariant())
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
        /// Looks up one line style by Id through the Locked helper; an unknown id gives an empty
        /// collection and only an exception gives null.
        /// </summary>
        public async Task<MobileServiceCollection<StyleLineDb, StyleLineDb>> GetStyleLineDbCollectionAsync(string aId)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                MobileServiceCollection<StyleLineDb, StyleLineDb> result = await GetStyleLineDbCollectionLockedAsync(aId);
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
        /// Rethrows the logged exception so the public wrapper can return null. The wrapper's catch
        /// therefore logs the same failure a second time.
        /// </summary>
        private async Task<MobileServiceCollection<StyleLineDb, StyleLineDb>> GetStyleLineDbCollectionLockedAsync(string aId)
        {
            try
            {
                IMobileServiceSyncTable<StyleLineDb> table = GetSyncTable<StyleLineDb>();
                // Ids are compared exactly and with no user filter, so the result holds whatever
                // stored rows carry this id string.
                MobileServiceCollection<StyleLineDb, StyleLineDb> result = await table.Where(u => u.Id == aId).ToCollectionAsync();
                return result;
            }
            catch (Exception ex)
            {
                // The throw relies on LogException returning the exception it logged.
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Waypoint-style writes use the same order as the line-style ones: lock, initialise, write
        /// to the StyleWpDb table, log and swallow any failure, release in finally.
        /// </summary>
        public async Task InsertStyleWpAsync(StyleWpDb styleWpDbStyle)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<StyleWpDb> table = GetSyncTable<StyleWpDb>();
                await table.InsertAsync(styleWpDbStyle);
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

        public async Task UpdateStyleWpAsync(StyleWpDb styleWpDbStyle)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<StyleWpDb> table = GetSyncTable<StyleWpDb>();
                await table.UpdateAsync(styleWpDbStyle);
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

        public async Task DeleteStyleWpAsync(StyleWpDb styleWpDbStyle)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                // Unlike the line-style delete, the helper rethrows, so a failed delete reaches
                // this catch as well as the initialisation errors.
                await DeleteStyleWpLockedAsync(styleWpDbStyle);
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
        /// Rethrows after logging, so DeleteStyleWpAsync logs the failure twice and then swallows
        /// it.
        /// </summary>
        private async Task DeleteStyleWpLockedAsync(StyleWpDb styleWpDbStyle)
        {
            try
            {
                IMobileServiceSyncTable<StyleWpDb> table = GetSyncTable<StyleWpDb>();
                // The delete is applied to the local table and queued for the next push, in the
                // same way as the line-style delete.
                await table.DeleteAsync(styleWpDbStyle);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Uses the same per-user, case-insensitive matching as GetLineStylesIdsAsync.
        /// </summary>
        public async Task<List<string>> GetWpStylesIdsAsync(string wpStyleName)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<StyleWpDb> table = GetSyncTable<StyleWpDb>();
                // For wpStyleName Pin, the current user's rows named pin and PIN both match, and a
                // row named Pin owned by another user does not.
                List<string> result = await table
                    .Where(u => u.UserId == StaticSettings.UserId && u.Name.ToLowerInvariant() == wpStyleName.ToLowerInvariant())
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
        /// Looks up by Id. An unknown id gives an empty collection, and only an exception gives
        /// null.
        /// </summary>
        public async Task<MobileServiceCollection<StyleWpDb, StyleWpDb>> GetStyleWpDbCollectionAsync(string aId)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                // The helper logs and rethrows, and this catch logs again before returning null,
                // so one failed lookup shows up twice in the log.
                MobileServiceCollection<StyleWpDb, StyleWpDb> result = await GetStyleWpDbCollectionLockedAsync(aId);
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

        private async Task<MobileServiceCollection<StyleWpDb, StyleWpDb>> GetStyleWpDbCollectionLockedAsync(string aId)
        {
            try
            {
                IMobileServiceSyncTable<StyleWpDb> table = GetSyncTable<StyleWpDb>();
                MobileServiceCollection<StyleWpDb, StyleWpDb> result = await table.Where(u => u.Id == aId).ToCollectionAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Compares the row Name with the style's Name, matching exactly and case-sensitively.
        /// </summary>
        public async Task<MobileServiceCollection<StyleWpDb, StyleWpDb>> GetStyleWpDbCollectionAsync(WpStyle aWpStyle)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<StyleWpDb> table = GetSyncTable<StyleWpDb>();
                // Unlike GetWpStylesIdsAsync there is no UserId filter, so rows of every user held
                // in the local store can match.
                MobileServiceCollection<StyleWpDb, StyleWpDb> result = await table.Where(u => u.Name == aWpStyle.Name).ToCollectionAsync();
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

        public async Task InsertEstimatedTimesAsync(EstimatedTimeDb estimatedTimeDb)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<EstimatedTimeDb> table = GetSyncTable<EstimatedTimeDb>();
                // Estimated-time writes keep the same lock and initialise order, but call the
                // table directly rather than through a Locked helper.
                await table.InsertAsync(estimatedTimeDb);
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

        public async Task UpdateEstimatedTimesAsync(EstimatedTimeDb estimatedTimeDb)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<EstimatedTimeDb> table = GetSyncTable<EstimatedTimeDb>();
                // As with the style updates, the row is found by its Id, and a failure is logged
                // and swallowed.
                await table.UpdateAsync(estimatedTimeDb);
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

        public async Task DeleteEstimatedTimesAsync(EstimatedTimeDb estimatedTimeDb)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<EstimatedTimeDb> table = GetSyncTable<EstimatedTimeDb>();
                // The delete runs inline, so a failure here is logged once by this catch, not
                // twice as with the waypoint-style delete.
                await table.DeleteAsync(estimatedTimeDb);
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
        /// The userId parameter is not used. The filter always applies StaticSettings.UserId, and
        /// the result is ids only.
        /// </summary>
        public async Task<List<string>> GetEstimatedTimesAsync(long userId)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<EstimatedTimeDb> table = GetSyncTable<EstimatedTimeDb>();
                // An empty list means the current user has no estimated times stored locally,
                // while null means the query threw.
                List<string> result = await table
                    .Where(u => u.UserId == StaticSettings.UserId)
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
        /// The userId parameter is ignored in favour of StaticSettings.UserId. The name comparison
        /// is case-insensitive.
        /// </summary>
        public async Task<List<string>> GetEstimatedTimesIdAsync(long userId, string name)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<EstimatedTimeDb> table = GetSyncTable<EstimatedTimeDb>();
                // Searching for Walking matches a stored walking or WALKING row of the current
                // user, and the result holds their ids only.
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

        public async Task<MobileServiceCollection<EstimatedTimeDb, EstimatedTimeDb>> GetEstimatedTimeDbCollectionAsync(string aId)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<EstimatedTimeDb> table = GetSyncTable<EstimatedTimeDb>();
                // Matches on Id with no user filter, so StaticSettings.UserId does not restrict
                // this lookup, unlike the two id-list queries above.
                MobileServiceCollection<EstimatedTimeDb, EstimatedTimeDb> result = await table.Where(u => u.Id == aId).ToCollectionAsync();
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
        /// Exact, case-sensitive name match with no user filter, unlike GetEstimatedTimesIdAsync.
        /// </summary>
        public async Task<MobileServiceCollection<EstimatedTimeDb, EstimatedTimeDb>> GetEstimatedTimeDbCollectionByNameAsync(string name)
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();
                IMobileServiceSyncTable<EstimatedTimeDb> table = GetSyncTable<EstimatedTimeDb>();
                // A stored name that differs only in case, such as walking for Walking, does not
                // match here, though GetEstimatedTimesIdAsync would match it.
                MobileServiceCollection<EstimatedTimeDb, EstimatedTimeDb> result = await table.Where(u => u.Name == name).ToCollectionAsync();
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
    }
}
