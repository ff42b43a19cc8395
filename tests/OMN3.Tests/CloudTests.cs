using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN3.Services;
using OMN3.Util;
using OMN3.ViewModels;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Interfaces.CoreWindows;
using OMN3Core.Services;
using omn3Functions.Shared.Suppot.Interfaces;
using omn3Functions.Shared.Suppot.Services;
using SkiaSharp;
using Xamarin.Essentials;
using Xunit;

namespace OMN3.Tests
{
    /// <summary>
    /// The cloud jobs through DatabaseService against the CloudServer stand-in, which each test
    /// class starts on a free port with its own data folder. Startup.ServiceProvider and
    /// StaticSettings are process-wide, so a "device" (its own data folder and local store) is
    /// made current before it is used.
    /// </summary>
    [Collection("App")]
    public class CloudTests : IClassFixture<CloudTests.Server>
    {
        /// <summary>
        /// Each awaited call may take 60 s, so a call that hangs fails its test instead of stalling
        /// the run.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);
        private readonly Server _server;

        public CloudTests(Server server)
        {
            _server = server;
        }

        [Fact]
        public async Task AnAccountCreatedInTheAppLogsInFromAnotherDevice()
        {
            var email = NewEmail();
            var phone = await Device.StartAsync(_server, email, "first-Pass1");
            Assert.True(await phone.Db.CreateAccountAsync().WaitAsync(Patience));
            var userId = StaticSettings.UserId;
            // A fresh server gives its first account id 2 (see
            // OnlyTheUsersOwnSubscriptionsInTheirDatesCount), so a real account id is above 1.
            Assert.True(userId > 1);
            // The email is taken now.
            Assert.False(await phone.Db.CreateAccountAsync().WaitAsync(Patience));

            // A new folder and store with the same credentials; logging in there must give the
            // same UserId.
            var tablet = await Device.StartAsync(_server, email, "first-Pass1");
            Assert.True(await tablet.Db.LoginIfNotLoggedInAsync().WaitAsync(Patience));
            Assert.Equal(userId, StaticSettings.UserId);
            // The token from Auth is what the signed-in APIs accept.
            var urls = await tablet.Db.GetDownloadUrlsAsync(2).WaitAsync(Patience);
            Assert.NotNull(urls);
            // The tiles URL ends with the map type id that was asked for.
            Assert.EndsWith("/tiles/2/", urls.Tiles1);
        }

        [Fact]
        public async Task AWrongPasswordIsRefusedAndLeavesTheDeviceSignedOut()
        {
            var email = NewEmail();
            var phone = await Device.StartAsync(_server, email, "right-Pass1");
            Assert.True(await phone.Db.CreateAccountAsync().WaitAsync(Patience));

            var other = await Device.StartAsync(_server, email, "wrong-Pass1");
            Assert.False(await other.Db.LoginIfNotLoggedInAsync().WaitAsync(Patience));
            // A refused login leaves no user and no token, so the signed-in APIs give nothing.
            Assert.Null(other.Db.CurrentUser);
            Assert.Null(await other.Db.GetDownloadUrlsAsync(2).WaitAsync(Patience));
        }

        [Fact]
        public async Task AGpxSavedByOneDeviceIsPulledByAFreshOne()
        {
            var email = NewEmail();
            var phone = await Device.SignUpAsync(_server, email);
            var gpx = new GpxDb("walk.gpx", "My Routes") { UserId = (int)StaticSettings.UserId, GpxBytes = Bytes("walk v1") };
            await phone.Db.SaveGpxAsync(gpx).WaitAsync(Patience);
            // SaveGpxAsync stores only locally: the tablet sees nothing until this sync has pushed
            // the file and its own sync has pulled it.
            await phone.Db.SyncDbGPXAsync().WaitAsync(Patience);

            var tablet = await Device.SignInAsync(_server, email);
            Assert.Empty(await tablet.Db.GetGpxFilesAsync("My Routes").WaitAsync(Patience));
            await tablet.Db.SyncDbGPXAsync().WaitAsync(Patience);

            Assert.Equal(new[] { "walk.gpx" }, await tablet.Db.GetGpxFilesAsync("My Routes").WaitAsync(Patience));
            var ids = await tablet.Db.GetGpxFilesIdsAsync("My Routes", "walk.gpx").WaitAsync(Patience);
            // The tablet's row keeps the id the phone gave it, which is how the same GPX is
            // matched across devices.
            Assert.Equal(new[] { gpx.Id }, ids);
            var pulled = (await tablet.Db.GetGpxDbCollectionAsync(gpx.Id).WaitAsync(Patience)).Single();
            Assert.Equal(Bytes("walk v1"), pulled.GpxBytes);
        }

