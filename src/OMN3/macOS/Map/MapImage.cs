/*
 * Renders one map region into an off-screen SkiaSharp bitmap, tile by tile, and reports progress
 * for a page number through a callback. CreateImageAsync must run first. It sets the map type, the
 * maximum zoom, the centre and the buffer size, fills the bitmap white, records the quads to fetch
 * and starts a repeating timer. Each tick runs DrawTilesAsync, which asks the tile cache for the
 * outstanding quads, paints the loaded ones and removes finished quads until none remain. It then
 * draws the overlays, stops the timer and reports completion. The cache's tileLoaded event
 * restarts the timer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using OMN3.Map;
using OMN3Core.Interfaces;
using SkiaSharp;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using Microsoft.Extensions.DependencyInjection;
using MapRect = OMN3Core.Map.MapRect;
using omn3Functions.Shared.Suppot.Utils;
using OMN3Core.OGrids;
using TelreTra.OGrids;

namespace OMN3.macOS.Map
{
    public class MapImage : IDisposable
    {
        private static readonly SemaphoreSlim
            Invalidate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Static, so it serializes DrawTilesAsync across every MapImage instance, not only the
        /// overlapping timer ticks of one instance.
        /// </summary>
        private static readonly SemaphoreSlim CreatingImage = new SemaphoreSlim(1, 1);

        readonly IMapTypeService _mapTypeService;

        readonly int _page;
        readonly SKPaint _skPaint = new SKPaint { IsAntialias = true };
        /// <summary>
        /// Whole-tile source rectangle; each 256×256 tile image is scaled into the destination
        /// rectangle that RenderQuad returns.
        /// </summary>
        readonly SKRect _src = new SKRect(0, 0, 256, 256);
        readonly ITileCacheService _tileCacheService;

        SKBitmap _bitmap;
        Action<int, int> _callback;
        double[] _dimensions;
        bool _drawUserData;
        int _mapTypeId = -1;
        MapRect _mapRect;
        int _maxLevelOfDetail = -1;
        bool _printGridLines;
        bool _printGridNumbers;
        /// <summary>
        /// Quad keys still to draw. Each pass replaces the list rather than editing it in place.
        /// </summary>
        List<string> _requiredTiles = new List<string>();
        /// <summary>
        /// Quad count at creation, used as the denominator of the progress percentage.
        /// </summary>
        int _requiredTilesInitialCount;
        Timer _DrawTilesTimer;

        public MapImage(Action<int, int> callback, int page)
        {
            try
            {
                _page = page;
                _mapTypeService = Startup.ServiceProvider.GetService<IMapTypeService>();
                _tileCacheService = Startup.ServiceProvider.GetService<ITileCacheService>();
                // The cache service keeps a reference to this instance until
                // ReleaseUnmanagedResources unsubscribes.
                _tileCacheService.tileLoaded += TileCacheOnTileLoaded;
                _callback = callback;
            }
            catch (Exception ex)
            {
                throw ex.LogException("");
            }
        }

        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                throw ex.LogException("");
            }
        }

        ~MapImage()
        {
            try
            {
                Dispose(false);
            }
            catch (Exception ex)
            {
                throw ex.LogException("");
            }
        }

        private void ReleaseUnmanagedResources()
        {
            try
            {
                _callback = null;
                _tileCacheService.tileLoaded -= TileCacheOnTileLoaded;
            }
            catch (Exception ex)
            {
                throw ex.LogException("");
            }
        }

        /// <summary>
        /// Unsubscribes on both the Dispose and the finalizer paths, but touches the timer, paint
        /// and bitmap only when disposing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            try
            {
                ReleaseUnmanagedResources();
                if (disposing)
                {
                    _DrawTilesTimer?.Stop();
                    _DrawTilesTimer?.Dispose();
                    _skPaint?.Dispose();
                    _bitmap?.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException("");
            }
        }

        /// <summary>
        /// An async void handler, so an exception rethrown by DrawTilesAsync would otherwise
        /// escape. Here it is logged and swallowed.
        /// </summary>
        async void DrawTilesTimer(System.Object sender, ElapsedEventArgs e)
        {
            try
            {
                await DrawTilesAsync();
            }
            catch (Exception ex)
            {
                ex.LogException("");
            }
        }

        /// <summary>
        /// A newly cached tile restarts polling so it is drawn on the next pass. The event is
        /// ignored before CreateImageAsync creates the timer or after the timer is disposed.
        /// </summary>
        void TileCacheOnTileLoaded()
        {
            try
            {
                _DrawTilesTimer?.Start();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public SKBitmap GetSKBitmap()
        {
            try
            {
                // Returns a copy, so the caller owns a bitmap that later tile draws do not change.
                // Before CreateImageAsync, _bitmap is null and the failure is logged and rethrown.
                return _bitmap.Copy();
            }
            catch (Exception ex)
            {
                throw ex.LogException("");
            }
        }

        async Task DrawTilesAsync()
        {
            // Acquired before the try, so the finally releases only a semaphore this call actually
            // holds.
            await CreatingImage.WaitAsync();
            try
            {
                // Ticks that fire after completion, or when CreateImageAsync found no quads,
                // return here without calling back.
                if (_requiredTiles.Count == 0) return;
                if (_requiredTiles.Count > 0)
                {
                    var toRemove = new List<string>();
                    await foreach (var cacheTile in _tileCacheService.SubmitQuads(_requiredTiles, _mapTypeId))
                    {
                        var tDest = _mapRect.RenderQuad(cacheTile.Quad);
                        // Tile painting is marshalled to the main thread, while the overlay
                        // drawing further down runs on the calling thread.
                        if (cacheTile.Status == EnumStatus.Loaded)
                            await Device.InvokeOnMainThreadAsync(() =>
                            {
                                using (var canvas = new SKCanvas(_bitmap))
                                {
                                    canvas.DrawImage(cacheTile.Image, _src, tDest, _skPaint);
                                    canvas.Flush();
                                }
                            });
                        // Loaded and White count as done. A White tile is never painted, so the
                        // initial white fill shows. Any other status keeps the quad for a later
                        // tick.
                        if (cacheTile.Status == EnumStatus.Loaded || cacheTile.Status == EnumStatus.White)
                            toRemove.Add(cacheTile.Quad);
                    }

                    // Except uses set semantics, so duplicate keys in the remaining list also
                    // collapse to one.
                    _requiredTiles = _requiredTiles.ToList().Except(toRemove).ToList();
                }

                if (_requiredTiles.Count == 0)
                {
                    // Stopping the timer ends the polling; a later tileLoaded event then finds the
                    // timer disposed.
                    _DrawTilesTimer.Stop();
                    _DrawTilesTimer.Dispose();
                    using (var canvas = new SKCanvas(_bitmap))
                    {
                        if (_drawUserData) await DrawUserData.DrawGPXData(canvas, _mapRect);
                        await DrawGridTextLogoOnMap.DrawAsync(canvas, _mapRect, _dimensions, _printGridNumbers, _printGridLines);
                        canvas.Flush();
                    }
                    // 101 marks completion with the overlays drawn. The else branch runs only
                    // while quads remain, so it never reaches 100.
                    _callback?.Invoke(_page, 101);
                }
                else
                {
                    // Percentage of quads finished, e.g. 40 initial and 30 remaining gives (40 −
                    // 30) × 100 / 40 = 25.
                    _callback?.Invoke(_page, (int)((_requiredTilesInitialCount - _requiredTiles.Count) * 100.0f / (float)_requiredTilesInitialCount));
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
            finally
            {
                CreatingImage.Release();
            }
        }

        public async Task CreateImageAsync(OPointRect pointRect, double[] dimensions, int mapTypeId, bool drawUserData, bool printGridLines = false, bool printGridNumbers = false)
        {
            try
            {
                _mapTypeId = mapTypeId;
                _drawUserData = drawUserData;
                _printGridLines = printGridLines;
                _printGridNumbers = printGridNumbers;
                _dimensions = dimensions;

                var location = new Location();

                // The map type's maximum zoom is always used, so tiles come at the finest level of
                // detail.
                _maxLevelOfDetail = await _mapTypeService.MaxZoomAsync(mapTypeId);

                location.MapTypeId = mapTypeId;
                location.LevelOfDetail = _maxLevelOfDetail;
                // pointRect is in pixel coordinates at that zoom; its centre is converted to
                // latitude and longitude for the location.
                location.WGS84Pt = await Microsoft.MapPoint.TileSystem.PixelXYToLatLong(pointRect.Centre());
                _mapRect = new MapRect();
                // Changes shared app state by marking the geolocation view as not centred.
                App.SharedApp.GeolocationVM.Centred = false;
                await _mapRect.SetLocation(location);
                // Width and height are truncated to int here and for the bitmap, so buffer and
                // bitmap sizes match.
                _mapRect.SetBufferSize((int)pointRect.Width, (int)pointRect.Height);

                _bitmap = new SKBitmap((int)pointRect.Width,
                    (int)pointRect.Height, false);

                using (var paint = new SKPaint { Color = new SKColor(255, 255, 255) })
                using (var canvas = new SKCanvas(_bitmap))
                {
                    // The white background stands in for White tiles and for any area not yet
                    // drawn.
                    canvas.DrawRect(0, 0, _bitmap.Width, _bitmap.Height, paint);
                }

                // Quad keys covering the buffer. DrawTilesAsync consumes this list.
                _requiredTiles = _mapRect.Quads(out var boundingRect);
                _requiredTilesInitialCount = _requiredTiles.Count;

                //Start drawing tiles
                try
                {
                    // A 17 ms interval with the default AutoReset, so the timer keeps firing until
                    // DrawTilesAsync stops it; CreatingImage keeps ticks from overlapping.
                    _DrawTilesTimer = new Timer(17);
                    _DrawTilesTimer.Elapsed += DrawTilesTimer;
                    _DrawTilesTimer.Start();
                }
                catch (Exception ex)
                {
                    throw ex.LogException("");
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException("");
            }
        }
    }
}
