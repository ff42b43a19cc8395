using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Microsoft.Extensions.DependencyInjection;
using OMN3.Droid;
using OMN3.UI;
using OMN3.Util;
using OMN3.Utils;
using OMN3.ViewModels;
using OMN3Core.Interfaces;
using OMN3Core.Services;
using SkiaSharp.Views.Forms;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace OMN3.Tests
{
    /// <summary>
    /// The program's start as a new user meets it: Android creates MainActivity, which builds the
    /// App; its start shows the login page, an account is made there, the cloud is synced and the
    /// main map comes up.
    /// </summary>
    [Collection("App")]
    public class StartupTests
    {
        /// <summary>
        /// A generous limit for each wait on the UI loop, since the start involves network calls to
        /// the test server.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(20);

        [Fact]
        public void ANewUserCreatesAnAccountAndReachesTheMainMap()
        {
            StartAsANewUser<MainMapPage>(new Intent("android.intent.action.MAIN"), mapPage =>
            {
                // The map the app starts on is one the synced subscription covers.
                Assert.Equal(StaticSettings.MapLocation.MapTypeId, mapPage.mapControl.MapTypeId);
                Assert.True(Startup.ServiceProvider.GetService<IMyCoverageService>().HasFullCoverage(mapPage.mapControl.MapTypeId));
            });
        }

        [Fact]
        public void AGpxFileOpenedWithTheAppIsImportedOnceItHasStarted()
        {
            var file = Path.Combine(Path.GetTempPath(), "omn3-hills-" + Guid.NewGuid().ToString("N") + ".gpx");
            File.WriteAllText(file, "<gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\"><wpt lat=\"54.6013\" lon=\"-3.1347\"><name>Keswick</name></wpt></gpx>");
            StartAsANewUser<MainMapPage>(new Intent(Intent.ActionView, Android.Net.Uri.FromFile(new Java.IO.File(file))), mapPage =>
            {
                // ImportPath goes back to null once the app has imported the file.
                Forms.RunUntil(() => App.SharedApp.ImportPath == null, Patience);
                var gpx = OMN2.Map.GPXManager.GPXS.Single(g => g.FileName == Path.GetFileNameWithoutExtension(file));
                Assert.Equal("Keswick", gpx.Waypoints.Single().name);
                // The map is centred on the file's data.
                var centre = mapPage.mapControl.GetCentreAsync().Result;
                // The range is about 0.01 degree either side of the waypoint's 54.6013.
                Assert.InRange(centre.latitudeValue, 54.59, 54.61);
            });
        }

        /// <summary>
        /// The desktop host shows the layout with side panels in place of the phone's map page;
        /// its toolbar switches the panels through the app's toggles.
        /// </summary>
        [Fact]
        public void OnTheDesktopTheStartShowsTheLayoutAndItsToolbarOpensAPanel()
        {
            var phoneDisplay = DeviceDisplay.MainDisplayInfo;
            // The desktop mode and the display size are process-wide, so finally puts both back.
            Forms.SetDesktop(true);
            DeviceDisplay.MainDisplayInfo = new DisplayInfo(1280, 800, 1, DisplayRotation.Rotation0);
            try
            {
                StartAsANewUser<HomePage>(new Intent("android.intent.action.MAIN"), home =>
                {
                    var model = Assert.IsType<HomeViewModel>(home.BindingContext);
                    Assert.False(model.ShowRightPanel);
                    Assert.Same(home.GetMap().MapControl, StaticDataNew.Map);

                    Task open = null;
                    // The toggle runs on the main looper and returns a task, which is waited for
                    // off that thread.
                    Android.OS.Looper.MainLooper.RunAsMain(() => open = StaticDataNew.RightPanelToggle(PanelType.PANEL_PREFERENCES));
                    Forms.RunUntil(() => open.IsCompleted, Patience);
                    // Rethrows anything the toggle threw, instead of only seeing that it finished.
                    open.GetAwaiter().GetResult();
                    Assert.True(model.ShowRightPanel);
                    Assert.Equal("Preferences", model.RightPanelHeader);
                    Assert.Contains(home.FindByName<StackLayout>("StkRightPanelContent").Descendants(), e => e.StyleId == "PickerSettings");
                });
            }
            finally
            {
                Forms.SetDesktop(false);
                DeviceDisplay.MainDisplayInfo = phoneDisplay;
            }
        }

        /// <summary>
        /// Runs the app's real start against a local cloud server, then puts the process-wide state
        /// back, whatever happens.
        /// </summary>
        private static void StartAsANewUser<TPage>(Intent intent, Action<TPage> check) where TPage : Page
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var previousApp = Application.Current;
            var previousProvider = Startup.ServiceProvider;
            var previousCollection = Startup.ServiceCollection;
            var previousConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            var previousHome = Environment.GetEnvironmentVariable("OMN3_HOME");
            var phone = Path.Combine(Path.GetTempPath(), "omn3-startuptests-" + Guid.NewGuid().ToString("N"));
            IServiceProvider appProvider = null;
            MainActivity activity = null;
            // The server is disposed only after finally has torn the activity down.
            using (var server = new CloudTests.Server())
            {
                try
                {
                    // A phone the app has never run on; its app folders exist, as a phone's do.
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(phone, "config")).FullName);
                    Environment.SetEnvironmentVariable("OMN3_HOME", Directory.CreateDirectory(Path.Combine(phone, "home")).FullName);
                    // Cleared so the wait below sees this start finish, not an earlier one.
                    StaticDataNew.StartupComplete = false;

                    activity = new MainActivity { Intent = intent };
                    activity.PerformCreate(null);
                    Assert.IsType<App>(Application.Current);
                    // PerformCreate alone builds the App and shows only the splash. The login and
                    // sync come with start and resume.
                    Assert.IsType<Splash>(Application.Current.MainPage);

                    // The app's cloud is this test's stand-in: the same services, with the
                    // database link to the server's address.
                    appProvider = Startup.ServiceProvider;
                    var services = new ServiceCollection();
                    // Swapping the provider before PerformStart means the start's first cloud call
                    // already goes to the test server.
                    foreach (var descriptor in Startup.ServiceCollection.Where(d => d.ServiceType != typeof(IDatabaseService)))
                        ((ICollection<ServiceDescriptor>)services).Add(descriptor);
                    var db = new DatabaseService(server.Url, new HttpClientHandler());
                    server.Devices.Add(db);
                    services.AddSingleton<IDatabaseService>(db);
                    Startup.ServiceProvider = services.BuildServiceProvider();

                    activity.PerformStart();
                    activity.PerformResume();

                    // No account is stored, so the start waits on the login page.
                    Forms.RunUntil(() => Application.Current.MainPage is Login, Patience);
                    var login = Assert.IsType<Login>(Application.Current.MainPage);
                    var model = (LoginViewModel)login.BindingContext;
                    // Switches the page to account creation, which the button text then confirms.
                    model.LoginSigninCommand.Execute(null);
                    Assert.Equal("Create Account", login.FindByName<Button>("BtnLogin").Text);
                    // A unique email, so each run makes a new account.
                    var email = "walker-" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.org";
                    login.FindByName<Entry>("TxtEmail").Text = email;
                    login.FindByName<Entry>("TxtPassword").Text = "hills-Pass1";
                    Assert.True(Platform.PerformClick(login.FindByName<Button>("BtnLogin")));

                    // The desktop layout's Find panel may ask whether to download its data: no.
                    Forms.RunUntil(() => StaticDataNew.StartupComplete || SfPopupLayout.OpenPopups.Count > 0, Patience);
                    // ToList takes the buttons first, since a click may close its popup and change
                    // OpenPopups.
                    foreach (var no in SfPopupLayout.OpenPopups.SelectMany(p => p.PopupView.Content.Descendants()).OfType<Button>().Where(b => b.Text == "No").ToList())
                        Android.OS.Looper.MainLooper.RunAsMain(() => ((IButtonController)no).SendClicked());

                    Forms.RunUntil(() => StaticDataNew.StartupComplete, Patience);
                    Assert.True(StaticDataNew.StartupComplete, "The start did not finish.");
                    // A real account id from the server, not a default.
                    Assert.True(StaticSettings.UserId > 1);
                    Assert.Equal(email, StaticSettings.Email);

                    var navigation = Assert.IsType<NavigationPage>(Application.Current.MainPage);
                    var mapPage = Assert.IsType<TPage>(navigation.RootPage);
                    // A new user holds only the free Standard Maps, so the app offers a
                    // subscription over the map; billing has no purchase of theirs.
                    var cart = Assert.IsType<Cart>(navigation.CurrentPage);
                    // The cart is closed with its close image, the way a user taps it.
                    var close = cart.Descendants().OfType<Image>().Single(i => (i.Source as FileImageSource)?.File == "close_cart.png");
                    Android.OS.Looper.MainLooper.RunAsMain(() => close.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(close));
                    Forms.RunUntil(() => navigation.CurrentPage == mapPage, Patience);
                    Assert.Same(mapPage, navigation.CurrentPage);

                    check(mapPage);
                }
                finally
                {
                    if (activity != null)
                    {
                        // Pause, stop and destroy come in Android's order, so the app's lifecycle
                        // handlers run as on a phone.
                        activity.PerformPause();
                        activity.PerformStop();
                        activity.PerformDestroy();
                        // A canvas with no size draws nothing, so the map stops repainting.
                        var canvas = (Application.Current?.MainPage as NavigationPage)?.RootPage.Descendants().OfType<SKCanvasView>().FirstOrDefault();
                        Android.OS.Looper.MainLooper.RunAsMain(() => canvas?.Layout(Rectangle.Zero));
                        // Runs whatever the teardown queued before state is put back.
                        Forms.RunPending();
                    }

                    if (previousApp != null)
                        Application.Current = previousApp;
                    // If there was no provider before, the app's own one is kept. The test
                    // server's provider is not, since the server is about to be disposed.
                    Startup.ServiceProvider = previousProvider ?? appProvider;
                    Startup.ServiceCollection = previousCollection ?? Startup.ServiceCollection;
                    // XDG_CONFIG_HOME is put back only if it was set. SettingsTests keeps its
                    // folder in it.
                    if (previousConfig != null)
                        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfig);
                    // Setting null removes OMN3_HOME if it did not exist before.
                    Environment.SetEnvironmentVariable("OMN3_HOME", previousHome);
                }
            }
        }
    }
}
