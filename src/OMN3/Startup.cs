/*
 * Builds the application's dependency-injection container at launch. Init chooses and creates a
 * working directory, copies the embedded settings JSON into its data folder, and builds a generic
 * host configured from that file. During Build the host calls ConfigureServices, which records the
 * collection, sizes the tile cache from the screen, creates data folders and registers every
 * service as a pre-built singleton instance. ServiceProvider is assigned only after Build returns,
 * so services can be resolved only once Init completes.
 */
using System;
using System.IO;
using OMN3.CoreWindows;
using OMN3.macOS.Services;
using OMN3.Services;
using OMN3Core.Interfaces;
using OMN3Core.Interfaces.CoreWindows;
using OMN3Core.Services;
using omn3Functions.Shared.Suppot.Interfaces;
using omn3Functions.Shared.Suppot.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;

namespace OMN3
{


    public static class Startup
    {
        /// <summary>
        /// Set by Init before the host is built, so ConfigureServices reads the chosen directory.
        /// </summary>
        static string _directory = "";
        public static IServiceProvider ServiceProvider { get; set; }
        public static IServiceCollection ServiceCollection { get; set; }

        /// <summary>
        /// With no directory given, uses an OMN3 folder under the application data folder;
        /// appsettings names both the embedded resource and the file written from it.
        /// </summary>
        public static void Init(string appsettings, string directory = "")
        {
            if (string.IsNullOrEmpty(directory))
            {
                var appPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                _directory = Path.Combine(appPath, "OMN3");
            }
            else
            {
                _directory = directory;
            }
            if (!Directory.Exists(_directory))
            {
                Directory.CreateDirectory(_directory);
            }

            // The JSON must be on disk before the host configuration below loads it.
            var configFile = ExtractResource(appsettings, Path.Combine(_directory, "data"));


            var builder = new HostBuilder()
                .ConfigureHostConfiguration(c =>
                {
                    // Supplies ContentRoot as if it were passed on the command line, pointing the
                    // host at the working directory.
                    c.AddCommandLine(new string[] { "ContentRoot=" + _directory });
                    c.AddJsonFile(configFile);
                })
                .ConfigureServices(async (c, x) =>
                {
                    ConfigureServices(c, x);
                })
                
                .ConfigureLogging(l => l.AddConsole(o => o.DisableColors = true))
                .Build();

            ServiceProvider = builder.Services;
        }



        private static void ConfigureServices(HostBuilderContext ctx, IServiceCollection services)
        {
            ServiceCollection = services;

            var dev = ctx.HostingEnvironment.IsDevelopment();

            MapTypeService mapTypeService = new MapTypeService();
            // Init runs before registration, and the same instance is also handed to
            // TileCacheService below.
            mapTypeService.Init();
            services.AddSingleton<IMapTypeService>(mapTypeService);

            var deviceDisplay = DeviceDisplay.MainDisplayInfo;
            var deviceWidth = deviceDisplay.Width;
            var deviceHeight = deviceDisplay.Height;
            // Cache capacity is the number of 256-pixel tiles the screen spans, scaled in each
            // direction by 2, or by 3 when either side exceeds 1500 pixels. Example: 1200 × 800
            // gives (4.6875 × 2) × (3.125 × 2) = 58.59, truncated to 58.
            int deviceScale = 2;
            if (deviceWidth > 1500 || deviceHeight > 1500)
                deviceScale = 3;

            int factor = (int)(((deviceWidth / 256) * deviceScale) * ((deviceHeight / 256) * deviceScale));
            // MaxDownloadThreadCount and MapData must be present in the JSON, and MapData names a
            // folder under the working directory.
            var appsettings = new AppSettings()
            {
                CacheMaxTileCount = factor,
                MaxDownloadThreadCount = int.Parse(ctx.Configuration["MaxDownloadThreadCount"]),
                ParentDirectory = _directory,
                DataDirectory = System.IO.Path.Combine(_directory, "data"),
                OMN3LocalData = System.IO.Path.Combine(_directory, ctx.Configuration["MapData"])
            };
            if (!Directory.Exists(appsettings.DataDirectory))
                Directory.CreateDirectory(appsettings.DataDirectory);
            if (!Directory.Exists(appsettings.OMN3LocalData))
                Directory.CreateDirectory(appsettings.OMN3LocalData);



            services.AddSingleton<IAppSettings>(appsettings);

            // One TileIO instance is registered and also passed to the tile cache, so both share
            // it, as they share the settings and map type objects.
            var tileIo = new TileIO();
            services.AddSingleton<ITileIOService>(tileIo);
            services.AddSingleton<ITileCacheService>(new TileCacheService(appsettings, tileIo, mapTypeService));
            services.AddSingleton<IMyMapsService>(new MyMapsService());
            services.AddSingleton<IMyCoverageService>(new OMN3.macOS.Services.MyCoverageService());

            // Built from the MobileServiceUrl setting with an Android HTTP client handler.
            var db = new DatabaseService(ctx.Configuration["MobileServiceUrl"], new Xamarin.Android.Net.AndroidClientHandler());
            services.AddSingleton<IDatabaseService>(db);
            InitServices(services);
        }

