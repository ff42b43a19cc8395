/*
 * Tests of the settings file and of app features that read it: units, grid reference text, GPS
 * speed, moving the maps folder, damaged or old settings files, GPX folders in the database and
 * the gazetteer. BootAsync creates the app once per process behind a semaphore, then restores its
 * service provider and reloads the settings before each test. WaitForSavedAsync polls the settings
 * file, since the view model saves without being awaited. Tests that change process-wide state,
 * such as StaticSettings values, environment variables and DontSaveSettings, put it back in
 * finally blocks or in their last steps.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN3.Models;
using OMN3.Util;
using OMN3.Utils;
using OMN3.ViewModels;
using OMN3Core.Find;
using Xamarin.Forms;
using Xunit;

// The tests share the app's process-wide state (Startup.ServiceProvider, StaticSettings, the
// current Application), so no two may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OMN3.Tests
{
    /// <summary>
    /// Sharing the "App" collection with the other app tests makes xUnit run these tests one after
    /// another with theirs.
    /// </summary>
    [Collection("App")]
    public class SettingsTests
    {
        /// <summary>
        /// A count of one makes the check of Application.Current and the creation of App one step,
        /// so two boots can never both create an App.
        /// </summary>
        private static readonly SemaphoreSlim BootAccess = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The service provider of the App this class created; it stays null when another class's
        /// App was already current, and then the current provider is kept.
        /// </summary>
        private static IServiceProvider _services;

        /// <summary>
        /// Creates the app as the activity does, with its data in a folder of its own, and loads
        /// the settings as start-up does.
        /// </summary>
        private static async Task<App> BootAsync()
        {
            // Invariant culture makes formatted numbers use a dot, so text such as "6.5 km/h"
            // compares the same on any machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            await BootAccess.WaitAsync();
            try
            {
                if (!(Application.Current is App))
                {
                    // A new GUID-named folder per process, so the app's data starts empty and no
                    // earlier run's settings are read.
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "omn3-settingstests-" + Guid.NewGuid().ToString("N")));
                    // With a null context, Forms.Context stays null and renderers fall back to
                    // Application.Context; a later Init only replaces the context, which
                    // AReplayedWalkShowsItsSpeedInKilometresPerHour relies on.
                    Forms.Init(null, null);
                    new App("appsettings.json");
                    _services = Startup.ServiceProvider;
                }
                // Other tests may have made another folder current since.
                Startup.ServiceProvider = _services ?? Startup.ServiceProvider;
                // Another test may have left this true; resetting it lets the view model's saves
                // reach the file.
                StaticDataNew.DontSaveSettings = false;
                // Reloads from the file each time, so in-memory values left by an earlier test
                // give way to what was saved.
                await StaticSettings.Initialize();
                return App.SharedApp;
            }
            finally
            {
                // Released in finally so a failing boot does not block every later test.
                BootAccess.Release();
            }
        }

        /// <summary>
        /// Follows StaticSettings.GetConfigPath, so it names the file of whichever config folder is
        /// current.
        /// </summary>
        private static string SettingsFile => Path.Combine(StaticSettings.GetConfigPath(), StaticSettingsXMLHelper.FileName);

        /// <summary>
        /// The settings view model saves without being awaited; this waits for the file to show
        /// the change.
        /// </summary>
        private static async Task<StaticSettingsXML> WaitForSavedAsync(Func<StaticSettingsXML, bool> aCondition)
        {
            StaticSettingsXML saved = null;
            // 100 tries 50 ms apart: about five seconds of waiting at most, plus load time.
            for (int i = 0; i < 100; i++)
            {
                if (File.Exists(SettingsFile))
                {
                    saved = await StaticSettingsXMLHelper.Load(StaticSettings.GetConfigPath());
                    // On a timeout the last copy loaded (or null) comes back, and the caller's
                    // Assert then fails.
                    if (aCondition(saved))
                        return saved;
                }
                await Task.Delay(50);
            }
            return saved;
        }

        [Fact]
        public async Task UnitChangedThroughSettingsIsSavedAndReadBack()
        {
            var app = await BootAsync();
            var settings = app.SettingsVM;
            // Going by the wait below, true gives kilometres; starting from km makes the switch to
            // miles a real change in the file.
            settings.UnitsDistanceImperialInverted = true;
            await WaitForSavedAsync(s => s.DistanceUnit == GDDistanceUnit.Km);

            settings.UnitsDistanceImperialInverted = false;

            var saved = await WaitForSavedAsync(s => s.DistanceUnit == GDDistanceUnit.Miles);
            Assert.Equal(GDDistanceUnit.Miles, saved.DistanceUnit);

            // Reading the settings again at start-up gives the unit back.
            await StaticSettings.Initialize();
            // After the reload, the property, the static flag and the unit label all agree with
            // the miles that were saved.
            Assert.False(settings.UnitsDistanceImperialInverted);
            Assert.True(StaticSettings.UnitsDistanceImperial);
            Assert.Equal("mi", settings.DistanceString);

            // Puts kilometres back in the shared config folder for the tests that follow.
            settings.UnitsDistanceImperialInverted = true;
            await WaitForSavedAsync(s => s.DistanceUnit == GDDistanceUnit.Km);
        }

        [Fact]
        public async Task ANewUserSeesAGridReferenceOfThePointAtOnce()
        {
            var app = await BootAsync();
            // A phone with no settings file yet.
            File.Delete(SettingsFile);
            // File.Delete does not throw on a missing file; Initialize then runs with no file, as
            // on first start.
            await StaticSettings.Initialize();

            // The long-press title of a point in central London.
            await app.MainVM.MousePositionChanged(new GPGrid_WGS84(51.5074, -0.1278), false);

            // StartsWith leaves whatever the title shows after the reference unchecked.
            Assert.StartsWith("TQ30028038", app.MainVM.MousePositionText);
            Assert.Contains(StaticSettings.OsgbPrecision, app.SettingsVM.Precision);

            // The Irish grid keeps its precision too: 10 m, five digits each, in Dublin.
            StaticSettings.Datum = GPDatum.NatGridIreland;
            await app.MainVM.MousePositionChanged(new GPGrid_WGS84(53.3498, -6.2603), false);
            // The datum goes back to OSGB before the Assert, so a failure still leaves later tests
            // on the British grid.
            StaticSettings.Datum = GPDatum.OSGB;
            Assert.StartsWith("3159023467", app.MainVM.MousePositionText);
        }

        [Fact]
        public async Task AReplayedWalkShowsItsSpeedInKilometresPerHour()
        {
            var app = await BootAsync();
            // A walk north at 1.8 m/s, one fix a second, replayed by the GPS.
            var walk = Path.Combine(Path.GetTempPath(), "omn3-walk-" + Guid.NewGuid().ToString("N") + ".gpx");
            // About 111195 m make one degree of latitude, so each step of 1.8 / 111195 degrees is
            // 1.8 m; one fix a second gives 1.8 m/s = 1.8 x 3.6 = 6.48 km/h, shown as 6.5.
            // Invariant formatting keeps the dot in the coordinates.
            File.WriteAllText(walk, "<gpx xmlns=\"http://www.topografix.com/GPX/1/1\"><trk><trkseg>" + string.Concat(Enumerable.Range(0, 5).Select(i =>
                FormattableString.Invariant($"<trkpt lat=\"{51.5 + i * 1.8 / 111195:F7}\" lon=\"-0.12\"><time>2026-06-01T10:00:0{i}Z</time></trkpt>"))) + "</trkseg></trk></gpx>");
            Environment.SetEnvironmentVariable("OMN3_GPS_REPLAY", walk);
            // The user has allowed the location before.
            await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
            StaticDataNew.StartupComplete = true;
            // The activity on screen, whose context the GPS asks for its location services.
            Forms.Init(new OMN3.Droid.MainActivity(), null);
            // The GPS button's view model, which hands each fix on to the stats bar.
            _ = app.GeolocationVM;
            // Taken from the provider the App built, so it is the same GPS service the view models
            // listen to.
            var connection = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetService<OMN3Core.Interfaces.IGPSConnectionService>(Startup.ServiceProvider);
            try
            {
                await connection.StartGPSAsync();
                // Fixes reach the stats bar through the main-thread queue, which only runs here;
                // RunUntil's false on a timeout is ignored and shows up as the Assert failing.
                Forms.RunUntil(() => !string.IsNullOrEmpty(StatsViewModel.SharedVM.Speed), TimeSpan.FromSeconds(10));

                Assert.Equal("6.5 km/h", StatsViewModel.SharedVM.Speed);
            }
            finally
            {
                // Stopping the GPS and clearing the variable keeps later tests from getting
                // replayed fixes.
                await connection.StopGPSAsync();
                Environment.SetEnvironmentVariable("OMN3_GPS_REPLAY", null);
            }
        }

        [Fact]
        public async Task MapsMovedToAFolderNotYetMadeLeaveTheOldOneEmpty()
        {
            await BootAsync();
            var previous = StaticSettings.PackagesFolder;
            var source = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "omn3-maps-" + Guid.NewGuid().ToString("N"))).FullName;
            // The file sits two folders deep, so the move must carry subfolders as well.
            Directory.CreateDirectory(Path.Combine(source, "2", "dbs"));
            File.WriteAllText(Path.Combine(source, "2", "dbs", "a.db3"), "map");
            // Only named here, not created: the move must make it.
            var target = Path.Combine(Path.GetTempPath(), "omn3-maps-" + Guid.NewGuid().ToString("N"));
            try
            {
                StaticSettings.PackagesFolder = source;
                var move = new CopyFilesViewModel { DestinationDirectory = target };
                // Execute only opens the question popup; the move starts when Yes is clicked.
                move.CopyCommand.Execute(null);
                // The user answers Yes to the question.
                var question = Syncfusion.XForms.PopupLayout.SfPopupLayout.OpenPopups.Last();
                var yes = question.PopupView.Content.Descendants().OfType<Button>().Single(b => b.Text == "Yes");
                // RunAsMain runs the click as the main thread would, where the popup's handler
                // expects to be.
                Android.OS.Looper.MainLooper.RunAsMain(() => ((IButtonController)yes).SendClicked());
                Forms.RunUntil(() => move.ProgressString == "Move Finished", TimeSpan.FromSeconds(10));

                Assert.Equal(target, StaticSettings.PackagesFolder);
                Assert.True(File.Exists(Path.Combine(target, "2", "dbs", "a.db3")));
                // The old folder is left in place but empty.
                Assert.Empty(Directory.GetFileSystemEntries(source));

                // A file that cannot be moved fails the move, and the maps stay where they are.
                var blocked = Path.Combine(Path.GetTempPath(), "omn3-maps-" + Guid.NewGuid().ToString("N"));
                // A folder at the file's destination path stands in the way of the move.
                Directory.CreateDirectory(Path.Combine(blocked, "2", "dbs", "a.db3"));
                move = new CopyFilesViewModel { DestinationDirectory = blocked };
                move.CopyCommand.Execute(null);
                question = Syncfusion.XForms.PopupLayout.SfPopupLayout.OpenPopups.Last();
                yes = question.PopupView.Content.Descendants().OfType<Button>().Single(b => b.Text == "Yes");
                Android.OS.Looper.MainLooper.RunAsMain(() => ((IButtonController)yes).SendClicked());
                Forms.RunUntil(() => move.ProgressString == "Move failed.", TimeSpan.FromSeconds(10));

                // Still the first move's destination: a failed move leaves the setting where it
                // was.
                Assert.Equal(target, StaticSettings.PackagesFolder);
            }
            finally
            {
                // Restored even when an Assert fails, since the setting is process-wide.
                StaticSettings.PackagesFolder = previous;
            }
        }

        [Fact]
        public async Task DamagedSettingsFileGivesDefaultsWithEveryColumn()
        {
            string folder = Path.Combine(Path.GetTempPath(), "omn3-settings-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Cut-off XML with a Zoom that is not a number.
            File.WriteAllText(Path.Combine(folder, StaticSettingsXMLHelper.FileName), "<StaticSettingsXML><Zoom>not a number");

            var settings = await StaticSettingsXMLHelper.Load(folder);

            Assert.Equal("Auto", settings.SupportedOrientation);
            // Defaults give one visible entry per column, not an empty array.
            Assert.Equal(StaticSettingsXML.Columns, settings.ColVisible.Length);
            Assert.All(settings.ColVisible, Assert.True);
        }

        [Fact]
        public async Task ColumnsSavedBeforeAColumnWasAddedAreExtended()
        {
            string folder = Path.Combine(Path.GetTempPath(), "omn3-settings-" + Guid.NewGuid().ToString("N"));
            // Two columns only, as a file from an older version with fewer columns would hold.
            var old = new StaticSettingsXML { ColVisible = new[] { false, true }, ColWidth = new[] { 120, 80 }, ColPosition = new[] { "1", "0" } };
            await StaticSettingsXMLHelper.Save(folder, old);

            var settings = await StaticSettingsXMLHelper.Load(folder);

            Assert.Equal(StaticSettingsXML.Columns, settings.ColVisible.Length);
            Assert.False(settings.ColVisible[0]);
            Assert.True(settings.ColVisible[1]);
            // Columns added past the saved ones are visible, and their width is -1; saved values
            // keep their places.
            Assert.True(settings.ColVisible[StaticSettingsXML.Columns - 1]);
            Assert.Equal(120, settings.ColWidth[0]);
            Assert.Equal(-1, settings.ColWidth[2]);
        }

        [Fact]
        public async Task WaypointInformationColumnIsSavedByItsPlace()
        {
            var app = await BootAsync();
            var settings = app.SettingsVM;

            settings.DeBearing = false;
            // Bearing is the eighth column (index 7); its neighbour at index 6 must stay visible.
            var saved = await WaitForSavedAsync(s => !s.ColVisible[7]);
            Assert.False(saved.ColVisible[7]);
            Assert.True(saved.ColVisible[6]);

            // Shows the bearing again, as the other tests expect.
            settings.DeBearing = true;
            saved = await WaitForSavedAsync(s => s.ColVisible[7]);
            Assert.True(saved.ColVisible[7]);
        }

        [Fact]
        public async Task SettingsAreNotSavedAfterTheFileWasReset()
        {
            await BootAsync();
            string folder = Path.Combine(Path.GetTempPath(), "omn3-settings-" + Guid.NewGuid().ToString("N"));
            try
            {
                // While true, Save writes nothing at all; it is process-wide, so finally resets
                // it.
                StaticDataNew.DontSaveSettings = true;
                await StaticSettingsXMLHelper.Save(folder, new StaticSettingsXML());
                Assert.False(File.Exists(Path.Combine(folder, StaticSettingsXMLHelper.FileName)));
            }
            finally
            {
                StaticDataNew.DontSaveSettings = false;
            }
        }

        [Fact]
        public async Task GpxFolderCreatedListsItsFile()
        {
            var app = await BootAsync();
            var open = app.OpenVM;
            string name = "Walks " + Guid.NewGuid().ToString("N").Substring(0, 6);

            var folder = await open.NewFolderAsync(name);

            Assert.NotNull(folder);
            Assert.Contains(open.Folders, f => f.Name == name);
            // A new folder holds one file, and it already has a database Id.
            var file = Assert.Single(folder.Gpxs);
            Assert.False(string.IsNullOrEmpty(file.Id));
            // The folder's file is also the sole entry of GpxFiles, the very same instance.
            Assert.Same(file, Assert.Single(open.GpxFiles));
            Assert.Same(folder, open.GetParentFolder(file));

            // A fresh list from the database shows the same folder and file.
            await open.PopulateFromDbAsync();
            var reloaded = open.Folders.Single(f => f.Name == name);
            Assert.Equal(file.Id, Assert.Single(reloaded.Gpxs).Id);
        }

        [Fact]
        public async Task FileMovedOrCopiedToAnotherFolder()
        {
            var app = await BootAsync();
            var open = app.OpenVM;
            string from = "From " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string to = "To " + Guid.NewGuid().ToString("N").Substring(0, 6);
            await open.NewFolderAsync(to);
            var file = Assert.Single((await open.NewFolderAsync(from)).Gpxs);

            // True copies: "from" keeps its one file and "to" now has two. False below moves it,
            // and the emptied "from" folder disappears.
            await open.MoveGpxFolderInDbAsync(file, to, true);
            Assert.Single(open.Folders.Single(f => f.Name == from).Gpxs);
            Assert.Equal(2, open.Folders.Single(f => f.Name == to).Gpxs.Count);

            await open.MoveGpxFolderInDbAsync(file, to, false);
            Assert.DoesNotContain(open.Folders, f => f.Name == from);
            Assert.Contains(open.Folders.Single(f => f.Name == to).Gpxs, g => g.Id == file.Id);
        }

        [Fact]
        public void GazetteerFindsNamesByTheirStartIgnoringCase()
        {
            string[] names = { "Aberdeen", "Ambleside", "Keswick", "Kendal", "Kentmere", "kent's bank", "Kirkby Lonsdale", "Zennor" };
            // Case-insensitive order puts "kent's bank" ("KENT'S", apostrophe below "M") between
            // "Kendal" and "Kentmere".
            var sorted = names.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
            string path = Path.Combine(Path.GetTempPath(), "omn3-gaz-" + Guid.NewGuid().ToString("N") + ".gaz");
            var text = new StringBuilder();
            for (int i = 0; i < sorted.Count; i++)
                text.Append(sorted[i]).Append('\t').Append((54 + i * 0.1).ToString(CultureInfo.InvariantCulture)).Append("\t-3.1\tCounty=Cumbria\n");
            File.WriteAllText(path, text.ToString());

            using (var file = new SortedListFile(path))
            {
                var kent = file.FindPlace("KENT").Select(p => p.Name).ToList();
                Assert.Equal(new[] { "kent's bank", "Kentmere" }, kent);
                Assert.Equal("Cumbria", file.FindPlace("Zen").Single().CustomColumns.Single(c => c.Name == "County").Value);
                // "a" matches both Aberdeen and Ambleside; Aberdeen comes first in the file's
                // order.
                Assert.Equal("Aberdeen", file.FindPlace("a").First().Name);
                // "Kx" falls between Kirkby Lonsdale and Zennor, and "Zz" past the last name; both
                // find nothing.
                Assert.Empty(file.FindPlace("Kx"));
                Assert.Empty(file.FindPlace("Zz"));
            }
        }
    }
}
