/*
 * Sets up the cross-platform application: the constructor prepares services and theme and shows a
 * splash page, then OnStart runs the startup sequence and replaces the splash with the map page,
 * and the sleep and resume hooks clear the tile cache or import a pending GPX file. View models
 * are created lazily on first access and cached in fields, and other code reaches them through the
 * static SharedApp accessor. Storage discovery combines environment variables, Android API folders
 * and a fixed list of physical paths, and checks each candidate with TestPath, which writes, reads
 * back and deletes a probe file. ImportPath is shared state: whoever sets it expects the next
 * start or resume to import that file and then clear it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Net;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using omn3Functions.Shared.Suppot.Utils;
using OMN2;
using OMN2.Map;
using OMN3.Azure;
using OMN3.Util;
using OMN3.Utils;
using OMN3.ViewModels;
using OMN3Core.Services.ServiceSupport;
using Plugin.CurrentActivity;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Geolocation;
using File = System.IO.File;
using Path = System.IO.Path;

namespace OMN3
{
    using OMN3Core.Interfaces;

    public partial class App
    {
        /// <summary>
        /// Backing fields for the lazily created view models below; each stays null until its
        /// property is first read.
        /// </summary>
        private CopyFilesViewModel _copyFilesVM;
        private SettingsViewModel _SettingsVM;
        private MainViewModel _mainViewModel;
        private MenuViewModel _MenuViewModel;
        private OpenViewModel _OpenVM;
        private EditWaypointViewModel _editWaypointViewModel;
        private GeolocationViewModel _GeolocationViewModel;

        /// <summary>
        /// The order matters: components load before Startup.Init gets the settings text, the theme
        /// loads after Startup.Init, and the splash page remains MainPage until OnStart replaces
        /// it.
        /// </summary>
        public App(string appsettings)
        {
            try
            {

                SyncfusionLicenseProvider.RegisterLicense("{Your Syncfusion license key here}");
                InitializeComponent();
                Startup.Init(appsettings);
                ThemeResources.ThemeManager.LoadTheme();
                MainPage = new OMN3.UI.Splash();

            }
            catch (System.Exception ex)
            {
                // Every catch in this class rethrows whatever LogException returns, so callers
                // still see a failure.
                throw ex.LogException();
            }
        }

        protected override async void OnStart()
        {
            try
            {

                base.OnStart();

                // Handle when your app starts
                AppCenter.Start("android={Your Android App secret here};uwp={Your UWP App secret here};ios={Your iOS App secret here}",
                      typeof(Analytics), typeof(Crashes));



                // If a reset is requested, the service shuts down and startup stops here, before
                // any map page is built, so the splash stays as MainPage.
                bool ShouldReset = await StartupChecker.EarlyCheckResetAsync();
                if (ShouldReset)
                {
                    await Startup.ServiceProvider.GetService<IXFService>().FastShutDown();
                    return;
                }

                // Runs before either page is built and awaits its Init, so the pages can rely on
                // it having finished.
                await StartupHelper.PerformTasksNeededForMapAsync();


                // On macOS the desktop HomePage is the root; every other platform gets the map
                // page with its navigation bar hidden.
                if (Device.RuntimePlatform == Device.macOS)
                {
                    // The desktop layout: map, side panels and the GPX editor table.
                    HomePage homePage = new HomePage();
                    await homePage.Init();
                    MainPage = new NavigationPage(homePage);
                }
                else
                {
                    MainMapPage mapPage = new MainMapPage();
                    await mapPage.Init();


                    NavigationPage.SetHasNavigationBar(mapPage, false);
                    MainPage = new NavigationPage(mapPage);
                }
                // Cloud data and StaticDataNew are loaded only after the root page exists;
                // StartupComplete is set last, once initialisation and the autosave setting are in
                // place.
                await AzureCloud.LoadDataAsync(true);


                await StaticDataNew.InitAsync();
                StaticDataNew.AutoSaveTimer.Enabled = StaticSettings.AutoSave;
                StaticDataNew.StartupComplete = true;

                var container = new SimpleContainer();
                container.Register<IDevice>(t => AndroidDevice.CurrentDevice);
                // Clears any resolver left by an earlier start before installing the container
                // that maps IDevice to the current Android device.
                Resolver.ResetResolver();
                Resolver.SetResolver(container.GetResolver());

                // Reached only if every earlier step succeeded, because an exception above skips
                // straight to the catch.
                StartupChecker.ResetStartupCheckerCount();

                (CrossCurrentActivity.Current.Activity as OMN3.Droid.MainActivity).CurrentOrientation = SharedApp.SettingsVM.SupportedOrientation;
                // The saved orientation is pushed to both the Android activity and the service so
                // they agree.
                Startup.ServiceProvider.GetService<IXFService>().CurrentOrientation = SharedApp.SettingsVM.SupportedOrientation;
                await Startup.ServiceProvider.GetService<IGPSConnectionService>().OnResumeAsync();

                // The warning is shown once and the flag is cleared, so later starts do not show
                // it again unless the flag is set again.
                if (StaticDataNew.AndroidThemeReload)
                {
                    var alert = new Android.App.AlertDialog.Builder(CrossCurrentActivity.Current.Activity);
                    var alertDialog = alert.Create();
                    alertDialog.SetTitle("Restart Recommended.");
                    alertDialog.SetMessage("OMN has detected a system font change or a display size change. Depending on your device, you may need to restart OMN in order to see the changes correctly displayed.");
                    alertDialog.SetButton("OK", (s, ev) => { });
                    alertDialog.Show();

                    StaticDataNew.AndroidThemeReload = false;
                }

                int nn = Startup.ServiceProvider.GetService<IAppReviewService>().AppUsageCount;
                // Read, increment, write back: a stored count of 4 becomes 5 on this start.
                Startup.ServiceProvider.GetService<IAppReviewService>().AppUsageCount = ++nn;
                // Runs last, so an imported GPX is centred on a map that is already built.
                await ImportGPXIfNeededAsync();
            }
            catch (System.Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Trace events mark entry and exit; if clearing the cache throws, the exception is tracked
        /// and rethrown, and the "End" event is never sent.
        /// </summary>
        protected override void OnSleep()
        {
            Analytics.TrackEvent("App.Xaml.cd->OnSleep");

            // Handle when your app sleeps
            try
            {
                // The null-conditional call skips clearing when no tile cache service is
                // registered.
                Startup.ServiceProvider.GetService<ITileCacheService>()?.EmptyCache();
            }
            catch (System.Exception ex)
            {
                Analytics.TrackEvent("App.Xaml.cd->OnSleep : Exception " + ex.Message);
                throw ex.LogException();
            }

            Analytics.TrackEvent("App.Xaml.cd->OnSleep End");

        }

        /// <summary>
        /// Resume only handles a pending GPX import; the rest of startup is not repeated.
        /// </summary>
        protected override async void OnResume()
        {
            try
            {
                base.OnResume();
                // Handle when your app resumes
                await ImportGPXIfNeededAsync();
            }
            catch (System.Exception ex)
            {
                throw ex.LogException();
            }

        }

        /// <summary>
        /// Null if Current is not an App instance, so the view model accessors that go through it
        /// need the running App.
        /// </summary>
        public static App SharedApp => Current as App;

        /// <summary>
        /// Like the other view model properties, this creates the instance on first read and
        /// returns the same object after that.
        /// </summary>
        public CopyFilesViewModel CopyFilesVM
        {
            get
            {

                try
                {
                    return _copyFilesVM ?? (_copyFilesVM = new CopyFilesViewModel());
                }
                catch (System.Exception ex)
                {
                    throw ex.LogException();
                }
            }

        }

        public SettingsViewModel SettingsVM
        {

            get
            {
                try
                {
                    return _SettingsVM ?? (_SettingsVM = new SettingsViewModel());
                }
                catch (System.Exception ex)
                {
                    throw ex.LogException();
                }
            }
        }



        /// <summary>
        /// Computed on every read from the ShiftDown flag, so it always reflects the current edit
        /// state: "Turn off Edit Mode" while the flag is set, "Edit Mode" otherwise.
        /// </summary>
        public string EditModeMenuTitle
        {
            get
            {
                try
                {
                    return OMN3.Utils.StaticDataNew.ShiftDown ? "Turn off Edit Mode" : "Edit Mode";
                }
                catch (System.Exception ex)
                {
                    throw ex.LogException();
                }
            }
        }

        public MainViewModel MainVM
        {

            get
            {
                try
                {
                    return _mainViewModel ?? (_mainViewModel = new MainViewModel());
                }
                catch (System.Exception ex)
                {
                    throw ex.LogException();
                }
            }
        }


        internal MenuViewModel MenuVM
        {

            get
            {
                try
                {
                    return _MenuViewModel ?? (_MenuViewModel = new MenuViewModel());
                }
                catch (System.Exception ex)
                {
                    throw ex.LogException();
                }
            }
        }

        public OpenViewModel OpenVM
        {

            get
            {
                try
                {
                    return _OpenVM ?? (_OpenVM = new OpenViewModel());
                }
                catch (System.Exception ex)
                {
                    throw ex.LogException();
                }
            }
        }

        internal EditWaypointViewModel EditWaypointVM
        {

            get
            {
                try
                {
                    return _editWaypointViewModel ?? (_editWaypointViewModel = new EditWaypointViewModel());
                }
                catch (System.Exception ex)
                {
                    throw ex.LogException();
                }
            }
        }

        public GeolocationViewModel GeolocationVM
        {

            get
            {

                try
                {
                    return _GeolocationViewModel ?? (_GeolocationViewModel = new GeolocationViewModel());
                }
                catch (System.Exception ex)
                {
                    throw ex.LogException();
                }
            }
        }

        /// <summary>
        /// Settings are saved and file connections closed before the process is killed, because
        /// nothing after KillProcess runs.
        /// </summary>
        public async Task ExitAsync(object sender = null)
        {
            try
            {

                await StaticSettings.SaveAsync();
                FileAccessControl.CloseConnections();
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());

            }
            catch (System.Exception ex)
            {
                throw ex.LogException();
            }
        }

        public void ShowActivityIndicator()
        {
            try
            {

                MainThread.BeginInvokeOnMainThread(() =>
                {

                });

            }
            catch (System.Exception ex)
            {
                throw ex.LogException();
            }
        }

        public void HideActivityIndicator()
        {
            try
            {

                MainThread.BeginInvokeOnMainThread(() =>
                {

                });

            }
            catch (System.Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Returns folders that passed the write test or were taken directly from the environment
        /// or the fixed list. Internal storage is tried first, then a branch that depends on
        /// EMULATED_STORAGE_TARGET, then SECONDARY_STORAGE.
        /// </summary>
        static public List<string> getStorageDirectories()
        {
            try
            {

                var res = new List<string>();
                var hashedListOfFolders = new HashSet<string>();

                string rawEmulatedStorageTarget = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
                string rawExternalStorage = System.Environment.GetEnvironmentVariable("SECONDARY_STORAGE");
                string rawEmulatedStorageTargetOutdoorMap = System.Environment.GetEnvironmentVariable("EMULATED_STORAGE_TARGET");

                // internal
                var internalStorage = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (TestPath(internalStorage))
                    hashedListOfFolders.Add(internalStorage);

                // Without EMULATED_STORAGE_TARGET, Android M and later use the app-specific
                // external folders from the API, each tested; older versions fall back to
                // EXTERNAL_STORAGE or the fixed physical path list.
                if (string.IsNullOrEmpty(rawEmulatedStorageTargetOutdoorMap))
                {
                    if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.M)
                    {
                        var dirs = Android.App.Application.Context.GetExternalFilesDirs(null);

                        foreach (var dir in dirs)
                        {
                            if (dir != null)
                            {
                                var path = dir.AbsolutePath;

                                if (TestPath(path))
                                {
                                    hashedListOfFolders.Add(path);
                                }

                            }

                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(rawEmulatedStorageTarget))
                        {
                            //try damned old android and use default physical paths
                            var physicalPaths = getPhysicalPaths();
                            // The fixed paths and the EXTERNAL_STORAGE value below are added
                            // without calling TestPath, so they may not exist or be writable.
                            foreach (var p in physicalPaths)
                            {
                                hashedListOfFolders.Add(p);
                            }
                        }
                        else //lets use the value of 'EXTERNAL_STORAGE'
                            hashedListOfFolders.Add(rawEmulatedStorageTarget);
                    }
                }
                else
                {
                    //try use the folderId of the path where external storage resides:"
                    var folderIdentificator = "";

                    // Uses the last segment of the external files path as an id only if it parses
                    // as an integer. For example, a path ending in "/files" gives a non-numeric
                    // segment, so the id stays empty.
                    if ((int)Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.JellyBeanMr1)
                    {
                        //try guess id 
                        var path = Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;

                        var arr = path.Split('/');
                        var probabbleID = arr[arr.Length - 1];

                        bool res2 = false;
                        try
                        {
                            res2 = int.TryParse(probabbleID, out var _);

                        }
                        catch (Java.Lang.NumberFormatException)
                        {

                        }

                        folderIdentificator = res2 ? probabbleID : "";
                    }

                    // With no id, both the plain path and the one with the "0" segment under the
                    // emulated storage root are tested; with an id, only the root joined with that
                    // id is tested.
                    if (string.IsNullOrEmpty(folderIdentificator))
                    {
                        string path = CreatePath(rawEmulatedStorageTargetOutdoorMap);
                        if (TestPath(path)) hashedListOfFolders.Add(path);

                        path = CreatePath(rawEmulatedStorageTargetOutdoorMap, true);
                        if (TestPath(path)) hashedListOfFolders.Add(path);
                    }
                    else
                    {
                        string additionalPath = CreatePath(rawEmulatedStorageTargetOutdoorMap + "//" + folderIdentificator);

                        if (TestPath(additionalPath)) hashedListOfFolders.Add(additionalPath);
                    }
                }

                if (!string.IsNullOrEmpty(rawExternalStorage))
                {
                    var rawPath = CreatePath(rawExternalStorage);
                    if (TestPath(rawPath))
                        hashedListOfFolders.Add(rawPath);
                }


                // The set has already removed duplicates; copying from it means the list order
                // follows the HashSet's enumeration, which is not guaranteed to match insertion
                // order.
                foreach (var v in hashedListOfFolders)
                {
                    if (!res.Contains(v))
                        res.Add(v);
                }

                return res;
            }
            catch (System.Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Joins a storage root with the app's Android data files folder. For example,
        /// "/storage/emulated" with aIncludeZero gives
        /// "/storage/emulated/0/Android/data/&lt;package&gt;/files".
        /// </summary>
        static private string CreatePath(string aPath, bool aIncludeZero = false)
        {
            try
            {

                var appName = "com.melvatra.omn2";
                if (aIncludeZero)
                    return Path.Combine(aPath, "0/Android/data/" + appName + "/files");
                else
                    return Path.Combine(aPath, "Android/data/" + appName + "/files");

            }
            catch (System.Exception ex)
            {
                throw ex.LogException();
            }
        }
        /// <summary>
        /// Candidate mount points used only on pre-M devices when EXTERNAL_STORAGE is unset.
        /// </summary>
        static private string[] getPhysicalPaths()
        {
            return new string[] {
                "/storage/sdcard0",
                "/storage/sdcard1",  //Motorola Xoom
                "/storage/extsdcard",  //common mount path - section removed for being hardware dependant
				"/storage/sdcard0/external_sdcard",  //example of a symlink
				"/mnt/extsdcard",
                "/mnt/sdcard/external_sd",  //works
				"/mnt/external_sd",
                "/mnt/media_rw/sdcard1",  //4.4.2 on CyanogenMod S3
				"/removable/microsd",  //Asus transformer prime

				"/mnt/emmc",
                "/storage/external_SD",  //LG
				"/storage/ext_sd",  //HTC One Max
				"/storage/removable/sdcard1",  //Sony Xperia Z1
				"/data/sdext",
                "/data/sdext2",
                "/data/sdext3",
                "/data/sdext4",
                "/sdcard1",  //Sony Xperia Z
				"/sdcard2",  //HTC One M8s
				"/storage/microsd",  //ASUS ZenFone 2
			};
        }
        /// <summary>
        /// Returns true only if a probe file can be written and read back with the same text. The
        /// directory is created as a side effect, even when the test later fails.
        /// </summary>
        public static bool TestPath(string aPath)
        {
            var initialFileContent = "Outdoor Map Navigator Test File. This Can be Deleted";
            try
            {

                // If this throws, aPath is still the directory path, so the check in finally finds
                // no file and deletes nothing.
                System.IO.Directory.CreateDirectory(aPath);
                aPath = Path.Combine(aPath, "test.txt");


                if (File.Exists(aPath))
                    File.Delete(aPath);

                // Any old probe file is removed first, so the read-back comes from this write.
                File.WriteAllText(aPath, initialFileContent);
                string readContent = File.ReadAllText(aPath);

                if (readContent != initialFileContent)
                    return false;
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on every exit path, so the probe file is removed whether the test passed,
                // failed or threw.
                if (File.Exists(aPath))
                    File.Delete(aPath);
            }
        }

        /// <summary>
        /// Set from outside the class; the next start or resume imports the file it names and then
        /// clears it.
        /// </summary>
        public string ImportPath { get; set; }

        private async Task ImportGPXIfNeededAsync()
        {
            try
            {

                if (ImportPath != null)
                {
                    OpenViewModel OpenVM = SharedApp.OpenVM;

                    // The import returns the stored file name, and that name is used to reopen the
                    // GPX from the database before the map centres on it.
                    string filename = await OpenVM.ImportGPXFileAsync(ImportPath, true);



                    GPX gpx = await GPXManager.OpenGpxFromDbAsync(filename);


                    StaticDataNew.Map.CentreOnGpx(gpx);

                    // Cleared only after a successful import and centring; if any step throws, the
                    // path stays set and the import is tried again on the next start or resume.
                    ImportPath = null;
                }

            }
            catch (System.Exception ex)
            {
                throw ex.LogException();
            }
        }

        public bool IsDarkMode()
        {

            try
            {

                return false;

            }
            catch (System.Exception ex)
            {
                throw ex.LogException();
            }
        }

    }

}