        [Fact]
        public async Task AStaleUpdateGivesWayToTheServersCopy()
        {
            var email = NewEmail();
            var phone = await Device.SignUpAsync(_server, email);
            var gpx = new GpxDb("ride.gpx", "Rides") { UserId = (int)StaticSettings.UserId, GpxBytes = Bytes("v1") };
            await phone.Db.SaveGpxAsync(gpx).WaitAsync(Patience);
            await phone.Db.SyncDbGPXAsync().WaitAsync(Patience);

            var tablet = await Device.SignInAsync(_server, email);
            await tablet.Db.SyncDbGPXAsync().WaitAsync(Patience);
            var onTablet = (await tablet.Db.GetGpxDbCollectionAsync(gpx.Id).WaitAsync(Patience)).Single();
            onTablet.GpxBytes = Bytes("v2 from the tablet");
            await tablet.Db.UpdateGpxAsync(onTablet).WaitAsync(Patience);
            await tablet.Db.SyncDbGPXAsync().WaitAsync(Patience);

            // The phone still holds the version it pushed, which the server has since replaced.
            await phone.ActivateAsync();
            var onPhone = (await phone.Db.GetGpxDbCollectionAsync(gpx.Id).WaitAsync(Patience)).Single();
            onPhone.GpxBytes = Bytes("v3 from the phone");
            await phone.Db.UpdateGpxAsync(onPhone).WaitAsync(Patience);
            await phone.Db.SyncDbGPXAsync().WaitAsync(Patience);

            var kept = (await phone.Db.GetGpxDbCollectionAsync(gpx.Id).WaitAsync(Patience)).Single();
            // The phone's update was based on a copy the server had already replaced, so v3 is
            // dropped and the tablet's v2 is pulled back.
            Assert.Equal(Bytes("v2 from the tablet"), kept.GpxBytes);
        }

        [Fact]
        public async Task ADeletedGpxLeavesTheOtherDeviceAndComesBackWhenUndeleted()
        {
            var email = NewEmail();
            var phone = await Device.SignUpAsync(_server, email);
            var gpx = new GpxDb("old.gpx", "Archive") { UserId = (int)StaticSettings.UserId, GpxBytes = Bytes("old") };
            await phone.Db.SaveGpxAsync(gpx).WaitAsync(Patience);
            await phone.Db.SyncDbGPXAsync().WaitAsync(Patience);

            var tablet = await Device.SignInAsync(_server, email);
            await tablet.Db.SyncDbGPXAsync().WaitAsync(Patience);
            Assert.Single(await tablet.Db.GetGpxDbCollectionAsync(gpx.Id).WaitAsync(Patience));

            // StaticSettings and Startup.ServiceProvider still belong to the tablet until the
            // phone is activated again.
            await phone.ActivateAsync();
            var onPhone = (await phone.Db.GetGpxDbCollectionAsync(gpx.Id).WaitAsync(Patience)).Single();
            await phone.Db.DeleteGpxAsync(onPhone).WaitAsync(Patience);
            await phone.Db.SyncDbGPXAsync().WaitAsync(Patience);
            // After the sync, the server no longer returns the deleted GPX.
            Assert.Null(await phone.Db.GetServerGpxAsync(gpx.Id).WaitAsync(Patience));

            await tablet.ActivateAsync();
            await tablet.Db.SyncDbGPXAsync().WaitAsync(Patience);
            Assert.Empty(await tablet.Db.GetGpxDbCollectionAsync(gpx.Id).WaitAsync(Patience));

            // Undeleting brings back the server's bytes; an id the server never had gives false.
            Assert.True(await tablet.Db.UndeleteGpxDbAsync(gpx.Id).WaitAsync(Patience));
            Assert.Equal(Bytes("old"), (await tablet.Db.GetGpxDbCollectionAsync(gpx.Id).WaitAsync(Patience)).Single().GpxBytes);
            Assert.False(await tablet.Db.UndeleteGpxDbAsync("no-such-gpx").WaitAsync(Patience));
        }