        /// <summary>
        /// Copies the named manifest resource of the executing assembly into location and returns
        /// the destination path. If no such resource exists, nothing is written and the path is
        /// returned anyway, naming whatever file is already there, if any.
        /// </summary>
        public static string ExtractResource(string filename, string location)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            using (var resFilestream = assembly.GetManifestResourceStream(filename))
            {
                if (resFilestream != null)
                {
                    var dest = Path.Combine(location, filename);
                    Directory.CreateDirectory(location);
                    using (var stream = File.Create(dest))
                    {
                        resFilestream.CopyTo(stream);
                    }
                }
            }
            return Path.Combine(location, filename);
        }



        /// <summary>
        /// Each service and window is created here at startup and registered as a singleton
        /// instance, rather than being built on first request.
        /// </summary>
        private static void InitServices(IServiceCollection services)
        {
            services.AddSingleton<IDownloadServiceNew>(new DownloadServiceNew());
            services.AddSingleton<IMessageBoxService>(new MessageBoxService());
            services.AddSingleton<OMN2.ViewModels.StatisticsViewModel>(new OMN2.ViewModels.StatisticsViewModel());
            services.AddSingleton<IXFService>(new XFService());
            services.AddSingleton<ILoginWindow>(new LoginWindow());
            services.AddSingleton<ISyncWindow>(new SyncWindow());
            services.AddSingleton<ISMWpWindow>(new SMWpWindow());
            services.AddSingleton<ISMLineWindow>(new SMLineWindow());
            services.AddSingleton<ICoreWindow>(new OMN3.CoreWindows.CoreWindows());
            services.AddSingleton<OMN3Core.Interfaces.CoreWindows.IMyMapsWindow>(new MyMapsWindow());
            services.AddSingleton<IDEWindow>(new DEWindow());
            services.AddSingleton<IInfoWindow>(new InfoWindow());
            services.AddSingleton<IOpenWindow>(new OpenWindow());
            services.AddSingleton<IFindWindow>(new FindWindow());
            services.AddSingleton<ISettingsWindow>(new SettingsWindow());
            services.AddSingleton<IIconManagerWindow>(new IconManagerWindow());
            services.AddSingleton<IEditWaypointWindow>(new EditWaypointWindow());
            services.AddSingleton<ICoreWindow>(new OMN3.CoreWindows.CoreWindows());
            services.AddSingleton<OMN3.Interfaces.IRouteService>(new RouteService());
            services.AddSingleton<OMN3.Interfaces.IPrintService>(new PrintService());

            services.AddSingleton<OMN3Core.Interfaces.IActionService>(new ActionServiceImpl());
            services.AddSingleton<OMN3Core.Interfaces.IGPSConnectionService>(new GPSConnectionService());

            services.AddSingleton<IAppReviewService>(new AppReviewService());
        }
    }
}
