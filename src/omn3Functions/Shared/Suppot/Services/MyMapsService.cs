using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using OMN3;
using OMN3.macOS.Map;
using OMN3Core.Interfaces;
using OMN3Core.Maps.MyMaps;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Essentials;
using Map = OMN3Core.Map.Map;

namespace omn3Functions.Shared.Suppot.Services
{
    /// <summary>
    /// The maps the user has (from the database), grouped into products for Manage Maps, and the
    /// actions waiting on them. Waiting actions are kept in the preferences, so they carry on
    /// after a restart.
    /// </summary>
    public class MyMapsService : IMyMapsService
    {
        private const string StatusesKey = "MyMapsStatuses";

        /// <summary>
        /// One permit, awaited rather than lock, because loading and status calls await while
        /// holding it. It is not reentrant: a method holding it must not call one that takes it,
        /// hence the mapServiceLocked flags.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private List<Map> _products;

        public Coverage SelectedMapCoverage { get; set; }

        /// <summary>
        /// Every map, not the products.
        /// </summary>
        private IEnumerable<Map> AllMaps => _products?.SelectMany(x => x.Maps) ?? Enumerable.Empty<Map>();

        private static bool IsPending(DownloadStatus status)
        {
            return status == DownloadStatus.PendingDownload || status == DownloadStatus.PendingUpdate ||
                   status == DownloadStatus.PendingVerify || status == DownloadStatus.PendingRemove;
        }

        private static bool IsRunning(DownloadStatus status)
        {
            return status == DownloadStatus.Downloading || status == DownloadStatus.Updating ||
                   status == DownloadStatus.Verifying || status == DownloadStatus.Removing ||
                   status == DownloadStatus.Cancelling;
        }

        /// <summary>
        /// A product stands for its maps; a map for itself.
        /// </summary>
        private static IEnumerable<Map> MapsOf(Map map)
        {
            return map.IsProduct ? map.Maps : new[] { map };
        }

        #region Loading

        public bool IsServiceLoaded()
        {
            return _products != null;
        }

        private async Task LoadAsync()
        {
            // Loads once; Reset sets _products back to null so the next call reads the database
            // again.
            if (_products != null) return;

            // A null result from the database is read as no maps.
            var myMaps = await Startup.ServiceProvider.GetService<IDatabaseService>().GetMyMapsAsync() ?? new List<OMN3Core.DataObject.MyMapsDb>();
            var statuses = LoadStatuses();

            _products = myMaps
                .GroupBy(x => x.ProductName ?? "")
                .OrderBy(x => x.Key)
                .Select(g => new Map(g.Key, g.OrderBy(x => x.mapName).Select(x =>
                {
                    var map = new Map(x);
                    // A waiting action is taken up again; one that was running starts over.
                    if (statuses.TryGetValue(map.MapId, out var status))
                        map.DownloadStatus = status;
                    return map;
                }).ToList()))
                .ToList();
        }

        public void Reset()
        {
            _products = null;
            SelectedMapCoverage = null;
        }