        [Fact]
        public async Task ANewUserPullsTheStandardMapsSubscription()
        {
            await Device.SignUpAsync(_server, NewEmail());
            var userId = StaticSettings.UserId;
            var db = Device.Current.Db;
            // A new account holds no subscriptions until they are synced.
            Assert.Empty(await db.GetSubscriptionsAsync(userId).WaitAsync(Patience));

            await db.SyncSubscriptionsAsync().WaitAsync(Patience);

            var subscription = Assert.Single(await db.GetSubscriptionsAsync(userId).WaitAsync(Patience));
            Assert.Equal("Standard Maps", subscription.Name);
            // The Standard Maps row is stored under StandardMapSubscriptionId as its UserId, not
            // under the user's id.
            Assert.Equal(db.StandardMapSubscriptionId(), subscription.UserId);
            Assert.Equal("100", subscription.MibProductIds);
        }

        [Fact]
        public async Task OnlyTheUsersOwnSubscriptionsInTheirDatesCount()
        {
            // A server of this test's own: its seed holds subscriptions of the first two accounts
            // a fresh server makes (ids 2 and 3).
            var seed = SeedWith(
                Subscription("s-live", "Premium", 2, "2020-01-01", "2099-12-31"),
                Subscription("s-expired", "Old Premium", 2, "2019-01-01", "2021-01-01"),
                Subscription("s-later", "Next Premium", 2, "2099-01-01", "2099-12-31"),
                Subscription("s-other", "Other Premium", 3, "2020-01-01", "2099-12-31"));
            // This server is disposed at the end of the block, so its accounts start from the
            // first ids, which the seed rows rely on.
            using (var server = new Server(seed))
            {
                // The constructor returns only once the server answers, so the seed file is no
                // longer needed.
                File.Delete(seed);
                var mine = await Device.SignUpAsync(server, NewEmail());
                // The order of sign-ups fixes the ids: the first account is 2 and the second is 3,
                // as the seed rows expect.
                Assert.Equal(2, StaticSettings.UserId);
                await Device.SignUpAsync(server, NewEmail());
                Assert.Equal(3, StaticSettings.UserId);
                // The second sign-up made its own device current, so the first device is activated
                // again.
                await mine.ActivateAsync();
                var db = mine.Db;

                await db.SyncSubscriptionsAsync().WaitAsync(Patience);

                // GetSubsAsync lists every stored row of user 2, expired and not-yet-started ones
                // included, but never user 3's row. The fourth id is not one of the rows added
                // here.
                var stored = await db.GetSubsAsync(2).WaitAsync(Patience);
                // Ordinal order puts the digit-led id before the ones starting with "s".
                Assert.Equal(new[] { "157730", "s-expired", "s-later", "s-live" }, stored.Select(s => s.Id).OrderBy(i => i, StringComparer.Ordinal));
                var current = await db.GetSubscriptionsAsync(2).WaitAsync(Patience);
                // Only subscriptions whose span includes now count: s-expired has ended and
                // s-later has not begun.
                Assert.Equal(new[] { "Premium", "Standard Maps" }, current.Select(s => s.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public async Task AFullSyncKeepsTheMapsAndCoveragesOfTheUsersSubscriptions()
        {
            await Device.SignUpAsync(_server, NewEmail());
            var db = Device.Current.Db;

            await db.SyncAsync(true, StaticSettings.UserId).WaitAsync(Patience);

            Assert.Equal(new[] { 1, 2, 3, 4 }, (await db.GetMapTypeIdsAsync().WaitAsync(Patience)).OrderBy(i => i));
            // Standard Maps gives product 100's maps (map type 2) and the whole of map types 3 and 4.
            var maps = await db.GetMyMapsAsync().WaitAsync(Patience);
            Assert.Equal(new[] { "100-5001", "100-5002", "100-5003", "100-5004" }, maps.Select(m => m.MapId).OrderBy(i => i, StringComparer.Ordinal));
            var coverages = await db.GetMyCoveragesAsync().WaitAsync(Patience);
            Assert.Equal(new[] { 1, 2, 3, 4 }, coverages.Select(c => c.Id).OrderBy(i => i));
            Assert.Equal(new[] { 3, 4 }, coverages.Where(c => MyCoverageBytes.Load(c.MyCoverageBytes).FullCoverage).Select(c => c.Id).OrderBy(i => i));
            Assert.Equal("Lake District 1:50 000", (await db.GetMyMapDbAsync("100-5001").WaitAsync(Patience)).mapName);
        }

        [Fact]
        public async Task IconsOfTheSameNameAreMergedKeepingTheYoungest()
        {
            await Device.SignUpAsync(_server, NewEmail());
            var userId = StaticSettings.UserId;
            var db = Device.Current.Db;
            // Both rows share a name, and the one ending in 200 is the one expected to survive the
            // merge.
            await db.InsertIconAsync(new IconDb("Mine##0##Tent", userId + "-tent-100") { UserId = (int)userId, IconBytes = Bytes("a") });
            await db.InsertIconAsync(new IconDb("Mine##0##Tent", userId + "-tent-200") { UserId = (int)userId, IconBytes = Bytes("b") });

            // The merge runs under the service lock; it must not wait for that lock again.
            await db.SyncIconsAsync(false, userId).WaitAsync(Patience);

            var icon = Assert.Single(await db.GetIconsAsync().WaitAsync(Patience));
            Assert.Equal(userId + "-tent-200", icon.Item1);
            Assert.Null(await db.GetIconAsync(userId + "-tent-100").WaitAsync(Patience));
        }

        [Fact]
        public async Task AnImageImportedIntoAnExpandedIconFolderIsStoredAndListedUnderIt()
        {
            await MapTests.BootAsync();
            await Device.SignUpAsync(_server, NewEmail());
            var file = Path.Combine(_server.NewFolder(), "Cairn.png");
            // Any decodable image will do; a blank 8 by 8 PNG is enough.
            using (var image = SKImage.FromBitmap(new SKBitmap(8, 8)))
                File.WriteAllBytes(file, image.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            var icons = new IconManagerViewModel();
            await icons.InitAsync(SelectCommandEnum.GPXManager).WaitAsync(Patience);
            await IconManager.AddFolderAsync("Hill Icons");
            var folder = icons.Folders.Single(f => f.FolderName == "Hill Icons");
            // Expanding and selecting the folder makes it the one the import goes into.
            folder.IsExpanded = true;
            icons.SelectedFolderIndexValue = icons.Folders.IndexOf(folder);
            // The list is rebuilt once the import has finished, not while the picker is open.
            var listed = new TaskCompletionSource();
            icons.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(icons.Items)) listed.TrySetResult(); };
            // Answers the file picker with the file at once, so no picker UI is shown.
            Action<PickOptions, TaskCompletionSource<IEnumerable<FileResult>>> user = (options, answer) => answer.SetResult(new[] { new FileResult(file) });
            FilePicker.PickRequested += user;
            try
            {
                icons.ImportCommand.Execute(null);
                await listed.Task.WaitAsync(Patience);
            }
            finally
            {
                // Unhooked even on failure, so later tests are not answered with this file.
                FilePicker.PickRequested -= user;
            }

            var listedIcon = Assert.Single(icons.Items.OfType<MelvatraIcon>(), i => i.DisplayName == "Cairn");
            // An imported icon is listed directly under its expanded folder.
            Assert.Equal(icons.Items.IndexOf(folder) + 1, icons.Items.IndexOf(listedIcon));
            // The stored name is folder, favourite flag and icon name joined by "##"; the flag is
            // False here and True once the icon is made a favourite.
            Assert.Single(await Device.Current.Db.GetIconsAsync("Hill Icons##False##Cairn").WaitAsync(Patience));

            // Made a favourite once the folders are read again, before its image is drawn, it is
            // stored under its new name.
            await IconManager.ReLoadAsync();
            IconManager.IconFolders.Single(f => f.FolderName == "Hill Icons").Icons.Single(i => i.DisplayName == "Cairn").IsSelected = true;
            await IconManager.MarkFavouriteAsync();
            Assert.Single(await Device.Current.Db.GetIconsAsync("Hill Icons##True##Cairn").WaitAsync(Patience));
        }

        [Fact]
        public async Task DeletingTheDatabaseForgetsTheStoredCoverages()
        {
            await Device.SignUpAsync(_server, NewEmail());
            var db = Device.Current.Db;
            await db.SaveMyCoveragesAsync(new List<MyCoverageDb> { new MyCoverageDb { Id = 2, MyCoverageBytes = Bytes("coverage") } }).WaitAsync(Patience);
            Assert.Equal(2, Assert.Single(await db.GetMyCoveragesAsync().WaitAsync(Patience)).Id);

            await db.DeleteDatabaseAsync().WaitAsync(Patience);

            Assert.Empty(await db.GetMyCoveragesAsync().WaitAsync(Patience));
        }

        [Fact]
        public async Task MyAccountKeepsOnlyAPasswordTheCloudTakes()
        {
            await Device.SignUpAsync(_server, NewEmail());
            // The password prompt and its messages are Forms popups.
            Xamarin.Forms.Forms.Init(null, null);
            var settings = new OMN3.ViewModels.SettingsViewModel();

            // The user types the password into the prompt and presses OK; any message that
            // follows is closed with Ok. Returns the message's texts, or null.
            async Task<string> EnterAsync(string password)
            {
                // Not awaited yet: the prompt stays open until its button is pressed, and the loop
                // below presses it.
                var entering = settings.EnterPasswordAsync();
                string message = null;
                // First the password is typed and OK pressed, then any message that follows is
                // read and closed with Ok.
                foreach (var (text, button) in new[] { (password, "OK"), (null, "Ok") })
                {
                    Xamarin.Forms.Forms.RunUntil(() => entering.IsCompleted || Syncfusion.XForms.PopupLayout.SfPopupLayout.OpenPopups.Any(), Patience);
                    var popup = Syncfusion.XForms.PopupLayout.SfPopupLayout.OpenPopups.LastOrDefault()?.PopupView.Content;
                    // With no popup open, nothing is left to answer; a password that is accepted
                    // shows no message.
                    if (popup == null)
                        break;
                    var views = popup.Descendants().ToList();
                    if (text != null)
                        views.OfType<Xamarin.Forms.Entry>().Single().Text = text;
                    else
                        message = string.Join("\n", views.OfType<Xamarin.Forms.Label>().Select(l => l.Text));
                    var ok = views.OfType<Xamarin.Forms.Button>().Single(b => b.Text == button);
                    // The click runs on the main looper, as a real tap would.
                    Android.OS.Looper.MainLooper.RunAsMain(() => ((Xamarin.Forms.IButtonController)ok).SendClicked());
                }
                Xamarin.Forms.Forms.RunUntil(() => entering.IsCompleted, Patience);
                await entering;
                return message;
            }

            Assert.Contains("The password could not be used to log in to your Melvatra account.", await EnterAsync("wrong-Pass1"));
            // A refused password leaves the stored one unchanged.
            Assert.Equal("walk-Pass1", StaticSettings.Password);
            Assert.Null(await EnterAsync("walk-Pass1"));
            Assert.Equal("walk-Pass1", StaticSettings.Password);
        }

        private static string NewEmail()
        {
            // The email is new on each call because the fixture's server keeps its accounts across
            // the tests of the class.
            return "walker-" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.org";
        }

        private static byte[] Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        private static JsonObject Subscription(string id, string name, int userId, string start, string end)
        {
            // SubBytes holds a "$json" object that repeats Name and UserId and adds the products
            // and the span. The span's dates become midnight UTC through the "T00:00:00Z" suffix.
            return new JsonObject
            {
                ["id"] = id, ["Name"] = name, ["UserId"] = userId,
                ["SubBytes"] = new JsonObject
                {
                    ["$json"] = new JsonObject
                    {
                        ["Name"] = name, ["UserId"] = userId, ["MapTypeIds"] = "1", ["MibProductIds"] = "200",
                        ["DesktopDownload"] = false, ["StartDate"] = start + "T00:00:00Z", ["EndDate"] = end + "T00:00:00Z"
                    }
                }
            };
        }

        /// <summary>The server's own seed with these rows added to OMN3Subs, as a temporary file.</summary>
        private static string SeedWith(params JsonObject[] subscriptions)
        {
            // Reads the seed.json that sits next to CloudServer.dll.
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Server.Program()), "seed.json")));
            var rows = (JsonArray)seed["tables"]["OMN3Subs"];
            foreach (var row in subscriptions)
            {
                rows.Add(row);
            }

