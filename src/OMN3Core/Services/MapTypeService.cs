/*
 * Caches per-map-type metadata fetched through IDatabaseService, which is resolved from
 * Startup.ServiceProvider, and exposes it as async accessors. Two caches are kept: _mapTypes holds
 * OMN3MapType records loaded on first request by GetMapTypeAsync, and these feed the name, scale,
 * zoom, datum, coverage and metre calculations. _mapTypeData holds the download-url set, loaded by
 * LoadMapTypeDataAsync under two nested locks: the instance AsyncLock held by the Files, Tiles and
 * MaxProcessed accessors, and a static SemaphoreSlim taken inside the loader. Init must run before
 * MapTypeIds is read. Reset rebuilds that lazy and drops the record cache but keeps the url cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using OMN2.Grids.GPs;
using OMN3;
using OMN3.Map;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3Core.Services
{
    public class MapTypeService : IMapTypeService
    {
        /// <summary>
        /// Null until Init runs. AsyncLazy runs GetData on the first await and hands every awaiter
        /// the same task. GetData takes _mutex, and AsyncLock is not reentrant, so don't await this
        /// while holding _mutex.
        /// </summary>
        public AsyncLazy<List<int>> MapTypeIds { get; private set; }

        public MapTypeService()
        {
        }

        /// <summary>
        /// Each call replaces the lazy, so the next await queries the ids again. Building an
        /// AsyncLazy does not run its factory, so this catch only covers construction; database
        /// errors surface when MapTypeIds is awaited.
        /// </summary>
        public void Init()
        {
            try
            {
                MapTypeIds = new AsyncLazy<List<int>>(async () =>
                {
                    var result = await GetData();
                    return result;
                });
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Keyed by map type id. An entry is added only when the database returns a url record, and
        /// none is ever removed, not even by Reset.
        /// </summary>
        private readonly ConcurrentDictionary<int, MapTypeData> _mapTypeData =
            new ConcurrentDictionary<int, MapTypeData>();

        /// <summary>
        /// Holds a copy of the fields of the download-url record for one map type.
        /// </summary>
        private class MapTypeData
        {
            public string Files1 { get; set; }

            public string Files2 { get; set; }

            public string Tiles1 { get; set; }

            public string Tiles2 { get; set; }

            public int MaxProcessed { get; set; }
        }


        /// <summary>
        /// The lookup, load and second lookup all run under _mutex, so only one caller loads a
        /// missing id. The second lookup is needed because the loader returns without adding
        /// anything when no url record exists; the code then falls through to "". Exceptions are
        /// logged and swallowed, so callers also get "" on failure.
        /// </summary>
        public async Task<string> Files1Async(int mapTypeId)
        {
            try
            {
                using (await _mutex.LockAsync())
                {
                    if (_mapTypeData.ContainsKey(mapTypeId)) return _mapTypeData[mapTypeId].Files1;

                    await LoadMapTypeDataAsync(mapTypeId);
                    if (_mapTypeData.ContainsKey(mapTypeId)) return _mapTypeData[mapTypeId].Files1;
                }
            }
            catch (Exception ex)
            {
                ex.LogException();
            }

            return "";
        }

        /// <summary>
        /// Follows the same check, load and recheck pattern as Files1Async, returning Files2 or "".
        /// </summary>
        public async Task<string> Files2Async(int mapTypeId)
        {
            try
            {
                using (await _mutex.LockAsync())
                {
                    if (_mapTypeData.ContainsKey(mapTypeId)) return _mapTypeData[mapTypeId].Files2;

                    await LoadMapTypeDataAsync(mapTypeId);
                    if (_mapTypeData.ContainsKey(mapTypeId)) return _mapTypeData[mapTypeId].Files2;
                }
            }
            catch (Exception ex)
            {
                ex.LogException();
            }

            return "";
        }

        /// <summary>
        /// Follows the same pattern, returning Tiles1 or "" when there is no record or a failure.
        /// </summary>
        public async Task<string> Tiles1Async(int mapTypeId)
        {
            try
            {
                using (await _mutex.LockAsync())
                {
                    if (_mapTypeData?.ContainsKey(mapTypeId) ?? false) return _mapTypeData[mapTypeId].Tiles1;

                    await LoadMapTypeDataAsync(mapTypeId);
                    if (_mapTypeData?.ContainsKey(mapTypeId) ?? false) return _mapTypeData[mapTypeId].Tiles1;
                }
            }
            catch (Exception ex)
            {
                ex.LogException();
            }

            return "";
        }

        /// <summary>
        /// Follows the same pattern, returning Tiles2 or "".
        /// </summary>
        public async Task<string> Tiles2Async(int mapTypeId)
        {
            try
            {
                using (await _mutex.LockAsync())
                {
                    if (_mapTypeData.ContainsKey(mapTypeId)) return _mapTypeData[mapTypeId].Tiles2;

                    await LoadMapTypeDataAsync(mapTypeId);
                    if (_mapTypeData.ContainsKey(mapTypeId)) return _mapTypeData[mapTypeId].Tiles2;
                }
            }
            catch (Exception ex)
            {
                ex.LogException();
            }

            return "";
        }

        /// <summary>
        /// Returns -1, not 0, when no url record exists or loading fails, so a stored 0 can be told
        /// apart from a missing record.
        /// </summary>
        public async Task<int> MaxProcessedAsync(int mapTypeId)
        {
            try
            {
                using (await _mutex.LockAsync())
                {
                    if (_mapTypeData.ContainsKey(mapTypeId)) return _mapTypeData[mapTypeId].MaxProcessed;

                    await LoadMapTypeDataAsync(mapTypeId);
                    if (_mapTypeData.ContainsKey(mapTypeId)) return _mapTypeData[mapTypeId].MaxProcessed;
                }
            }
            catch (Exception ex)
            {
                ex.LogException();
            }

            return -1;
        }

        /// <summary>
        /// Nulling _mapTypes makes the next GetMapTypeAsync build a new dictionary and reload from
        /// the database. _mapTypeData is left intact, so url values survive a reset.
        /// </summary>
        public void Reset()
        {
            Init();
            _mapTypes = null;
        }

        /// <summary>
        /// Returns null for an unknown id, because uncached misses come back as null records.
        /// </summary>
        public async Task<string> ShortNameAsync(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                return mapType?.ShortName;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// There is no null check here: an unknown id throws a NullReferenceException, which is
        /// logged and rethrown.
        /// </summary>
        public async Task<int> CartographerAsync(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                return mapType.Cartographer;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// As with Cartographer, an unknown id throws, and the exception is logged and rethrown.
        /// </summary>
        public async Task<float> ScaleAsync(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                return mapType.Scale;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task<string> FullNameAsync(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                return mapType?.FullName;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Queries the database by full name on every call and bypasses _mapTypes. Returns -1 when
        /// no map type matches.
        /// </summary>
        public async Task<int> GetMapTypeIdAsync(string fullName)
        {
            try
            {
                var databaseService = Startup.ServiceProvider.GetService<IDatabaseService>();
                var mapType = new OMN3MapType();
                mapType = await databaseService.GetMapTypeAsync(fullName);
                if (mapType == null) return -1;
                return mapType.MapTypeId;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Returns 0 when the record is unknown.
        /// </summary>
        public async Task<int> MapTypeCountryId(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                return mapType?.CountryId ?? 0;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Decodes the Coverage bytes on every call. Returns null when either the record or its
        /// coverage is missing.
        /// </summary>
        public async Task<List<wgs84Polygon>> Polygons(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                return mapType?.Coverage == null ? null : wgs84Utils.BytesToPolygons(mapType.Coverage);
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// There are no null guards here. An unknown id throws at mapType.Coverage, and that or any
        /// decoding failure is logged and yields null instead of propagating.
        /// </summary>
        public async Task<OMN3.macOS.Map.Coverage> Coverage(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                var polygons = wgs84Utils.BytesToPolygons(mapType.Coverage);
                var coverage = new OMN3.macOS.Map.Coverage(polygons);
                return coverage;
            }
            catch (Exception ex)
            {
                ex.LogException();
            }

            return null;
        }

        /// <summary>
        /// Returns -1 when the record is unknown.
        /// </summary>
        public async Task<int> MaxZoomAsync(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                return mapType?.MaxLevelOfDetail ?? -1;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Falls back to WGS84 when the record is unknown.
        /// </summary>
        public async Task<GPDatum> GPDatumAsync(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                return mapType?.MapDatum ?? GPDatum.WGS84;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// True only when SourceTilesY is positive. Both an unknown id and a value of 0 give false.
        /// </summary>
        public async Task<bool> ReverseYAxisAsync(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                return (mapType?.SourceTilesY ?? 0) > 0;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task<int> TilesYAsync(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                return mapType?.SourceTilesY ?? -1;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Multiplies the source tile count by metres per pixel and by 256 pixels per tile. For
        /// example, 40 tiles at 2.5 m/px gives 40 × 2.5 × 256 = 25600.
        /// </summary>
        public async Task<float> MetresYAsync(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                if (mapType == null)
                    return -1;
                return mapType.SourceTilesY * mapType.MetresPerPixel * 256;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Returns the stored resolution unscaled, or -1 when the record is unknown.
        /// </summary>
        public async Task<float> MetresPerPixel(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                if (mapType == null)
                    return -1;
                return mapType.MetresPerPixel;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Each level below MaxLevelOfDetail doubles the tile's ground size. For example, with max
        /// 18, level 15 and 1.5 m/px: exp 3 gives 2^3 = 8, so 1.5 × 8 × 256 = 3072. A level above
        /// the maximum gives a negative exponent and a smaller tile.
        /// </summary>
        public async Task<float> MetresPerTileAsync(int mapTypeId, int levelOfDetail)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                if (mapType == null)
                    return -1;
                var exp = mapType.MaxLevelOfDetail - levelOfDetail;
                var e = Math.Pow(2, exp);
                return mapType.MetresPerPixel * (float) e * 256;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Serves as the factory behind MapTypeIds. Holding _mutex keeps the id query from
        /// overlapping url loads on this instance. A failure is logged by both catches before it
        /// reaches whoever awaits MapTypeIds.
        /// </summary>
        private async Task<List<int>> GetData()
        {
            try
            {
                using (await _mutex.LockAsync())
                {
                    try
                    {
                        var databaseService = Startup.ServiceProvider.GetService<IDatabaseService>();
                        var mapTypeIds = await databaseService.GetMapTypeIdsAsync();
                        return mapTypeIds;
                    }
                    catch (Exception ex)
                    {
                        throw ex.LogException();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Per-instance lock. It serializes the url accessors and GetData.
        /// </summary>
        private readonly AsyncLock _mutex = new AsyncLock();

        /// <summary>
        /// Static, so url loads are serialized across every MapTypeService instance, one at a time.
        /// </summary>
        private static readonly SemaphoreSlim _downloadUrls = new SemaphoreSlim(1, 1);


        /// <summary>
        /// Null until the first GetMapTypeAsync call, and set back to null by Reset. No lock guards
        /// it.
        /// </summary>
        private ConcurrentDictionary<int, OMN3MapType> _mapTypes;

        /// <summary>
        /// Runs without a lock, so two callers asking for the same uncached id may both query the
        /// database; TryAdd keeps whichever finishes first. Null results are not cached, so an
        /// unknown id hits the database on every call.
        /// </summary>
        private async Task<OMN3MapType> GetMapTypeAsync(int mapTypeId)
        {
            try
            {
                // Recreates the dictionary after Reset has set it to null.
                if (_mapTypes == null) _mapTypes = new ConcurrentDictionary<int, OMN3MapType>();

                if (_mapTypes.TryGetValue(mapTypeId, out var mapType)) return mapType;

                var databaseService = Startup.ServiceProvider.GetService<IDatabaseService>();
                var mapTypes = new OMN3MapType();
                mapTypes = await databaseService.GetMapTypeAsync(mapTypeId);
                if (mapTypes == null) return null;
                _mapTypes.TryAdd(mapTypeId, mapTypes);
                return mapTypes;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// The accessors call this while already holding _mutex. The recheck inside the semaphore
        /// returns early if the id was added meanwhile. Every return, early or not, passes through
        /// finally, which releases the semaphore.
        /// </summary>
        private async Task LoadMapTypeDataAsync(int mapTypeId)
        {
            try
            {
                await TakeLock();

                if (_mapTypeData.ContainsKey(mapTypeId)) return;

                var mapTypeData = new MapTypeData();

                // GetDownloadUrlsAsync supplies all five url values in one call.
                var urls = await Startup.ServiceProvider?.GetService<IDatabaseService>()?.GetDownloadUrlsAsync(mapTypeId);
                // Nothing is cached when no record exists, so the next accessor call tries the
                // database again.
                if (urls == null) return;

                mapTypeData.Files1 = urls.Files1;
                mapTypeData.Files2 = urls.Files2;
                mapTypeData.Tiles1 = urls.Tiles1;
                mapTypeData.Tiles2 = urls.Tiles2;
                mapTypeData.MaxProcessed = urls.MaxProcessed;

                // TryAdd rather than the indexer, so an entry that is already present is kept.
                _mapTypeData.TryAdd(mapTypeId, mapTypeData);
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Returns -1 when the record is unknown.
        /// </summary>
        public async Task<int> MinZoom(int mapTypeId)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                return mapType?.MinLevelOfDetail ?? -1;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Uses the same doubling as MetresPerTileAsync, without the 256 factor. For example, max
        /// 18 and level 16 at 1.5 m/px: 1.5 × 2^2 = 6.
        /// </summary>
        public async Task<float> MetresPerPixel(int mapTypeId, int levelOfDetail)
        {
            try
            {
                var mapType = await GetMapTypeAsync(mapTypeId);
                if (mapType == null)
                    return -1;
                var exp = mapType.MaxLevelOfDetail - levelOfDetail;
                var e = Math.Pow(2, exp);
                return mapType.MetresPerPixel * (float) e;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Waits on the static semaphore. Each call must be matched by exactly one ReleaseLock.
        /// </summary>
        private async Task TakeLock([CallerFilePath] string file = null, [CallerLineNumber] int line = 0,
            [CallerMemberName] string member = null)
        {
            try
            {
                await _downloadUrls.WaitAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Releasing a semaphore whose maximum count is 1 without a matching wait throws
        /// SemaphoreFullException; that exception is logged and rethrown.
        /// </summary>
        private void ReleaseLock([CallerFilePath] string file = null, [CallerLineNumber] int line = 0,
            [CallerMemberName] string member = null)
        {
            try
            {
                _downloadUrls.Release();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }
    }
}
