/*
 * Keeps an in-memory cache of map tiles keyed by quad string and moves each tile through a status
 * lifecycle. SubmitQuads adds unseen quads as Looking and starts StepOne in the background;
 * StepOne uses two coverages to pick disk loading or to mark the tile StreamingDisabled.
 * LoadingTileFromDisk tries the stored image, then CreateTile, which can build a tile from its
 * four children. If neither gives a Loaded tile, the quad is pushed on a shared stack that
 * SendToDownload drains into a bounded number of Download tasks. Map-type parameters, coverages
 * and the download stack are static and shared by every instance, while the tile dictionary
 * belongs to each instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.MapPoint;
using OMN3;
using OMN3.macOS.Map;
using OMN3.Services;
using OMN3.Util;
using OMN3Core.OGrids;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN2.Grids.GPs;
using Microsoft.Extensions.Logging;
using omn3Functions.Shared.Suppot.Interfaces;
using omn3Functions.Shared.Suppot.Utils;
using SkiaSharp;

namespace OMN3Core.Services;

public class TileCacheService : ITileCacheService
{
    private readonly IAppSettings _appSettings;
    private readonly ITileIOService _tileIOService;

    /// <summary>
    /// Static, so each constructed instance overwrites the one service that all instances use.
    /// </summary>
    private static IMapTypeService? _mapTypeService;

    /// <summary>
    /// Starts at -1 so the first SubmitQuads call always loads the map-type parameters and
    /// coverage.
    /// </summary>
    private static int _mapTypeId = -1;

    private static int _maxLvlOfDetail;
    private static GPDatum _mapDatum;
    private static bool _reverseYAxis;
    private static float _metresY;
    private static Coverage? _myMapTypeCoverage;
    private static Coverage? _mapTypeCoverage;

    /// <summary>
    /// A stack, so the quads pushed most recently are downloaded first.
    /// </summary>
    private static readonly ConcurrentStack<string> _toDownload = new();

    private readonly ConcurrentDictionary<string, CacheTile> _tiles = new();

    public TileCacheService(IAppSettings appSettings, ITileIOService tileIOService, IMapTypeService mapTypeService)
    {
        try
        {
            _appSettings = appSettings;
            _tileIOService = tileIOService;
            _mapTypeService = mapTypeService;
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }
    }

    public event TileLoaded? tileLoaded;

    public event TileDownloaded? tileDownloaded;

    /// <summary>
    /// Each tile is yielded as soon as its status has been handled, so callers can draw cached or
    /// placeholder tiles while background loads continue. Cache eviction and the download dispatch
    /// run only after the caller has enumerated every quad.
    /// </summary>
    public async IAsyncEnumerable<CacheTile> SubmitQuads(List<string> quads, int mapTypeId)
    {
        if (quads.Count == 0) yield break;

        try
        {
            // The id is stored before the awaits. Every later call with the same id therefore
            // skips the reload, even while these awaits are still in progress.
            if (_mapTypeId != mapTypeId)
            {
                _mapTypeId = mapTypeId;

                _maxLvlOfDetail = await _mapTypeService!.MaxZoomAsync(mapTypeId);
                _mapDatum = await _mapTypeService.GPDatumAsync(mapTypeId);
                _reverseYAxis = await _mapTypeService.ReverseYAxisAsync(mapTypeId);
                _metresY = await _mapTypeService.MetresYAsync(mapTypeId);

                await LoadCoverage();
            }

            // Drops downloads queued by earlier calls; tiles still Queued are pushed again below
            // when they are submitted again.
            _toDownload.Clear();
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }

        foreach (var quad in quads)
        {
            // GetOrAdd keeps the existing entry for a known quad, so a new tile starts as Looking
            // only on its first submission or after eviction.
            var tile = _tiles.GetOrAdd(quad, new CacheTile
            {
                Quad = quad,
                Status = EnumStatus.Looking,
                Image = null
            });

            switch (tile.Status)
            {
                case EnumStatus.NoInternet:
                    // leave it alone
                    break;
                case EnumStatus.Loaded:
                    // leave it alone
                    break;
                case EnumStatus.Looking:
                    // Marked Loading before the task starts, so a repeat submission falls into the
                    // Loading case instead of starting a second StepOne.
                    tile.Status = EnumStatus.Loading;

                    // The static fields are read when the task runs and are then passed down as
                    // arguments. StepOne, LoadingTileFromDisk and CreateTile therefore share one
                    // set of values even if the map type changes later.
                    _ = Task.Run(() => StepOne(tile, _myMapTypeCoverage, _mapTypeCoverage, _maxLvlOfDetail, _mapDatum,
                        _reverseYAxis, _metresY));
                    break;
                case EnumStatus.Queued:
                    _toDownload?.Push(tile.Quad);
                    break;
                default:
                case EnumStatus.StreamingDisabled:
                case EnumStatus.DownLoading:
                case EnumStatus.Loading:
                    break;
            }

            yield return tile;
        }

        try
        {
            CheckCache(quads);
            SendToDownload();
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }
    }

    /// <summary>
    /// If IMyCoverageService cannot be resolved, the first coverage is null and StepOne treats
    /// every tile as not accessible.
    /// </summary>
    public async Task LoadCoverage()
    {
        var myCoverageServ = Startup.ServiceProvider?.GetService<IMyCoverageService>();
        _myMapTypeCoverage = myCoverageServ?.Coverage(_mapTypeId);
        _mapTypeCoverage = await _mapTypeService!.Coverage(_mapTypeId);
    }

    /// <summary>
    /// Eviction only happens once the count reaches CacheMaxTileCount; it then removes every tile
    /// not in the current request, not just enough to get under the limit.
    /// </summary>
    public void CheckCache(List<string> quads)
    {
        try
        {
            if (_tiles.Count < _appSettings.CacheMaxTileCount) return;
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }

        try
        {
            foreach (var kvp in _tiles.Keys.ToList())
                if (!quads.Contains(kvp))
                    _tiles.TryRemove(kvp, out _);
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }
    }

    /// <summary>
    /// A tile leaves StreamingDisabled only when streaming is enabled and Wi-Fi is on, or cellular
    /// is on and streaming is not restricted to Wi-Fi.
    /// </summary>
    public void InternetOn()
    {
        try
        {
            // Tiles set back to Looking are loaded again on the next SubmitQuads that includes
            // them. Streaming is allowed as StaticSettings.StreamingNow allows it.
            if (StaticSettings.StreamingEnabled)
                if (CoreDeviceServices.ConnectivityWiFi ||
                    !StaticSettings.StreamingOnWiFiOnly && CoreDeviceServices.ConnectivityCellular)
                    foreach (var n in _tiles)
                        if (n.Value.Status == EnumStatus.StreamingDisabled)
                            n.Value.Status = EnumStatus.Looking;

            if (CoreDeviceServices.Connectivity)
                foreach (var n in _tiles)
                    if (n.Value.Status == EnumStatus.NoInternet)
                        n.Value.Status = EnumStatus.Looking;
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }
    }

    /// <summary>
    /// Also clears the shared download stack, so no queued quad is dispatched after the wipe.
    /// </summary>
    public void EmptyCache()
    {
        try
        {
            foreach (var kvp in _tiles.Keys.ToList())
                _tiles.TryRemove(kvp, out _);

            Cancel();

            GC.Collect();
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }
    }

    /// <summary>
    /// The download stack is left alone; popped quads of the removed map type are skipped because
    /// SendToDownload no longer finds them in the dictionary.
    /// </summary>
    public void EmptyCache(int mapTypeId)
    {
        try
        {
            foreach (var kvp in _tiles.Keys.ToList())
            {
                var t = TileSystem.QuadKeyToMapTypeId(kvp);
                if (t == mapTypeId)
                    _tiles.TryRemove(kvp, out _);
            }

            GC.Collect();
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }
    }

    public void Cancel()
    {
        try
        {
            _toDownload.Clear();
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }
    }

    private async Task StepOne(CacheTile tile, Coverage myMapTypeCoverage, Coverage? mapTypeCoverage, int maxLvlOfDetail,
        GPDatum mapDatum, bool reverseYAxis, float metresY)
    {
        try
        {
            // ??= keeps a result computed earlier, so the coverage check runs only the first time;
            // with no first coverage the result is false.
            if (tile.CanAccessTile ??= myMapTypeCoverage != null && await myMapTypeCoverage.Intersects(tile.Quad) == true)
            {
                tile.TileExists = true;

                tile.Status = EnumStatus.Loading;
                _ = Task.Run(() => LoadingTileFromDisk(tile, mapTypeCoverage, maxLvlOfDetail, mapDatum, reverseYAxis,
                    metresY));
            }
            else
            {
                // Only the second coverage is consulted here. When it intersects, the tile is left
                // as Loading and no loading task is started in this branch.
                tile.TileExists ??= mapTypeCoverage != null && await mapTypeCoverage.Intersects(tile.Quad) == true;
                if (tile.TileExists.HasValue)
                    tile.Status = tile.TileExists.Value ? EnumStatus.Loading : EnumStatus.StreamingDisabled;
            }

            tileLoaded?.Invoke();
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }
    }

    /// <summary>
    /// A disk image marks the tile Loaded at once, but CreateTile still runs afterwards and may
    /// replace that image. A tile that is still not Loaded after both steps is queued for download.
    /// </summary>
    private async Task LoadingTileFromDisk(CacheTile tile, Coverage mapTypeCoverage, int maxLvlOfDetail,
        GPDatum mapDatum, bool reverseYAxis, float metresY)
    {
        try
        {
            tile.Image = _tileIOService.LoadSkImage(tile.Quad);
            if (tile.Image != null)
            {
                tile.Status = EnumStatus.Loaded;
                tileLoaded?.Invoke();
            }

            await CreateTile(tile, mapTypeCoverage, maxLvlOfDetail, mapDatum, reverseYAxis, metresY);
            if (tile.Status == EnumStatus.Loaded)
            {
                tileLoaded?.Invoke();
                return;
            }

            tile.Status = EnumStatus.Queued;
            _toDownload?.Push(tile.Quad);

            tileLoaded?.Invoke();
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }
    }

    /// <summary>
    /// No connectivity gives NoInternet and disabled streaming gives StreamingDisabled, and both
    /// wait for InternetOn. A failed fetch or a failed decode returns the tile to Looking, so the
    /// next SubmitQuads starts it again from StepOne.
    /// </summary>
    private async Task Download(CacheTile tile)
    {
        try
        {
            if (!CoreDeviceServices.Connectivity)
            {
                tile.Status = EnumStatus.NoInternet;
                tileLoaded?.Invoke();
                return;
            }

            var xyz = TileSystem.QuadKeyToTileXY(tile.Quad);

            if (!StaticSettings.StreamingNow(xyz.MapTypeId))
            {
                tile.Status = EnumStatus.StreamingDisabled;
                tileLoaded?.Invoke();
                return;
            }

            var cachedResponse = await Startup.ServiceProvider.GetService<IDownloadServiceNew>()
                .GetBlobAsBytesAsync(TileSystem.QuadToUrl(tile.Quad), xyz.MapTypeId, new CancellationToken());
            if (cachedResponse is not null)
            {
                // The bytes returned from saving are the ones decoded, not the raw response.
                var bytes = await _tileIOService.SaveS3Tile(tile.Quad, cachedResponse);
                await using var ms = new MemoryStream(bytes);
                var bm = SKBitmap.Decode(ms);
                tile.Image = SKImage.FromBitmap(bm);
            }

            tile.Status = tile.Image != null ? EnumStatus.Loaded : EnumStatus.Looking;
            tileLoaded?.Invoke();
        }
        catch (Exception ex)
        {
            tile.Status = EnumStatus.Looking;
            throw ex.LogException();
        }
        finally
        {
            // Runs on success, early return and exception alike, so each finished download starts
            // the next queued one and drains the stack.
            SendToDownload();
        }
    }

    private void SendToDownload()
    {
        try
        {
            // Twice the core count, clamped to 4–26, then halved off Wi-Fi. For example, 8 cores
            // gives 16, or 8 on cellular; 1 core gives 4, or 2 on cellular; 16 cores gives 26, or
            // 13 on cellular.
            var maxThreads = Math.Max(4, Math.Min(26, Environment.ProcessorCount * 2));

            if (!CoreDeviceServices.ConnectivityWiFi)
                maxThreads /= 2;

            var downloading = _tiles.Values.Count(n => n.Status == EnumStatus.DownLoading);

            // The count is taken again on every pass. A popped quad that is evicted or no longer
            // Queued starts nothing, and the loop goes on until a slot is used or the stack is
            // empty.
            while (downloading < maxThreads && !_toDownload.IsEmpty)
            {
                if (_toDownload.TryPop(out var d))
                    if (_tiles.TryGetValue(d, out var tile) && tile.Status == EnumStatus.Queued)
                    {
                        tile.Status = EnumStatus.DownLoading;
                        _ = Task.Run(() => Download(tile));
                    }

                downloading = _tiles.Values.Count(n => n.Status == EnumStatus.DownLoading);
            }
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }
    }

    private async Task CreateTile(CacheTile tile, Coverage mapTypeCoverage, int maxLvlOfDetail, GPDatum mapDatum,
        bool reverseYAxis, float metresY)
    {
        try
        {
            // Composites are built only at levels whose parity differs from the maximum level.
            // With a maximum of 18, level 17 is composed from its level-18 children, while level
            // 16 returns here unchanged.
            if (TileSystem.QuadKeyToTileXY(tile.Quad).LevelOfDetail % 2 == maxLvlOfDetail % 2) return;
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }

        SKBitmap? bitmap = null;
        SKBitmap? bm0 = null;
        SKBitmap? bm1 = null;
        SKBitmap? bm2 = null;
        SKBitmap? bm3 = null;
        try
        {
            // Appending "0" gives the first child's key; its level supplies the metres per tile
            // used for all four child intersection tests.
            var parent = TileSystem.QuadKeyToTileXY(tile.Quad + "0");
            var mPtile = await _mapTypeService!.MetresPerTileAsync(parent.MapTypeId, parent.LevelOfDetail);
            var intersect0 = mapTypeCoverage.Intersects(tile.Quad + "0", mapDatum, mPtile, reverseYAxis, metresY);
            var intersect1 = mapTypeCoverage.Intersects(tile.Quad + "1", mapDatum, mPtile, reverseYAxis, metresY);
            var intersect2 = mapTypeCoverage.Intersects(tile.Quad + "2", mapDatum, mPtile, reverseYAxis, metresY);
            var intersect3 = mapTypeCoverage.Intersects(tile.Quad + "3", mapDatum, mPtile, reverseYAxis, metresY);

            DbTile? t0 = null, t1 = null, t2 = null, t3 = null;
            if (intersect0) t0 = _tileIOService.LoadDbTile(tile.Quad + "0");
            if (intersect1) t1 = _tileIOService.LoadDbTile(tile.Quad + "1");
            if (intersect2) t2 = _tileIOService.LoadDbTile(tile.Quad + "2");
            if (intersect3) t3 = _tileIOService.LoadDbTile(tile.Quad + "3");

            // If any child inside coverage has no stored image, no composite is made. The status
            // stays unchanged, so the caller queues a download.
            if (intersect0 && t0?.Image == null) return;
            if (intersect1 && t1?.Image == null) return;
            if (intersect2 && t2?.Image == null) return;
            if (intersect3 && t3?.Image == null) return;

            // Quadrants whose child lies outside coverage stay white. If no child intersects, the
            // result is a plain white tile that is still marked Loaded.
            bitmap = new SKBitmap(256, 256, false);
            var paint = new SKPaint
                { IsAntialias = true, FilterQuality = SKFilterQuality.Medium, IsDither = false };
            using (var canvas = new SKCanvas(bitmap))
            {
                using (var clearPaint = new SKPaint { Color = new SKColor(255, 255, 255) })
                {
                    canvas.DrawRect(0, 0, 256, 256, clearPaint);
                }

                // 0 1
                // 2 3

                if (intersect0)
                {
                    bm0 = _tileIOService.BytesToSkBitmap(t0.Image);
                    var dest0 = new SKRect(
                        0,
                        0,
                        128,
                        128
                    );
                    canvas.DrawBitmap(bm0, dest0, paint);
                }

                if (intersect1)
                {
                    bm1 = _tileIOService.BytesToSkBitmap(t1.Image);
                    var dest1 = new SKRect(
                        128,
                        0,
                        256,
                        128
                    );
                    canvas.DrawBitmap(bm1, dest1, paint);
                }

                if (intersect2)
                {
                    bm2 = _tileIOService.BytesToSkBitmap(t2.Image);
                    var dest2 = new SKRect(
                        0,
                        128,
                        128,
                        256
                    );
                    canvas.DrawBitmap(bm2, dest2, paint);
                }

                if (intersect3)
                {
                    bm3 = _tileIOService.BytesToSkBitmap(t3.Image);
                    var dest3 = new SKRect(
                        128,
                        128,
                        256,
                        256
                    );
                    canvas.DrawBitmap(bm3, dest3, paint);
                }

                canvas.Flush();
            }

            using (var stream = new MemoryStream())
            {
                using (var wstream = new SKManagedWStream(stream))
                {
                    // Re-encoded as JPEG at quality 85, then turned back into an image through the
                    // tile IO service.
                    bitmap.Encode(wstream, SKEncodedImageFormat.Jpeg, 85);

                    var data = stream.ToArray();
                    {
                        tile.Image = _tileIOService.BytesToSkImage(data);
                    }
                }
            }

            tile.Status = EnumStatus.Loaded;
        }
        catch (Exception ex)
        {
            throw ex.LogException();
        }
        finally
        {
            // The canvas and the encoder release themselves through their using blocks, and these
            // bitmaps are freed on every exit path, including the early returns above.
            bitmap?.Dispose();
            bm0?.Dispose();
            bm1?.Dispose();
            bm2?.Dispose();
            bm3?.Dispose();
        }
    }
}