            // GetTempFileName creates the file; the caller deletes it once the server has started.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, seed.ToJsonString());
            return path;
        }

        /// <summary>
        /// One installation of the app: its folder, settings and DatabaseService, registered as
        /// Startup registers them.
        /// </summary>
        private sealed class Device
        {
            private readonly IServiceProvider _provider;
            private readonly Credential _credential;
            /// <summary>
            /// Stays -1 until a sign-up or sign-in; ActivateAsync restores only a positive id.
            /// </summary>
            private long _userId = -1;

            private Device(Server server, string email, string password)
            {
                var home = server.NewFolder();
                var settings = new AppSettings
                {
                    ParentDirectory = home,
                    DataDirectory = Path.Combine(home, "data"),
                    OMN3LocalData = "maps"
                };
                Directory.CreateDirectory(settings.DataDirectory);
                Db = new DatabaseService(server.Url, new HttpClientHandler());
                var mapTypes = new MapTypeService();
                mapTypes.Init();
                var services = new ServiceCollection();
                services.AddSingleton<IAppSettings>(settings);
                services.AddSingleton<IMapTypeService>(mapTypes);
                services.AddSingleton<IMyMapsService>(new MyMapsService());
                services.AddSingleton<IMyCoverageService>(new OMN3.macOS.Services.MyCoverageService());
                services.AddSingleton<ITileCacheService>(new TileCacheService(settings, new TileIO(), mapTypes));
                services.AddSingleton<IDatabaseService>(Db);
                services.AddSingleton<IMessageBoxService>(new OMN3.Services.MessageBoxService());
                _provider = services.BuildServiceProvider();
                _credential = new Credential(email, password);
                // Registered so that the server's Dispose closes this database.
                server.Devices.Add(Db);
            }