        public async Task<ObservableCollection<Map>> VisibleMaps()
        {
            await _lock.WaitAsync();
            try
            {
                await LoadAsync();

                var visible = new ObservableCollection<Map>();
                foreach (var product in _products)
                {
                    await product.SetStatusInformationAsync();
                    visible.Add(product);
                    // A collapsed product's maps are left out and their status is not refreshed;
                    // ExpandCollapseItemAsync does that when they are shown.
                    if (!product.IsExpanded) continue;

                    foreach (var map in product.Maps)
                    {
                        await map.SetStatusInformationAsync();
                        visible.Add(map);
                    }
                }

                return visible;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// The product's maps are shown or hidden with it; their status is worked out on showing.
        /// </summary>
        public async Task ExpandCollapseItemAsync(Map product)
        {
            try
            {
                // IsExpanded is read as the state after the toggle: collapsing, or a plain map,
                // needs no work. No lock is taken here.
                if (!product.IsProduct || !product.IsExpanded) return;

                foreach (var map in product.Maps)
                    await map.SetStatusInformationAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task<Map> GetProductMapAsync(Map map)
        {
            await _lock.WaitAsync();
            try
            {
                await LoadAsync();
                // A map found in no product gives null.
                return map.IsProduct ? map : _products.FirstOrDefault(x => x.Maps.Contains(map));
            }
            finally
            {
                _lock.Release();
            }
        }

        #endregion

        #region Status

        /// <summary>
        /// Installed when all of the map's files are on disk, Partial when some are, Downloadable
        /// when none are, UnKnown when the map index names none (no index yet, or an empty
        /// coverage). A product has the status its maps share, else Partial.
        /// </summary>
        public async Task<MapStatus> ProductStatusAsync(Map map, bool mapServiceLocked = false)
        {
            try
            {
                if (map.IsProduct)
                {
                    var statuses = new List<MapStatus>();
                    foreach (var child in map.Maps)
                        statuses.Add(await ProductStatusAsync(child, mapServiceLocked));

                    // UnKnown maps do not count. Installed, Installed, UnKnown gives Installed;
                    // Installed and Downloadable give Partial; only UnKnown, or no maps, gives
                    // UnKnown.
                    var known = statuses.Where(x => x != MapStatus.UnKnown).Distinct().ToList();
                    map.MapStatus = known.Count == 0 ? MapStatus.UnKnown : known.Count == 1 ? known[0] : MapStatus.Partial;
                    return map.MapStatus;
                }

                var (onDisk, all) = await map.FilesOnDiskAsync();
                // all == 0 is tested first, or a map with no listed files would pass onDisk == all
                // as Installed.
                map.MapStatus = all == 0 ? MapStatus.UnKnown
                    : onDisk == all ? MapStatus.Installed
                    : onDisk == 0 ? MapStatus.Downloadable
                    : MapStatus.Partial;
                return map.MapStatus;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task SetProductDownloadStatusAsync(Map map, bool mapServiceLocked = false)
        {
            try
            {
                // With the lock held by the caller, _products is read directly, since
                // GetProductMapAsync would wait for that same lock and never return.
                var product = map.IsProduct ? map : mapServiceLocked ? _products?.FirstOrDefault(x => x.Maps.Contains(map)) : await GetProductMapAsync(map);
                if (product == null) return;

                // The product shows what its maps share, else the action running or waiting.
                var statuses = product.Maps.Select(x => x.DownloadStatus).Distinct().ToList();
                // Downloading, PendingDownload and NoAction give Downloading; PendingRemove and
                // NoAction give PendingRemove; with several statuses and none running or waiting,
                // the enum's default value is taken.
                if (statuses.Count == 1)
                    product.DownloadStatus = statuses[0];
                else if (statuses.Any(IsRunning))
                    product.DownloadStatus = statuses.First(IsRunning);
                else
                    product.DownloadStatus = statuses.FirstOrDefault(IsPending);
                await product.SetStatusInformationAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task SaveMapStatusesAsync()
        {
            await _lock.WaitAsync();
            try
            {
                // Only waiting actions are saved, not running ones. ToDictionary throws if two
                // maps share a MapId.
                var statuses = AllMaps.Where(x => IsPending(x.DownloadStatus))
                    .ToDictionary(x => x.MapId, x => x.DownloadStatus);
                Preferences.Set(StatusesKey, JsonConvert.SerializeObject(statuses));
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
            finally
            {
                _lock.Release();
            }
        }

        public void RemoveStatuses()
        {
            try
            {
                // An empty string reads back in LoadStatuses as no saved actions.
                Preferences.Set(StatusesKey, "");
                foreach (var map in AllMaps.Where(x => IsPending(x.DownloadStatus)))
                    map.DownloadStatus = DownloadStatus.NoAction;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private static Dictionary<string, DownloadStatus> LoadStatuses()
        {
            var json = Preferences.Get(StatusesKey, "");
            if (string.IsNullOrEmpty(json)) return new Dictionary<string, DownloadStatus>();
            // The JSON text null deserialises to null and is read as no actions; malformed text
            // throws.
            return JsonConvert.DeserializeObject<Dictionary<string, DownloadStatus>>(json) ?? new Dictionary<string, DownloadStatus>();
        }

        public async Task<List<Coverage>> InstalledCoverages(int mapTypeId, string excludeMapTypeId = "")
        {
            await _lock.WaitAsync();
            try
            {
                await LoadAsync();
                var result = new List<Coverage>();
                // Maps waiting for or in removal are not kept.
                foreach (var map in AllMaps.Where(x => x.MapTypeId == mapTypeId && x.MapId != excludeMapTypeId &&
                                                       x.DownloadStatus != DownloadStatus.PendingRemove && x.DownloadStatus != DownloadStatus.Removing))
                {
                    // The lock is held here, so the status call is told so.
                    var status = await ProductStatusAsync(map, true);
                    // A partly installed map counts, and its coverage is included.
                    if (status == MapStatus.Installed || status == MapStatus.Partial)
                        result.Add(await map.GetCoverageAsync());
                }

                return result;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
            finally
            {
                _lock.Release();
            }
        }

        #endregion

        #region Queue

        /// <summary>
        /// These queue queries take no lock and do not load: before the first load they find no
        /// maps.
        /// </summary>
        public Map GetMapToProcess()
        {
            return AllMaps.FirstOrDefault(x => IsPending(x.DownloadStatus));
        }

        public bool IsProcessing()
        {
            return AllMaps.Any(x => IsRunning(x.DownloadStatus));
        }

        public bool HasProcessingToDo()
        {
            return AllMaps.Any(x => IsPending(x.DownloadStatus) || IsRunning(x.DownloadStatus));
        }

        public Task<bool> IsDownloadingAsync()
        {
            return Task.FromResult(AllMaps.Any(x => x.DownloadStatus == DownloadStatus.Downloading || x.DownloadStatus == DownloadStatus.Updating));
        }

        public Task<Map> GetMapForDownloadAsync()
        {
            return Task.FromResult(AllMaps.FirstOrDefault(x => x.DownloadStatus == DownloadStatus.PendingDownload || x.DownloadStatus == DownloadStatus.PendingUpdate));
        }

        public Task<Map> GetMapBeingDownloadedAsync()
        {
            return Task.FromResult(AllMaps.FirstOrDefault(x => IsRunning(x.DownloadStatus)));
        }

        public Task DownloadAsync(Map map) => QueueAsync(map, DownloadStatus.PendingDownload);

        public Task UpdateAsync(Map map) => QueueAsync(map, DownloadStatus.PendingUpdate);

        public Task VerifyAsync(Map map) => QueueAsync(map, DownloadStatus.PendingVerify);

        public Task RemoveAsync(Map map) => QueueAsync(map, DownloadStatus.PendingRemove);

        private async Task QueueAsync(Map map, DownloadStatus status)
        {
            try
            {
                // Only maps with no action take the new one; a map already waiting or running
                // keeps its own, so removing a product does not interrupt a map being downloaded.
                foreach (var m in MapsOf(map).Where(x => x.DownloadStatus == DownloadStatus.NoAction))
                    m.DownloadStatus = status;

                // Neither call may run with the lock held: both can take it.
                await SetProductDownloadStatusAsync(map);
                await SaveMapStatusesAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Waiting actions are dropped; a running one stops after the file in hand.
        /// </summary>
        public async Task CancelAllDownloadsAsync(Map map = null)
        {
            try
            {
                var maps = map == null ? AllMaps.ToList() : MapsOf(map).ToList();
                foreach (var m in maps)
                {
                    if (IsPending(m.DownloadStatus))
                    {
                        m.DownloadStatus = DownloadStatus.NoAction;
                    }
                    else if (IsRunning(m.DownloadStatus))
                    {
                        // Cancelling counts as running, so IsProcessing stays true until the map
                        // leaves that state; it is also not saved.
                        m.DownloadStatus = DownloadStatus.Cancelling;
                        m.Cancel();
                    }
                }

                // With no map given, product statuses are not recomputed here.
                if (map != null) await SetProductDownloadStatusAsync(map);
                await SaveMapStatusesAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        #endregion

        #region Checks

        public async Task<bool> CanDownloadAsync(Map map)
        {
            var maps = MapsOf(map).ToList();
            // At least one map must have permission and no action waiting or running.
            if (!maps.Any(x => x.PermissionToDownloadMap && x.DownloadStatus == DownloadStatus.NoAction)) return false;
            var status = await ProductStatusAsync(map);
            return status == MapStatus.Downloadable || status == MapStatus.Partial;
        }

        public async Task<bool> CanRemoveAsync(Map map)
        {
            if (!MapsOf(map).Any(x => x.DownloadStatus == DownloadStatus.NoAction)) return false;
            var status = await ProductStatusAsync(map);
            return status == MapStatus.Installed || status == MapStatus.Partial;
        }

        public Task<bool> CanCancelAsync(Map map)
        {
            return Task.FromResult(MapsOf(map).Any(x => IsPending(x.DownloadStatus) || IsRunning(x.DownloadStatus)));
        }

        /// <summary>
        /// An installed map can be updated when the map index has a newer version of one of its
        /// files than the one on disk.
        /// </summary>
        public async Task<bool> CanUpdateAsync(Map map)
        {
            try
            {
                var tileIO = Startup.ServiceProvider.GetService<ITileIOService>();
                foreach (var m in MapsOf(map).Where(x => x.DownloadStatus == DownloadStatus.NoAction))
                {
                    // The index is loaded per map, by its MapTypeId.
                    var index = await tileIO.LoadMapIndexAsync(m.MapTypeId);
                    foreach (var file in await m.FileNamesAsync())
                    {
                        var localVersion = await tileIO.MaxVersion(file);
                        // A negative local version is skipped; one file older than the index's
                        // Item2 is enough.
                        if (localVersion >= 0 && localVersion < index[file].Item2) return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        #endregion
    }
}
