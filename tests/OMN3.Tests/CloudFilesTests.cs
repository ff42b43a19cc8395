using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.MapPoint;
using OMN3.Util;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Maps.MyMaps;
using OMN3Core.Services;
using omn3Functions.Shared.Suppot.Interfaces;
using omn3Functions.Shared.Suppot.Services;
using Xunit;

namespace OMN3.Tests
{
    /// <summary>
    /// The file host of the CloudServer stand-in, through the app's own download and map file code.
    /// </summary>
    [Collection("App")]
    public class CloudFilesTests : IClassFixture<CloudTests.Server>
    {
        /// <summary>
        /// Each awaited call may take 120 s, twice the 60 s CloudTests allows, because these calls
        /// fetch and process whole maps.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(120);
        private readonly CloudTests.Server _server;

        public CloudFilesTests(CloudTests.Server server)
        {
            _server = server;
        }

        [Fact]
        public async Task AMapDownloadedInManageMapsIsReadBackTileByTile()
        {
            var tileIO = await SignedInDeviceAsync();
            var db = Startup.ServiceProvider.GetService<IDatabaseService>();
            // The full sync stores the user's maps and subscriptions locally before the list is
            // read; see AFullSyncKeepsTheMapsAndCoveragesOfTheUsersSubscriptions.
            await db.SyncAsync(true, StaticSettings.UserId).WaitAsync(Patience);

            var myMaps = Startup.ServiceProvider.GetService<IMyMapsService>();
            var product = Assert.Single(await myMaps.VisibleMaps().WaitAsync(Patience), p => p.MapName == "Standard Maps");
            var lakes = product.Maps.Single(m => m.MapId == "100-5001");
            await myMaps.DownloadAsync(lakes).WaitAsync(Patience);
            // The download leaves the map queued, and Process does the work the action service
            // would do with it.
            Assert.Same(lakes, myMaps.GetMapToProcess());
            await lakes.Process().WaitAsync(Patience);

            var (onDisk, all) = await lakes.FilesOnDiskAsync().WaitAsync(Patience);
            // Without this check, a map with no files would pass with 0 of 0 on disk.
            Assert.True(all > 0);
            Assert.Equal(all, onDisk);
            Assert.Equal(MapStatus.Installed, await myMaps.ProductStatusAsync(lakes).WaitAsync(Patience));

            // Keswick's tile at the map type's most detailed level is in the map; Snowdon's is not.
            var tile = tileIO.LoadDbTile(await QuadAsync(54.6013, -3.1347));
            Assert.NotNull(tile);
            // Map type 2 is the type of product 100's maps.
            Assert.Equal(await Startup.ServiceProvider.GetService<IMapTypeService>().MaxProcessedAsync(2), tile.Processed);
            using (var bitmap = tileIO.BytesToSkBitmap(tile.Image))
            {
                Assert.Equal(256, bitmap.Width);
            }

            // A point outside the map gives no tile at all, not an empty one.
            Assert.Null(tileIO.LoadDbTile(await QuadAsync(53.0685, -4.0763)));
        }

        [Fact]
        public async Task AProductDownloadedThenRemovedLeavesNoMapFile()
        {
            await SignedInDeviceAsync();
            await Startup.ServiceProvider.GetService<IDatabaseService>().SyncAsync(true, StaticSettings.UserId).WaitAsync(Patience);
            var myMaps = Startup.ServiceProvider.GetService<IMyMapsService>();
            var product = Assert.Single(await myMaps.VisibleMaps().WaitAsync(Patience), p => p.MapName == "Standard Maps");

            // The action service processes the queued maps one by one, as Manage Maps does.
            async Task ProcessQueueAsync()
            {
                // GetMapToProcess gives null once the queue is empty, and that ends the loop.
                for (var map = myMaps.GetMapToProcess(); map != null; map = myMaps.GetMapToProcess())
                    await map.Process().WaitAsync(Patience);
            }

            await myMaps.DownloadAsync(product).WaitAsync(Patience);
            await ProcessQueueAsync();
            Assert.Equal("Installed", product.StatusInformation);

            // A removal is queued like a download, so the same loop carries it out.
            await myMaps.RemoveAsync(product).WaitAsync(Patience);
            await ProcessQueueAsync();
            Assert.Equal("Available to download", product.StatusInformation);
            foreach (var map in product.Maps)
                Assert.Equal(0, (await map.FilesOnDiskAsync().WaitAsync(Patience)).OnDisk);
        }

        /// <summary>
        /// Converts a point to its quad key at level 15 of map type 2. Tiles are 256 pixels wide,
        /// so a pixel X of 1000 falls in tile column 3.
        /// </summary>
        private static async Task<string> QuadAsync(double latitude, double longitude)
        {
            var pixel = await TileSystem.LatLongToPixelXY(latitude, longitude, 15, 2).WaitAsync(Patience);
            return TileSystem.TileXYToQuadKey(2, (int)(pixel.X / 256), (int)(pixel.Y / 256), 15);
        }

        /// <summary>
        /// An installation of the app, registered as Startup registers it, with a new account
        /// signed in.
        /// </summary>
        private async Task<TileIO> SignedInDeviceAsync()
        {
            // Each call gets a fresh folder, so the two tests never share a local store.
            var home = _server.NewFolder();
            var settings = new AppSettings { ParentDirectory = home, DataDirectory = Path.Combine(home, "data"), OMN3LocalData = "maps" };
            Directory.CreateDirectory(settings.DataDirectory);
            var db = new DatabaseService(_server.Url, new HttpClientHandler());
            // Registered so that the server's Dispose closes this database.
            _server.Devices.Add(db);
            var mapTypes = new MapTypeService();
            mapTypes.Init();
            var tileIO = new TileIO();
            var services = new ServiceCollection();
            services.AddSingleton<IAppSettings>(settings);
            services.AddSingleton<IMapTypeService>(mapTypes);
            services.AddSingleton<ITileIOService>(tileIO);
            services.AddSingleton<ITileCacheService>(new TileCacheService(settings, tileIO, mapTypes));
            services.AddSingleton<IMyMapsService>(new MyMapsService());
            services.AddSingleton<IMyCoverageService>(new OMN3.macOS.Services.MyCoverageService());
            services.AddSingleton<IDownloadServiceNew>(new DownloadServiceNew());
            services.AddSingleton<IDatabaseService>(db);
            // Startup.ServiceProvider is process-wide, and the "App" collection keeps these tests
            // from running alongside the other cloud tests.
            Startup.ServiceProvider = services.BuildServiceProvider();
            await StaticSettings.Initialize();
            // The email is new on each call because the server keeps its accounts for the whole
            // class, and CreateAccountAsync refuses an email that is already taken.
            StaticSettings.Credentials = new Credential("files-" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.org", "walk-Pass1");
            Assert.True(await db.CreateAccountAsync().WaitAsync(Patience));
            Assert.True(await db.LoginIfNotLoggedInAsync().WaitAsync(Patience));
            return tileIO;
        }
    }
}