            public static Device Current { get; private set; }

            public DatabaseService Db { get; }

            public static async Task<Device> StartAsync(Server server, string email, string password)
            {
                var device = new Device(server, email, password);
                await device.ActivateAsync();
                return device;
            }

            public static async Task<Device> SignUpAsync(Server server, string email)
            {
                var device = await StartAsync(server, email, "walk-Pass1");
                Assert.True(await device.Db.CreateAccountAsync().WaitAsync(Patience));
                Assert.True(await device.Db.LoginIfNotLoggedInAsync().WaitAsync(Patience));
                device._userId = StaticSettings.UserId;
                return device;
            }

            public static async Task<Device> SignInAsync(Server server, string email)
            {
                var device = await StartAsync(server, email, "walk-Pass1");
                Assert.True(await device.Db.LoginIfNotLoggedInAsync().WaitAsync(Patience));
                device._userId = StaticSettings.UserId;
                return device;
            }

            /// <summary>Makes this device the one the app's static settings and services belong to.</summary>
            public async Task ActivateAsync()
            {
                if (Current != null && Current != this)
                {
                    // The outgoing device keeps the user id it had, so activating it again
                    // restores that id.
                    Current._userId = StaticSettings.UserId;
                }

                Current = this;
                Startup.ServiceProvider = _provider;
                // The credentials and user id are set after Initialize, so they are the last
                // values written.
                await StaticSettings.Initialize();
                StaticSettings.Credentials = _credential;
                if (_userId > 0)
                {
                    StaticSettings.UserId = _userId;
                }
            }
        }

