/*
 * Wraps an Azure Mobile Apps client around a local SQLite offline store: it signs the stored user
 * in, keeps sync tables up to date and derives per-user map and coverage records. Public methods
 * take the shared lock, call a private "Locked" variant and release the lock in a finally block,
 * so the "Locked" helpers assume the caller already holds it. Before any sync table is touched,
 * the store has to exist, which CheckInitilisedLockedAsync builds once per context. Sign-in writes
 * StaticSettings.UserId and CurrentUser, and the sync and local-data methods read that id to
 * filter what they pull and build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using OMN2.Map;
using OMN3;
using OMN3.Util;
using OMN3.Utils;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Services.Utils;
using omn3Functions.Shared.Suppot.Interfaces;
using omn3Functions.Shared.Suppot.Utils;
using Coverage = OMN3.macOS.Map.Coverage;
using wgs84Polygon = OMN3.Map.wgs84Polygon;
using wgs84Utils = OMN3.Map.wgs84Utils;

namespace OMN3Core.Services
{
    public partial class DatabaseService : MobileServiceClient, IDatabaseService
    {
        private string _cachedCartographerText;

        private int _cachedCartographerTextId;

        private byte[] _cachedCartographerLogo;

        private int _cachedCartographerLogoId;

        /// <summary>
        /// The string and handler go straight to the MobileServiceClient base constructor; nothing
        /// else is set up until the store is first initialised.
        /// </summary>
        public DatabaseService(string aString, HttpMessageHandler pars) : base(aString, pars)
        {
        }

        /// <summary>
        /// Reads every row already in the local gazetteer table; it does not pull from the server,
        /// so it returns only what an earlier sync stored.
        /// </summary>
        public async Task<MobileServiceCollection<GazetteerDb, GazetteerDb>> GetGazetteerAsync()
        {
            await TakeLockAsync();
            try
            {
                await CheckInitilisedLockedAsync();

                var itemsTable = GetSyncTable<GazetteerDb>();
                return await itemsTable.ToCollectionAsync();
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
        /// Rebuilds the per-user map and coverage tables from synced subscriptions and user maps;
        /// it runs under the caller's lock and rethrows any failure outside the inner map step.
        /// </summary>
        private async Task CreateLocalDataLockedAsync()
        {
            try
            {
                // Each subscription's MapTypeIds is a comma list; after whitespace is removed, "
                // 3, 7" becomes "3,7" and adds 3 and 7 to the full-coverage set. int.Parse throws
                // on any non-numeric entry, which the outer catch rethrows.
                var subs = await GetSubscriptionsLockedAsync(StaticSettings.UserId);
                var fullCoverageMapTypeIds = new List<int>();
                foreach (var sub in subs)
                {
                    var ids = sub.MapTypeIds;
                    ids = Regex.Replace(ids, @"\s+", "");
                    if (!string.IsNullOrEmpty(ids))
                    {
                        var result = ids.Split(',').Select(int.Parse);
                        fullCoverageMapTypeIds.AddRange(result);
                    }
                }
                var myMaps = new List<MyMapsDb>();

                // Failures while building user maps are only logged, so the coverage step below
                // still runs with whatever entries myMaps collected before the failure.
                try
                {
                    var maps = await GetUserMapsLockedAsync((int)StaticSettings.UserId);
                    var userMaps = maps;
                    var addDownload = false;
                    var paidMaps = false;
                    // A subscription flagged for desktop download sets addDownload, and any
                    // subscription whose UserId differs from the standard subscription id counts
                    // as paid.
                    foreach (var sub in subs)
                    {
                        if (sub.DesktopDownload)
                        {
                            addDownload = true;
                        }

                        if (sub.UserId != StandardMapSubscriptionId())
                        {
                            paidMaps = true;
                        }
                    }

                    var userId = (int)StaticSettings.UserId;

                    var added = new List<string>();
                    // Maps owned by other users are always kept. An own map is kept if its type is
                    // in the full-coverage set and it has a positive MapDefId, or if its type is
                    // not in that set and it was bought after 1 Jan 2017 or any paid subscription
                    // exists.
                    foreach (var map in userMaps)
                    {
                        var add = false;
                        if (map.UserId == userId)
                        {
                            if (map.MapDefId > 0 && fullCoverageMapTypeIds.Contains(map.MapTypeId))
                            {
                                add = true;
                            }

                            // The | binds tighter than &&, so this reads as not-yet-added and
                            // not-fully-covered and (bought after 2017 or paidMaps).
                            if (!add && !fullCoverageMapTypeIds.Contains(map.MapTypeId) && map.Purchased > new DateTime(2017, 1, 1) | paidMaps)
                            {
                                add = true;
                            }
                        }
                        else
                        {
                            add = true;
                        }

                        // The ProductName-MapName key removes duplicates; when two maps share the
                        // key, only the first one in the list is stored.
                        if (add && !added.Contains(map.ProductName + "-" + map.MapName))
                        {
                            var polyBytes = new MyMapsBytes { UserId = userId, Expires = DateTime.Now };
                            // The map's polygon bytes are parsed and rewritten as Coverage bytes,
                            // so each MyMapsDb carries its own footprint for the coverage merge
                            // below.
                            var mm = new MyMapsDb
                            {
                                Id = map.Id,
                                Coverage = new OMN3.macOS.Map.Coverage(wgs84Utils.BytesToPolygons(map.Polygons)).ToBytes(),
                                MapId = map.Id,
                                mapName = map.MapName,
                                ProductName = map.ProductName,
                                MapTypeId = map.MapTypeId,
                                PermissionToDownloadMap = addDownload,
                                Expires = DateTime.Now,
                                MyMapsBytes = polyBytes.Save()
                            };
                            mm.PermissionToDownloadMap = true;

                            if (mm != null)
                            {
                                myMaps.Add(mm);
                                added.Add(map.ProductName + "-" + map.MapName);
                            }
                        }
                    }

                    await SaveMyMapsLockedAsync(myMaps);
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(ex);
                }

                // One coverage record is built for each known map type id, using either the map
                // type's full footprint or the union of the user's maps of that type.
                var mapTypeIds = await GetMapTypeIdsLockedAsync();

                List<int> mtis = mapTypeIds;
                var myCoverages = new List<MyCoverageDb>();
                foreach (var mapTypeId in mtis)
                {
                    var fullCoverage = fullCoverageMapTypeIds.Contains(mapTypeId);

                    Coverage cov = null;
                    // For a fully covered type, the map type's own Coverage polygons are used; if
                    // the type or its coverage bytes are missing, no record is written for that
                    // id.
                    if (fullCoverage)
                    {
                        var mapType = await GetMapTypeLockedAsync(mapTypeId);
                        var mpTp = mapType;
                        var polys = mpTp?.Coverage == null ? null : wgs84Utils.BytesToPolygons(mpTp.Coverage);

                        if (polys == null) continue;
                        cov = new Coverage(polys);
                    }
                    else
                    {
                        // For a type that is not fully covered, the polygons of every kept map
                        // with that MapTypeId are merged. For example, two maps of type 5 give one
                        // coverage that holds both polygon sets, and no maps gives an empty
                        // coverage that is still saved.
                        var maps = from x
                            in myMaps
                                   where x.MapTypeId == mapTypeId
                                   select x;

                        var polys = new List<wgs84Polygon>();
                        foreach (var map in maps)
                        {
                            var p = wgs84Utils.BytesToPolygons(map.Coverage);
                            polys.AddRange(p);
                        }
                        cov = new Coverage(polys);
                    }

                var cb = new MyCoverageBytes
                {
                    UserId = (int)StaticSettings.UserId,
                    FullCoverage = fullCoverage,
                    Coverage = cov
                };

                var mc = new MyCoverageDb
                {
                    Id = mapTypeId,
                    MyCoverageBytes = cb.Save()
                };
                myCoverages.Add(mc);
                }

                await SaveMyCoveragesLockedAsync(myCoverages);

                // The IMyMapsService is reset only after both saves have finished, so it sees the
                // rebuilt tables.
                Startup.ServiceProvider.GetService<IMyMapsService>().Reset();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Reads the user's maps under the lock after making sure the local store exists.
        /// </summary>
        public async Task<List<OMN3Map>> GetUserMapsAsync(int userId)
        {
            await TakeLockAsync();

            try
            {
                LoggingHelper.TrackEvent();
                await CheckInitilisedLockedAsync();
                var userMapsJoinDb = await GetUserMapsLockedAsync(userId);
                return userMapsJoinDb;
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
        /// The settings are saved after the lock is released and only when the login check did not
        /// throw, so an updated UserId is persisted.
        /// </summary>
        public async Task<bool> MobileUserIsLoggedInAsync()
        {
            await TakeLockAsync();

            bool ret;
            try
            {
                ret = await MobileUserIsLoggedInLockedAsync();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }
            await StaticSettings.SaveAsync();
            return ret;

        }

        /// <summary>
        /// Calls the "Auth" API by GET with the stored email and password. On success it sets the
        /// global user id and logged-in flag, then installs a MobileServiceUser with the returned
        /// token as CurrentUser.
        /// </summary>
        private async Task<bool> MobileUserIsLoggedInLockedAsync()
        {
            var cred = StaticSettings.Credentials;
            LoginResult li;
            try
            {
                li = await InvokeApiAsyncNoCheck<LoginResult>("Auth",
                    System.Net.Http.HttpMethod.Get,
                    new Dictionary<string, string>
                    {
                    { "email", cred.Email },
                    { "password", cred.Password }
                    });
                StaticSettings.UserId = li.UserId;
                Analytics.TrackEvent("DatabaseService->MobileUserIsLoggedIn : UserId = " + StaticSettings.UserId);
                StaticDataNew.LoggedIn = true;
            }
            catch (Exception)
            {
                return false;
            }
            var mu = new MobileServiceUser(li.UserId.ToString())
            {
                MobileServiceAuthenticationToken = li.Token
            };
            CurrentUser = mu;
            return true;
        }

        public async Task<bool> LoginIfNotLoggedInAsync()
        {
            await TakeLockAsync();

            try
            {
                var ret = await LoginIfNotLoggedInLockedAsync();
                return ret;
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
        /// Once CurrentUser is set, this returns true without a network call; otherwise it falls
        /// through to the full credential check.
        /// </summary>
        private async Task<bool> LoginIfNotLoggedInLockedAsync()
        {
            try
            {
                if (CurrentUser != null) return true;
                var loggedIn = await MobileUserIsLoggedInLockedAsync();
                return loggedIn;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Asks the "DownloadUrls" API for the given map type. A failure of that call is logged and
        /// gives null, while errors from the lock or login are rethrown.
        /// </summary>
        public async Task<Urls> GetDownloadUrlsAsync(int mapTypeId)
        {
            await TakeLockAsync();
            try
            {
                // The login result is not checked, so the URL request is made whether or not
                // sign-in succeeded.
                await LoginIfNotLoggedInLockedAsync();

                try
                {
                    return await InvokeApiAsyncNoCheck<Urls>("DownloadUrls",
                    System.Net.Http.HttpMethod.Get,
                    new Dictionary<string, string>
                    {
                        { "mapTypeId", mapTypeId.ToString() }
                    });
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(ex);
                    return null;
                }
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
        /// Registers the stored credentials through "AuthAccountCreate" without taking the lock.
        /// The returned id becomes the global UserId only when the call succeeds, and failures
        /// return false.
        /// </summary>
        public async Task<bool> CreateAccountAsync()
        {
            int id;
            try
            {
                id = await InvokeApiAsyncNoCheck<int>("AuthAccountCreate",
                System.Net.Http.HttpMethod.Get,
                new Dictionary<string, string>
                {
                    { "email", StaticSettings.Credentials.Email },
                    { "password", StaticSettings.Credentials.Password }
                });
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
                return false;
            }
            StaticSettings.UserId = id;
            Analytics.TrackEvent("DatabaseService->CreateAccount : UserId = " + StaticSettings.UserId);
            StaticDataNew.LoggedIn = true;
            return true;
        }

        /// <summary>
        /// Builds the SQLite store and registers every table type with the sync context on first
        /// use; once IsInitialized is true, later calls do nothing.
        /// </summary>
        private async Task CheckInitilisedLockedAsync()
        {
            if (!SyncContext.IsInitialized)
            {
                var dbFilePath = await DatabaseFullPathNameAsync();
                // Create MobileServiceSQLiteStore with name of database
                var store = new MobileServiceSQLiteStore(dbFilePath);

                // Define table and create table in database
                store.DefineTable<CartographerDb>();
                store.DefineTable<OMN3MapType>();
                store.DefineTable<OMN3Map>();
                store.DefineTable<OMN3Subs>();
                store.DefineTable<SesDb>();
                store.DefineTable<WebLinks>();
                store.DefineTable<GazetteerDb>();
                store.DefineTable<GpxDb>();
                store.DefineTable<EstimatedTimeDb>();
                store.DefineTable<StyleLineDb>();
                store.DefineTable<StyleWpDb>();
                store.DefineTable<IconDb>();

                // The SyncHandler is passed to the sync context together with the store, so it
                // takes part in every later push.
                var handler = new SyncHandler();

                await SyncContext.InitializeAsync(store, handler);
            }
        }

        /// <summary>
        /// Reports only whether the database file exists at the computed path; the store is not
        /// opened.
        /// </summary>
        public async Task<bool> DatabaseFileExistsAsync()
        {
            await TakeLockAsync();

            try
            {
                var path = await DatabaseFullPathNameAsync();
                return File.Exists(path);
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
        /// The database always lives as OMN3.db3 inside the app settings' DataDirectory.
        /// </summary>
        private async Task<string> DatabaseFullPathNameAsync()
        {
            await Task.Delay(1);
            var appSettings = Startup.ServiceProvider.GetService<IAppSettings>();
            var dbName = "OMN3.db3";
            var dbFile = Path.Combine(appSettings.DataDirectory, dbName);
            return dbFile;
        }

        /// <summary>
        /// Deleting happens only if the file exists. The client is disposed and the logged-in flag
        /// cleared first, and a failure there is logged so that the file delete still runs.
        /// </summary>
        public async Task DeleteDatabaseAsync()
        {
            await TakeLockAsync();

            try
            {
                var path = await DatabaseFullPathNameAsync();
                if (File.Exists(path))
                {
                    try
                    {
                        Dispose(); //Close connection to DB
                        StaticDataNew.LoggedIn = false;
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(ex);
                    }
                    GC.Collect();
                    ServiceSupport.FileAccessControl.ReplacingFile(path); //Close the local tables' connection too
                    File.Delete(path);
                }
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
        /// This id is matched against subscription UserId, both to mark paid subscriptions and to
        /// pull the shared standard subscriptions.
        /// </summary>
        public long StandardMapSubscriptionId()
        {
            return 157730;
        }

        /// <summary>
        /// User ids below 2 skip the pull. Otherwise it reports 65% progress and does an
        /// incremental pull of the user's GPX rows under the query id "Gpx". Errors are logged, not
        /// rethrown.
        /// </summary>
        private async Task SyncGPXFilesLockedAsync(bool aSilent, long userId)
        {
            if (userId < 2) return;

            try
            {
                Notify(aSilent, (double)0.65, "Synching GPX files. This may take a few moments depending on how many files you have.");
                var itemsTable = GetSyncTable<GpxDb>();

                await itemsTable.PullAsync("Gpx", itemsTable.Where(u => u.UserId == userId));
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Empties the local session table without pulling anything back; errors are logged only.
        /// </summary>
        private async Task SyncSessionsLockedAsync()
        {
            try
            {
                var itemsTable = GetSyncTable<SesDb>();
                await itemsTable.PurgeAsync();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Signs in and initialises the store before syncing. Any error is logged and swallowed, so
        /// callers cannot tell whether the sync failed.
        /// </summary>
        public async Task SyncSubscriptionsAsync()
        {
            await TakeLockAsync();

            try
            {
                await LoginIfNotLoggedInLockedAsync();
                await CheckInitilisedLockedAsync();
                await SyncSubscriptionsLockedAsync();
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
        /// Pending local changes are pushed first, because purging a table with queued operations
        /// fails. The subscriptions table is then emptied and fully pulled again for the current
        /// user plus the standard subscription.
        /// </summary>
        private async Task SyncSubscriptionsLockedAsync()
        {
            try
            {
                await SyncContext.PushAsync();
                if (StaticSettings.UserId > 1)
                {
                    var OMN3SubsDb = GetSyncTable<OMN3Subs>();
                    await OMN3SubsDb.PurgeAsync();
                    // A null query id makes this a full pull with no incremental tracking, which
                    // suits a table that was just purged.
                    await OMN3SubsDb.PullAsync(null, OMN3SubsDb.Where(u =>
                            u.UserId == StaticSettings.UserId ||
                            u.UserId == StandardMapSubscriptionId()
                        ));
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Runs the style sync under the lock after sign-in and store initialisation, logging
        /// rather than rethrowing errors.
        /// </summary>
        public async Task SyncStylesAsync(bool aSilent, long userId)
        {
            await TakeLockAsync();

            try
            {
                await LoginIfNotLoggedInLockedAsync();
                await CheckInitilisedLockedAsync();
                await SyncStylesLockedAsync(aSilent, userId);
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
        /// Skips styles for user ids below 2; line styles are synced before waypoint styles.
        /// </summary>
        private async Task SyncStylesLockedAsync(bool aSilent, long userId)
        {
            if (userId < 2) return;
            await SyncLineStylesLockedAsync(aSilent);
            await SyncWpStylesLockedAsync(aSilent);
        }

        /// <summary>
        /// GPX changes are reloaded after the lock is released, and this happens even when the
        /// line-style sync failed, since that error is only logged.
        /// </summary>
        public async Task SyncLineStylesAsync(bool aSilent)
        {
            await TakeLockAsync();

            try
            {
                await LoginIfNotLoggedInLockedAsync();
                await CheckInitilisedLockedAsync();
                await SyncLineStylesLockedAsync(aSilent);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }
            finally
            {
                ReleaseLock();
            }

            await GPXManager.LoadChangesAsync();
        }

        /// <summary>
        /// Pushes pending changes, reports 85% progress, then pulls only the current user's line
        /// styles.
        /// </summary>
        private async Task SyncLineStylesLockedAsync(bool aSilent)
        {
            try
            {
                await SyncContext.PushAsync();
                Notify(aSilent, (double)0.85, "Synching Line Styles");
                var syncTable = GetSyncTable<StyleLineDb>();
                // The query id includes StaticSettings.GUID, so the incremental sync position is
                // kept per install, not shared.
                await syncTable.PullAsync("LineStyle" + StaticSettings.GUID, syncTable.Where(u => u.UserId == StaticSettings.UserId));
                // Duplicate line styles are removed after each pull, so the table holds no
                // duplicates once this method returns.
                await RemoveStyleLineDuplicatesLockedAsync();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }
        }
    }
}
