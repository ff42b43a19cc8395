/*
 * Reads the current user's line and waypoint styles and maps, from a local SQLite file and from
 * Azure Mobile Services sync tables. The two name-ordered queries resolve the database path, take
 * the shared lock, open a connection, map the rows to ids, and in finally release the connection
 * and the lock. The methods named Locked never call TakeLockAsync themselves. Errors go through
 * LoggingHelper.LogException: most methods rethrow its result, but the duplicate cleanup only
 * logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;

using SQLite;

using OMN3Core.Interfaces;
using OMN3Core.DataObject;
using OMN3Core.Services.ServiceSupport;
using OMN3.Util;

using omn3Functions.Shared.Suppot.Utils;
using omn3Functions.Shared.Suppot.DataObject;

namespace OMN3Core.Services
{
    public partial class DatabaseService : MobileServiceClient, IDatabaseService
    {
        #region DalService...already converted

        /// <summary>
        /// Returns the current user's waypoint style ids sorted by name, or null when there are
        /// none. An error is logged and rethrown.
        /// </summary>
        public async Task<List<string>> GetWpStylesOrderByNameAsync()
        {
            SQLiteConnection conn = null;
            // The path is resolved before the lock is taken, so this await does not hold the lock.
            string databaseFullPathName = await DatabaseFullPathNameAsync();
            await TakeLockAsync();

            try
            {
                conn = FileAccessControl.GetConnection(databaseFullPathName, false);
                // A null connection skips the query and falls through to the final return null, so
                // callers see it the same way as an empty result.
                if (conn != null)
                {
                    var query = conn.Table<StyleWpDb>()
                        .Where(u => u.UserId == StaticSettings.UserId)
                        .OrderBy(a => a.Name);
                    var list = query.Select<StyleWpDb, string>(delegate (StyleWpDb x)
                    {
                        return x.Id;
                    }).ToList();

                    // An empty result becomes null, so callers must test for null rather than for
                    // a count of zero.
                    if (list == null || list.Count < 1)
                    {
                        return null;
                    }
                    return list;
                }
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
            finally
            {
                // Only a connection that was actually obtained is released, but the lock is
                // released on every path, including early returns and rethrown errors.
                if (conn != null)
                {
                    FileAccessControl.ReleaseConnection(databaseFullPathName);
                }

                ReleaseLock();
            }

            // Reached only when GetConnection returned null.
            return null;
        }

        /// <summary>
        /// Same contract as the waypoint version, for line styles: sorted ids, or null when empty;
        /// an error is rethrown.
        /// </summary>
        public async Task<List<string>> GetLineStylesOrderByNameAsync()
        {
            SQLiteConnection conn = null;
            string databaseFullPathName = await DatabaseFullPathNameAsync();
            await TakeLockAsync();

            try
            {
                // Same flow as the waypoint query: lock held, null connection falls through to
                // null, empty list becomes null.
                conn = FileAccessControl.GetConnection(databaseFullPathName, false);
                if (conn != null)
                {
                    var query = conn.Table<StyleLineDb>()
                        .Where(u => u.UserId == StaticSettings.UserId)
                        .OrderBy(a => a.Name);
                    var list = query.Select<StyleLineDb, string>(delegate (StyleLineDb x)
                    {
                        return x.Id;
                    }).ToList();

                    if (list == null || list.Count < 1)
                    {
                        return null;
                    }
                    return list;
                }
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
            finally
            {
                if (conn != null)
                {
                    FileAccessControl.ReleaseConnection(databaseFullPathName);
                }

                ReleaseLock();
            }

            // Reached only when no connection was obtained.
            return null;
        }

        async Task RemoveStyleLineDuplicatesLockedAsync()
        {
            try
            {
                // Loads name and id pairs for this user's line styles from the sync table, not
                // from the SQLite file.
                var styleLineMine = await GetSyncTable<StyleLineDb>()
                    .Where(u => u.UserId == StaticSettings.UserId)
                    .Select(x => new Tuple<string, string>(x.Name, x.Id)).ToListAsync();

                var rmname = "";
                var rmId = "";
                // Sorting by name puts equal names next to each other. For A(id1), A(id2), B(id3),
                // the second A matches the previous name, so
                // RemoveDuplicateLineStyleLockedAsync(id2, id1) is called. rmId then becomes id2,
                // so a third A would be paired with id2.
                var ordered = styleLineMine.OrderBy(i => i.Item1);
                foreach (var pair in ordered)
                {
                    var id = pair.Item2;
                    var name = pair.Item1;
                    if (name == rmname)
                    {
                        await RemoveDuplicateLineStyleLockedAsync(id, rmId);

                    }

                    rmname = name;
                    rmId = id;
                }
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so a failed cleanup does not reach the
                // caller.
                LoggingHelper.LogException(e);
            }
        }

        async private Task<List<OMN3Map>> GetUserMapsLockedAsync(int userId)
        {
            try
            {
                var subs = await GetSubscriptionsLockedAsync(userId);
                List<int> productIds = new List<int>();
                foreach (SubscriptionObject s in subs)
                {
                    // MibProductIds is read as a comma-separated list. "3,7" adds 3 and 7, while
                    // an entry that int.Parse rejects, such as an empty one, throws and is
                    // rethrown below.
                    string productIdStr = s.MibProductIds;
                    if (!string.IsNullOrEmpty(productIdStr))
                    {
                        IEnumerable<int> productIdInts = productIdStr.Split(',').Select(x => int.Parse(x));
                        productIds.AddRange(productIdInts);
                    }
                }
                var query = GetSyncTable<OMN3Map>();
                // With product ids, the query returns maps the user owns plus maps of any
                // subscribed product; otherwise it returns only owned maps.
                if (productIds.Count > 0)
                {
                    var searchResult2 =
                        await query.Where(u => u.UserId == userId || productIds.Contains(u.ProductId))
                        .ToListAsync();
                    List<OMN3Map> maps = searchResult2;
                    return maps;
                }
                else
                {
                    var searchResult2 =
                        await query.Where(u => u.UserId == userId)
                        .ToListAsync();
                    List<OMN3Map> maps = searchResult2;
                    return maps;
                }

            }
            catch (Exception e)
            {
                // The logged exception is rethrown to the caller.
                throw LoggingHelper.LogException(e);
            }
        }
        #endregion
    }
}