        /// <summary>
        /// The CloudServer stand-in (built through the tests project's reference to it) on a free
        /// port of 127.0.0.1, with a temporary data folder; stopped and removed on Dispose.
        /// </summary>
        public sealed class Server : IDisposable
        {
            private readonly Process _process;
            private readonly string _root;
            private readonly StringBuilder _output = new StringBuilder();
            private int _folders;

            public Server() : this(null)
            {
            }

            internal Server(string seedFile)
            {
                // Folders under the root are numbered 0, 1, 2 and so on. Folder 0 goes to the
                // server's --data argument, and device folders start at 1.
                _root = Directory.CreateTempSubdirectory("omn3-cloud-").FullName;
                var port = FreePort();
                Url = "http://127.0.0.1:" + port + "/";
                var start = new ProcessStartInfo(DotnetHost())
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                // ArgumentList passes each value as one argument, so paths with spaces need no
                // quoting.
                foreach (var argument in new[] { Program(), "--urls", Url, "--data", NewFolder() })
                {
                    start.ArgumentList.Add(argument);
                }

                if (seedFile != null)
                {
                    start.ArgumentList.Add("--seed");
                    start.ArgumentList.Add(seedFile);
                }

                _process = Process.Start(start);
                // Output and error are read as they come and kept for the message shown if the
                // start fails.
                _process.OutputDataReceived += (s, e) => Keep(e.Data);
                _process.ErrorDataReceived += (s, e) => Keep(e.Data);
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
                WaitUntilServing();
            }

