using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.MapPoint;
using Nito.AsyncEx;
using OMN2.Grids.GPs;
using OMN3.Controls;
using OMN3.macOS.Map;
using OMN3.Map;
using OMN3.Util;
using OMN3.Utils;
using OMN3.ViewModels.MyMaps;
using OMN3Core.Interfaces;
using OMN3Core.Services;
using omn3Functions.Shared.Suppot.Interfaces;
using omn3Functions.Shared.Suppot.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace OMN3.Tests
{
    /// <summary>
    /// The map screen's tile chain: map files on disk (TileIO), the tile cache over them, and the
    /// map control that asks the cache for the tiles of the area it shows.
    /// </summary>
    [Collection("App")]
    public class MapTests
    {
        /// <summary>
        /// A spherical Mercator map type covering London, down to level 14.
        /// </summary>
        private const int MapTypeId = 901;
        private const int MaxZoom = 14;

        /// <summary>
        /// wgs84Pt takes longitude first, then latitude.
        /// </summary>
        private static readonly wgs84Pt London = new wgs84Pt(-0.1278, 51.5074);

        private static readonly SemaphoreSlim BootAccess = new SemaphoreSlim(1, 1);

        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "omn3-maptests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Longitude -0.6 to 0.4, latitude 51.2 to 51.8. London lies inside and Paris doesn't. A
        /// new object is built on each call.
        /// </summary>
        private static Coverage LondonCoverage()
        {
            return new Coverage(new List<wgs84Polygon>
            {
                new wgs84Polygon
                {
                    Points = new List<wgs84Pt>
                    {
                        new wgs84Pt(-0.6, 51.2), new wgs84Pt(0.4, 51.2), new wgs84Pt(0.4, 51.8), new wgs84Pt(-0.6, 51.8)
                    }
                }
            });
        }

        private static byte[] Png(SKColor colour)
        {
            using (var bitmap = new SKBitmap(256, 256))
            {
                bitmap.Erase(colour);
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return data.ToArray();
                }
            }
        }

        private static string QuadAt(wgs84Pt point, int levelOfDetail)
        {
            var pixel = TileSystem.LatLongToPixelXY(point.lat, point.lon, levelOfDetail, MapTypeId, GPDatum.SpherMerc,
                MapTypes.MetresPerTile(levelOfDetail), false, 0);
            // 256 pixels a tile. The key carries a prefix up to '-', then one digit per level.
            return TileSystem.TileXYToQuadKey(MapTypeId, (int)(pixel.X / 256), (int)(pixel.Y / 256), levelOfDetail);
        }

        /// <summary>
        /// The services the tile chain asks Startup for: the map type, the user's coverage of it and
        /// the map files, over whatever else is registered.
        /// </summary>
        private static IServiceProvider Services(TileIO tileIO, ITileCacheService tileCache, IServiceCollection existing = null)
        {
            var services = new ServiceCollection();
            if (existing != null)
                foreach (var descriptor in existing)
                    ((ICollection<ServiceDescriptor>)services).Add(descriptor);

            var mapTypes = new MapTypes();
            services.AddSingleton<IMapTypeService>(mapTypes);
            services.AddSingleton<IMyCoverageService>(new MyCoverage());
            services.AddSingleton<ITileIOService>(tileIO);
            // With null, the cache is left as registered before. Tests that build a
            // TileCacheService themselves pass null.
            if (tileCache != null)
                services.AddSingleton(tileCache);
            return services.BuildServiceProvider();
        }

        private static async Task<CacheTile> WaitForTileAsync(TileCacheService cache, string quad, Func<CacheTile, bool> done)
        {
            // Up to 200 tries 25 ms apart, about 5 s. The quad is asked for again each time
            // because the first answer may come before the tile is loaded.
            CacheTile tile = null;
            for (int i = 0; i < 200; i++)
            {
                await foreach (var t in cache.SubmitQuads(new List<string> { quad }, MapTypeId))
                    tile = t;
                if (done(tile)) return tile;
                await Task.Delay(25);
            }

            // If the wait runs out, the last tile is still returned so the caller's assert shows
            // its real status.
            return tile;
        }

        [Fact]
        public async Task TileIOWritesAndReadsBackATileOfAMapFile()
        {
            var folder = NewFolder();
            var tileIO = new TileIO();
            tileIO.SetDirectory(folder);
            var quad = QuadAt(London, 12);

            await tileIO.SaveDbTile(quad, Png(SKColors.Red), 3, 2, "dbs");

            // The tile sits in the map file of its quad five levels up.
            var digits = quad.Substring(quad.IndexOf('-') + 1);
            // Level 12 has 12 digits. The first 7 name the file (5 levels up) and the last 5 are
            // the SubQuad within it.
            Assert.True(File.Exists(Path.Combine(folder, MapTypeId.ToString(), "dbs", "12", $"{MapTypeId}_{digits.Substring(0, 7)}.db3")));
            Assert.True(tileIO.Db3ExistsOnDisk(quad));

            var tile = tileIO.LoadDbTile(quad);
            Assert.Equal(3, tile.Version);
            Assert.Equal(2, tile.Processed);
            Assert.Equal(digits.Substring(7), tile.SubQuad);
            Assert.Equal(3, await tileIO.MaxVersion($"12/{MapTypeId}_{digits.Substring(0, 7)}"));

            using (var bitmap = tileIO.LoadSkBitmap(quad))
            {
                Assert.Equal(256, bitmap.Width);
                Assert.Equal(SKColors.Red, bitmap.GetPixel(128, 128));
            }

            // A neighbour in the same file is not there.
            var neighbour = quad.Substring(0, quad.Length - 1) + (quad.EndsWith("0") ? "1" : "0");
            Assert.Null(tileIO.LoadDbTile(neighbour));
            Assert.Null(tileIO.LoadSkImage(neighbour));
        }

        [Fact]
        public async Task ATileFromTheTileHostIsKeptWithItsVersionAndServedFromDisk()
        {
            var folder = NewFolder();
            var tileIO = new TileIO();
            tileIO.SetDirectory(folder);
            var quad = QuadAt(London, 13);

            // A .vpng: UInt16 version, UInt16 processed, then the image.
            var png = Png(SKColors.Blue);
            // Four header bytes come before the image.
            var vpng = new byte[4 + png.Length];
            BitConverter.GetBytes((ushort)7).CopyTo(vpng, 0);
            BitConverter.GetBytes((ushort)1).CopyTo(vpng, 2);
            png.CopyTo(vpng, 4);

            var image = await tileIO.SaveS3Tile(quad, vpng);

            // The image is handed back without the 4-byte header.
            Assert.Equal(png, image);
            // A tile from the host is kept in the "str" store, not in "dbs".
            Assert.Null(tileIO.LoadDbTile(quad));
            var streamed = tileIO.LoadDbTile(quad, "str");
            Assert.Equal(7, streamed.Version);
            Assert.Equal(1, streamed.Processed);
            using (var bitmap = tileIO.LoadSkBitmap(quad))
            {
                Assert.Equal(SKColors.Blue, bitmap.GetPixel(10, 10));
            }
        }

        [Fact]
        public async Task TileCacheReturnsATileFromDisk()
        {
            // The tile chain asks Startup for its services, so the provider is swapped for the
            // test and restored in finally.
            var previous = Startup.ServiceProvider;
            try
            {
                var folder = NewFolder();
                var tileIO = new TileIO();
                tileIO.SetDirectory(folder);
                Startup.ServiceProvider = Services(tileIO, null);
                var quad = QuadAt(London, MaxZoom);
                await tileIO.SaveDbTile(quad, Png(SKColors.Green), 1, 1, "dbs");

                var cache = new TileCacheService(new AppSettings { CacheMaxTileCount = 100 }, tileIO, new MapTypes());
                var tile = await WaitForTileAsync(cache, quad, t => t.Status == EnumStatus.Loaded);

                Assert.Equal(EnumStatus.Loaded, tile.Status);
                Assert.Equal(quad, tile.Quad);
                Assert.True(tile.CanAccessTile);
                using (var bitmap = SKBitmap.FromImage(tile.Image))
                {
                    Assert.Equal(SKColors.Green, bitmap.GetPixel(128, 128));
                }
            }
            finally
            {
                Startup.ServiceProvider = previous;
            }
        }

        [Fact]
        public async Task TileCacheBuildsATileOfTheLevelAboveFromItsFourQuarters()
        {
            var previous = Startup.ServiceProvider;
            try
            {
                var folder = NewFolder();
                var tileIO = new TileIO();
                tileIO.SetDirectory(folder);
                Startup.ServiceProvider = Services(tileIO, null);

                // Level 13 is not kept on disk (its parity differs from the top level's); its four
                // level 14 quarters are.
                var quad = QuadAt(London, MaxZoom - 1);
                var colours = new[] { SKColors.Red, SKColors.Green, SKColors.Blue, SKColors.Yellow };
                for (int i = 0; i < 4; i++)
                    await tileIO.SaveDbTile(quad + i, Png(colours[i]), 1, 1, "dbs");

                var cache = new TileCacheService(new AppSettings { CacheMaxTileCount = 100 }, tileIO, new MapTypes());
                var tile = await WaitForTileAsync(cache, quad, t => t.Status == EnumStatus.Loaded);

                Assert.Equal(EnumStatus.Loaded, tile.Status);
                using (var bitmap = SKBitmap.FromImage(tile.Image))
                {
                    // 0 1 / 2 3, each quarter its own colour (JPEG, so near enough).
                    AssertNear(SKColors.Red, bitmap.GetPixel(64, 64));
                    AssertNear(SKColors.Green, bitmap.GetPixel(192, 64));
                    AssertNear(SKColors.Blue, bitmap.GetPixel(64, 192));
                    AssertNear(SKColors.Yellow, bitmap.GetPixel(192, 192));
                }
            }
            finally
            {
                Startup.ServiceProvider = previous;
            }
        }

        [Fact]
        public async Task ATileOutsideTheMapTypeIsStreamingDisabled()
        {
            var previous = Startup.ServiceProvider;
            try
            {
                var tileIO = new TileIO();
                tileIO.SetDirectory(NewFolder());
                Startup.ServiceProvider = Services(tileIO, null);
                // Outside LondonCoverage, so the cache reports it as not reachable.
                var quad = QuadAt(new wgs84Pt(2.35, 48.85), MaxZoom); // Paris

                var cache = new TileCacheService(new AppSettings { CacheMaxTileCount = 100 }, tileIO, new MapTypes());
                var tile = await WaitForTileAsync(cache, quad, t => t.Status == EnumStatus.StreamingDisabled);

                Assert.Equal(EnumStatus.StreamingDisabled, tile.Status);
                Assert.False(tile.CanAccessTile);
                Assert.False(tile.TileExists);
                Assert.Null(tile.Image);
            }
            finally
            {
                Startup.ServiceProvider = previous;
            }
        }

        private static void AssertNear(SKColor expected, SKColor actual)
        {
            // Each channel may be off by up to 24 of 255 to allow for lossy encoding.
            Assert.InRange(Math.Abs(expected.Red - actual.Red), 0, 24);
            Assert.InRange(Math.Abs(expected.Green - actual.Green), 0, 24);
            Assert.InRange(Math.Abs(expected.Blue - actual.Blue), 0, 24);
        }

        /// <summary>
        /// Creates the app as the activity does, with its data in a folder of its own.
        /// </summary>
        internal static async Task BootAsync()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            await BootAccess.WaitAsync();
            try
            {
                // The app is created once per process. Later calls only redo the settings.
                if (!(Application.Current is App))
                {
                    // Set before App is constructed so the app's config goes into a fresh folder.
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
                    Forms.Init(null, null);
                    new App("appsettings.json");
                }
                // Set on every call so no test writes the user's settings file.
                StaticDataNew.DontSaveSettings = true;
                await StaticSettings.Initialize();
            }
            finally
            {
                BootAccess.Release();
            }
        }

        /// <summary>
        /// Runs UI work on the main thread, as the platform does, and runs the main loop until it
        /// is done, so what it awaits comes back to the main thread.
        /// </summary>
        internal static void OnMain(Func<Task> work)
        {
            Task task = null;
            // The task is captured inside the main-thread run so the loop below can watch it.
            Android.OS.Looper.MainLooper.RunAsMain(() => task = work());
            // The loop stops when the task is done or after 10 s.
            Forms.RunUntil(() => task.IsCompleted, TimeSpan.FromSeconds(10));
            // GetResult throws the work's own exception, not an AggregateException.
            task.GetAwaiter().GetResult();
        }

        private static void OnMain(Action work)
        {
            Android.OS.Looper.MainLooper.RunAsMain(work);
        }

        /// <summary>
        /// Takes the map off the screen: a canvas with no size draws nothing, so the map stops
        /// asking for the tiles it is still waiting for.
        /// </summary>
        private static void Hide(MapControl mapControl)
        {
            if (mapControl != null)
                OnMain(() => mapControl.FindByName<SKCanvasView>("canvasView1").Layout(Rectangle.Zero));
        }

        private static void Touch(SKCanvasView canvas, long id, SKTouchAction action, float x, float y)
        {
            // The last argument is whether the finger is still on the screen: true for every
            // action but Released.
            OnMain(() => canvas.SendTouch(new SKTouchEventArgs(id, action, new SKPoint(x, y), action != SKTouchAction.Released)));
            // Pending UI work runs before the next touch, so each step of the gesture is handled
            // in turn.
            Forms.RunPending();
        }

        [Fact]
        public async Task PanAndZoomOfTheMapChangeTheTilesItAsksFor()
        {
            await BootAsync();
            var previous = Startup.ServiceProvider;
            var previousLocation = StaticSettings.MapLocation;
            var previousStreaming = StaticSettings.StreamingEnabled;
            MapControl mapControl = null;
            try
            {
                var tileIO = new TileIO();
                tileIO.SetDirectory(NewFolder());
                var asked = new AskedTiles(new TileCacheService(new AppSettings { CacheMaxTileCount = 1000 }, tileIO, new MapTypes()));
                // The app's registered services are kept, under the test's own.
                Startup.ServiceProvider = Services(tileIO, asked, Startup.ServiceCollection);
                // No streaming, so only the local files and cache are asked.
                StaticSettings.StreamingEnabled = false;
                StaticSettings.MapLocation = new Location(London, MapTypeId, 1, 12);

                OnMain(async () =>
                {
                    mapControl = new MapControl();
                    await mapControl.Init();
                });
                var canvas = mapControl.FindByName<SKCanvasView>("canvasView1");
                OnMain(() => Platform.Attach(new ContentPage { Content = mapControl }, 360, 640));
                // Waits for the first tile requests after the page is laid out.
                Forms.RunUntil(() => asked.Requests.Count > 0, TimeSpan.FromSeconds(10));

                var first = asked.Requests.SelectMany(x => x).Select(TileSystem.QuadKeyToTileXY).ToList();
                Assert.NotEmpty(first);
                Assert.All(first, t => Assert.Equal(12, t.LevelOfDetail));
                Assert.Contains(QuadAt(London, 12), asked.Requests.SelectMany(x => x));

                // Pan: a finger drags the map 1.5 screens to the right, so tiles to the west come
                // into view.
                var west = first.Min(t => t.X);
                // Cleared so only requests made after the pan are counted.
                asked.Requests.Clear();
                Touch(canvas, 1, SKTouchAction.Pressed, 100, 960);
                Touch(canvas, 1, SKTouchAction.Moved, 600, 960);
                Touch(canvas, 1, SKTouchAction.Moved, 1060, 960);
                Touch(canvas, 1, SKTouchAction.Released, 1060, 960);
                Forms.RunUntil(() => asked.Requests.Any(r => r.Any(q => TileSystem.QuadKeyToTileXY(q).X < west)), TimeSpan.FromSeconds(10));

                var panned = asked.Requests.SelectMany(x => x).Select(TileSystem.QuadKeyToTileXY).ToList();
                Assert.Contains(panned, t => t.X < west);
                Assert.All(panned, t => Assert.Equal(12, t.LevelOfDetail));

                // Zoom: two fingers spread to 2.5 times their distance, past the point where the
                // next level's tiles are drawn.
                asked.Requests.Clear();
                // Fingers 2 and 3 start 200 px apart, and finger 3 ends 500 px from finger 2.
                Touch(canvas, 2, SKTouchAction.Pressed, 400, 960);
                Touch(canvas, 3, SKTouchAction.Pressed, 600, 960);
                Touch(canvas, 3, SKTouchAction.Moved, 900, 960);
                Touch(canvas, 3, SKTouchAction.Released, 900, 960);
                Touch(canvas, 2, SKTouchAction.Released, 400, 960);
                Forms.RunUntil(() => asked.Requests.Any(r => r.Any(q => TileSystem.QuadKeyToTileXY(q).LevelOfDetail == 13)), TimeSpan.FromSeconds(10));

                Assert.Contains(asked.Requests.SelectMany(x => x), q => TileSystem.QuadKeyToTileXY(q).LevelOfDetail == 13);
                // Zoom 2.5 at level 12 is 1.25 at level 13.
                Assert.InRange(mapControl.Zoom, 1.2f, 1.3f);
            }
            finally
            {
                // Hidden before the provider is restored, so the map stops asking the test's cache
                // for tiles.
                Hide(mapControl);
                Startup.ServiceProvider = previous;
                StaticSettings.MapLocation = previousLocation;
                StaticSettings.StreamingEnabled = previousStreaming;
            }
        }

        [Fact]
        public async Task ScreenLockedFromTheMenuIgnoresTheMapUntilALongPress()
        {
            await BootAsync();
            var previous = Startup.ServiceProvider;
            var previousLocation = StaticSettings.MapLocation;
            var previousStreaming = StaticSettings.StreamingEnabled;
            // Picks "Lock Screen" from the action sheet the menu opens.
            Action<Page, ActionSheetArguments> answer = (sheetPage, args) => args.SetResult("Lock Screen");
            MainMapPage mainMapPage = null;
            try
            {
                var tileIO = new TileIO();
                tileIO.SetDirectory(NewFolder());
                Startup.ServiceProvider = Services(tileIO, new TileCacheService(new AppSettings { CacheMaxTileCount = 1000 }, tileIO, new MapTypes()), Startup.ServiceCollection);
                StaticSettings.StreamingEnabled = false;
                StaticSettings.MapLocation = new Location(London, MapTypeId, 1, 12);

                OnMain(async () =>
                {
                    mainMapPage = new MainMapPage();
                    await mainMapPage.Init();
                });
                OnMain(() => Platform.Attach(mainMapPage, 360, 640));
                Forms.RunPending();

                var bottomBar = mainMapPage.FindByName<StackLayout>("bottomBar");
                var lockView = mainMapPage.FindByName<StackLayout>("lockView");
                var lockMessage = mainMapPage.FindByName<Label>("LblLockMessage");
                var menu = bottomBar.Children.OfType<Button>().First();

                // Subscribed only for this click, and removed in finally so later sheets aren't
                // answered.
                Platform.ActionSheetRequested += answer;
                Assert.True(Platform.PerformClick(menu));
                Forms.RunUntil(() => lockView.IsVisible, TimeSpan.FromSeconds(10));

                Assert.True(lockView.IsVisible);
                Assert.False(bottomBar.IsVisible);
                Assert.True(mainMapPage.mapControl.Locked);

                // A touch on the locked map shows the message instead of moving the map.
                OMN3.Map.Location location = null;
                // The location before the drag, to compare after it.
                OnMain(async () => location = await mainMapPage.mapControl.GetLocation());
                var canvas = mainMapPage.mapControl.FindByName<SKCanvasView>("canvasView1");
                Touch(canvas, 1, SKTouchAction.Pressed, 100, 900);
                Touch(canvas, 1, SKTouchAction.Moved, 700, 900);
                Touch(canvas, 1, SKTouchAction.Released, 700, 900);
                Forms.RunUntil(() => lockMessage.IsVisible, TimeSpan.FromSeconds(5));
                Assert.True(lockMessage.IsVisible);
                OMN3.Map.Location after = null;
                OnMain(async () => after = await mainMapPage.mapControl.GetLocation());
                // The 600 px drag left the centre's longitude unchanged to 6 decimals.
                Assert.Equal(location.WGS84Pt.lon, after.WGS84Pt.lon, 6);

                // The long press on the padlock, as its renderer passes it on.
                OnMain(() => ((OMN3Core.Find.ExtendedButton)lockView.Children.Single()).OnLongClick());
                Forms.RunPending();

                Assert.False(lockView.IsVisible);
                Assert.True(bottomBar.IsVisible);
                Assert.False(mainMapPage.mapControl.Locked);
            }
            finally
            {
                Hide(mainMapPage?.mapControl);
                Platform.ActionSheetRequested -= answer;
                Startup.ServiceProvider = previous;
                StaticSettings.MapLocation = previousLocation;
                StaticSettings.StreamingEnabled = previousStreaming;
            }
        }

        /// <summary>
        /// Printing two pages side by side about the map's centre: the view model sizes them for
        /// the printer's A4 paper, MapImage renders each from the map's tiles, and the printer
        /// writes them to a PDF in the app's folder.
        /// </summary>
        [Fact]
        public async Task PrintedPagesOfTheMapReachThePrinterAsA4Sheets()
        {
            await BootAsync();
            var previous = Startup.ServiceProvider;
            var previousLocation = StaticSettings.MapLocation;
            var previousStreaming = StaticSettings.StreamingEnabled;
            var previousHome = Environment.GetEnvironmentVariable("OMN3_HOME");
            MapControl mapControl = null;
            PrintingViewModel printing = null;
            try
            {
                var tileIO = new TileIO();
                tileIO.SetDirectory(NewFolder());
                var centre = TileSystem.LatLongToPixelXY(London.lat, London.lon, MaxZoom, MapTypeId, GPDatum.SpherMerc, MapTypes.MetresPerTile(MaxZoom), false, 0);
                // A 9 × 9 block of level-14 tiles around London, enough for both printed pages.
                for (int x = -4; x <= 4; x++)
                    for (int y = -4; y <= 4; y++)
                        await tileIO.SaveDbTile(TileSystem.TileXYToQuadKey(MapTypeId, (int)(centre.X / 256) + x, (int)(centre.Y / 256) + y, MaxZoom), Png(SKColors.Green), 1, 1, "dbs");
                Startup.ServiceProvider = Services(tileIO, new TileCacheService(new AppSettings { CacheMaxTileCount = 1000 }, tileIO, new MapTypes()), Startup.ServiceCollection);
                StaticSettings.StreamingEnabled = false;
                StaticSettings.MapLocation = new Location(London, MapTypeId, 1, 12);
                // A fresh home folder, so the "Printed" folder holds only this run's PDF.
                Environment.SetEnvironmentVariable("OMN3_HOME", NewFolder());

                OnMain(async () =>
                {
                    mapControl = new MapControl();
                    await mapControl.Init();
                    printing = await PrintingViewModel.CreateAsync();
                    printing.SelectedPageLayout = "2 Pages: Side by Side";
                    await printing.UpdatePageCalculationsAsync();
                });
                Assert.Equal(new[] { "OMN3 PDF Printer" }, printing.Printers);
                // A4 in metres, checked to 2 decimals.
                Assert.Equal(0.21, StaticDataNew.PrintablePaperSizeW, 2);
                Assert.Equal(0.297, StaticDataNew.PrintablePaperSizeH, 2);
                Assert.Equal(2, printing.Pages());

                printing.iBitmaps = new SKBitmap[printing.Pages()];
                for (int i = 0; i < printing.Pages(); i++)
                {
                    var done = new TaskCompletionSource<bool>();
                    // Progress 101 is taken as the signal that the page image is finished.
                    using (var mapImage = new MapImage((page, progress) => { if (progress == 101) done.TrySetResult(true); }, i))
                    {
                        OnMain(async () =>
                        {
                            await mapImage.CreateImageAsync(printing.Rectangles[i], new[] { StaticDataNew.PrintablePaperSizeW, StaticDataNew.PrintablePaperSizeH }, MapTypeId, true);
                            // Awaited inside OnMain so the main loop keeps running until the page
                            // is drawn.
                            await done.Task;
                        });
                        printing.iBitmaps[i] = mapImage.GetSKBitmap();
                    }
                }
                // Each page is the map at its deepest level: 0.21 m at 1:25,000 over 9.55 m a pixel.
                Assert.InRange(printing.iBitmaps[0].Width, 545, 555);
                AssertNear(SKColors.Green, printing.iBitmaps[1].GetPixel(printing.iBitmaps[1].Width / 2, printing.iBitmaps[1].Height / 2));

                printing.Print2();

                var printed = File.ReadAllText(Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("OMN3_HOME"), "Printed"), "*.pdf").Single());
                // A4 in PDF points: 210 mm / 25.4 × 72 ≈ 595 and 297 mm / 25.4 × 72 ≈ 842. Two
                // pages give two MediaBoxes.
                Assert.Equal(2, Regex.Matches(printed, @"/MediaBox \[0 0 595 842\]").Count);
            }
            finally
            {
                // Disposed even if the test fails partway. Pages not yet drawn are null.
                foreach (var bitmap in printing?.iBitmaps ?? new SKBitmap[0])
                    bitmap?.Dispose();
                Hide(mapControl);
                Startup.ServiceProvider = previous;
                StaticSettings.MapLocation = previousLocation;
                StaticSettings.StreamingEnabled = previousStreaming;
                Environment.SetEnvironmentVariable("OMN3_HOME", previousHome);
            }
        }

        /// <summary>
        /// The tile cache the map control is given, noting every list of tiles asked for.
        /// </summary>
        private class AskedTiles : ITileCacheService
        {
            private readonly ITileCacheService _cache;

            public AskedTiles(ITileCacheService cache)
            {
                _cache = cache;
            }

            public List<List<string>> Requests { get; } = new List<List<string>>();

            public event TileLoaded tileLoaded
            {
                // Events are passed through, so subscribers get the wrapped cache's events.
                add => _cache.tileLoaded += value;
                remove => _cache.tileLoaded -= value;
            }

            public event TileDownloaded tileDownloaded
            {
                add => _cache.tileDownloaded += value;
                remove => _cache.tileDownloaded -= value;
            }

            public IAsyncEnumerable<CacheTile> SubmitQuads(List<string> quads, int mapTypeId)
            {
                // A copy is kept so later changes to the caller's list don't alter what was
                // recorded.
                Requests.Add(quads.ToList());
                return _cache.SubmitQuads(quads, mapTypeId);
            }

            public void CheckCache(List<string> quads) => _cache.CheckCache(quads);
            public void Cancel() => _cache.Cancel();
            public void InternetOn() => _cache.InternetOn();
            public void EmptyCache() => _cache.EmptyCache();
            public void EmptyCache(int mapTypeId) => _cache.EmptyCache(mapTypeId);
            public Task LoadCoverage() => _cache.LoadCoverage();
        }

        /// <summary>
        /// The user holds the whole map type.
        /// </summary>
        private class MyCoverage : IMyCoverageService
        {
            public Task InitAsync() => Task.CompletedTask;
            /// <summary>
            /// Full coverage only for the test map type. Any other id has none.
            /// </summary>
            public bool HasFullCoverage(int mapTypeId) => mapTypeId == MapTypeId;
            public List<int> MapsTypIdsAtLocation(wgs84Pt wgps84) => LondonCoverage().Contains(wgps84) ? new List<int> { MapTypeId } : new List<int>();
            public Coverage Coverage(int mapTypeId) => mapTypeId == MapTypeId ? LondonCoverage() : null;
            public void Reset() { }
        }

        /// <summary>
        /// The map type as its database row describes it: spherical Mercator tiles of 256 pixels,
        /// levels 1 to 14, covering London.
        /// </summary>
        private class MapTypes : IMapTypeService
        {
            /// <summary>
            /// The equator's length, 2π × 6,378,137 ≈ 40,075,017 m, is split into 2^level tiles. At
            /// level 14 that is about 2446 m a tile, or 9.55 m a pixel.
            /// </summary>
            public static float MetresPerTile(int levelOfDetail) => (float)(2 * Math.PI * 6378137 / (1 << levelOfDetail));

            public AsyncLazy<List<int>> MapTypeIds { get; } = new AsyncLazy<List<int>>(() => Task.FromResult(new List<int> { MapTypeId }));
            public void Init() { }
            public void Reset() { }
            public Task<int> MaxZoomAsync(int mapTypeId) => Task.FromResult(MaxZoom);
            public Task<GPDatum> GPDatumAsync(int mapTypeId) => Task.FromResult(GPDatum.SpherMerc);
            public Task<int> TilesYAsync(int mapTypeId) => Task.FromResult(0);
            public Task<float> MetresYAsync(int mapTypeId) => Task.FromResult(0f);
            public Task<bool> ReverseYAxisAsync(int mapTypeId) => Task.FromResult(false);
            /// <summary>
            /// Metres a pixel at the deepest level: 2446 m / 256 ≈ 9.55 m.
            /// </summary>
            public Task<float> MetresPerPixel(int mapTypeId) => Task.FromResult(MetresPerTile(MaxZoom) / 256);
            public Task<float> MetresPerTileAsync(int mapTypeId, int levelOfDetail) => Task.FromResult(MetresPerTile(levelOfDetail));
            public Task<string> FullNameAsync(int mapTypeId) => Task.FromResult("London Test Map");
            /// <summary>
            /// Any other name gives -1.
            /// </summary>
            public Task<int> GetMapTypeIdAsync(string fullName) => Task.FromResult(fullName == "London Test Map" ? MapTypeId : -1);
            public Task<int> MapTypeCountryId(int mapTypeId) => Task.FromResult(1);
            public Task<float> ScaleAsync(int mapTypeId) => Task.FromResult(25000f);
            public Task<int> CartographerAsync(int mapTypeId) => Task.FromResult(1);
            public Task<List<wgs84Polygon>> Polygons(int mapTypeId) => Task.FromResult(LondonCoverage().Polygons);
            public Task<Coverage> Coverage(int mapTypeId) => Task.FromResult(LondonCoverage());
            public Task<string> Files1Async(int mapTypeId) => Task.FromResult("");
            public Task<string> Files2Async(int mapTypeId) => Task.FromResult("");
            public Task<string> Tiles1Async(int mapTypeId) => Task.FromResult("");
            public Task<string> Tiles2Async(int mapTypeId) => Task.FromResult("");
            public Task<int> MaxProcessedAsync(int mapTypeId) => Task.FromResult(-1);
            public Task<string> ShortNameAsync(int mapTypeId) => Task.FromResult("LTM");
        }
    }
}