            public string Url { get; }

            /// <summary>The local databases of the devices that used this server, closed on Dispose.</summary>
            internal List<DatabaseService> Devices { get; } = new List<DatabaseService>();

            /// <summary>A new folder under this server's temporary folder, removed on Dispose.</summary>
            internal string NewFolder()
            {
                return Directory.CreateDirectory(Path.Combine(_root, (_folders++).ToString())).FullName;
            }

            public void Dispose()
            {
                try
                {
                    // The devices' databases are closed before the process and folder go.
                    Devices.ForEach(db => db.Dispose());
                    if (!_process.HasExited)
                    {
                        // Kill(true) also stops any child processes of the server.
                        _process.Kill(true);
                        _process.WaitForExit(10000);
                    }
                }
                finally
                {
                    _process.Dispose();
                    try
                    {
                        // A file still held open leaves the temporary folder behind instead of
                        // failing the test.
                        Directory.Delete(_root, true);
                    }
                    catch (IOException)
                    {
                    }
                }
            }

            /// <summary>
            /// CloudServer.dll as the build of this configuration left it:
            /// stubs/CloudServer/bin/CONFIGURATION/net10.0.
            /// </summary>
            public static string Program()
            {
                // The trailing separator is trimmed so Name is the last folder. For
                // ".../bin/Debug/net10.0/", Name is "net10.0" and the configuration is "Debug".
                var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
                var configuration = output.Parent.Name;
                // Walks up from the test output until a folder holds
                // stubs/CloudServer/CloudServer.csproj.
                for (var folder = output; folder != null; folder = folder.Parent)
                {
                    var project = Path.Combine(folder.FullName, "stubs", "CloudServer");
                    if (File.Exists(Path.Combine(project, "CloudServer.csproj")))
                    {
                        // The server is expected under the same configuration and target folder
                        // names as the tests.
                        var program = Path.Combine(project, "bin", configuration, output.Name, "CloudServer.dll");
                        Assert.True(File.Exists(program), "Not built: " + program);
                        return program;
                    }
                }

                throw new FileNotFoundException("stubs/CloudServer not found above " + output.FullName);
            }

            private static string DotnetHost()
            {
                var name = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "dotnet.exe" : "dotnet";
                // The runtime runs from DOTNET_ROOT/shared/Microsoft.NETCore.App/VERSION.
                var root = Path.GetFullPath(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "..", "..", ".."));
                var host = Path.Combine(root, name);
                // Falls back to DOTNET_HOST_PATH, then to "dotnet" found on the PATH.
                return File.Exists(host) ? host : Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? name;
            }

            private static int FreePort()
            {
                // Port 0 lets the system choose a free port.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }

            private void Keep(string line)
            {
                if (line != null)
                {
                    // The output and error handlers can run on different threads.
                    lock (_output)
                    {
                        _output.AppendLine(line);
                    }
                }
            }

            private void WaitUntilServing()
            {
                // Each try may take 2 s, with 100 ms between tries, for up to 60 s in all.
                using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) })
                {
                    var deadline = DateTime.UtcNow.AddSeconds(60);
                    while (DateTime.UtcNow < deadline)
                    {
                        // Once the process has exited it will never answer, so waiting stops and
                        // the failure is reported with its output.
                        if (_process.HasExited)
                        {
                            break;
                        }

                        try
                        {
                            // Any answer will do: the Auth API refuses a request without credentials.
                            http.GetAsync(Url + "api/Auth").GetAwaiter().GetResult().Dispose();
                            return;
                        }
                        catch (HttpRequestException)
                        {
                        }
                        catch (TaskCanceledException)
                        {
                        }

                        Thread.Sleep(100);
                    }
                }

                // The constructor is about to throw, so the object is never assigned and nothing
                // else would dispose it.
                Dispose();
                lock (_output)
                {
                    // Locked so that no handler appends to the output while it is being read.
                    throw new InvalidOperationException("CloudServer did not start:\n" + _output);
                }
            }
        }
    }
}
