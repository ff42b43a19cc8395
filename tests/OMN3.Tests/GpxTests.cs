using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OMN2.Map;
using OMN2.ViewModels;
using OMN3.Util;
using OMN3.ViewModels;
using OMN3Core.Models.Legacy;
using VeldeLia;
using Xunit;

namespace OMN3.Tests
{
    [Collection("App")]
    public class GpxTests
    {
        /// <summary>
        /// One caller at a time, so two tests can't both see _booted false and boot twice.
        /// </summary>
        private static readonly SemaphoreSlim BootAccess = new SemaphoreSlim(1, 1);
        private static bool _booted;

        /// <summary>
        /// Starts the app's services and settings in a folder of its own, as App does at start.
        /// </summary>
        private static async Task BootAsync()
        {
            // The culture is set on every call, not only on first boot, because it belongs to the
            // running thread. It makes figures like "22.25 km" use a dot whatever the machine's
            // culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            await BootAccess.WaitAsync();
            try
            {
                if (!_booted)
                {
                    // Another test class may already have started the services. Init only runs
                    // when none exist yet.
                    if (Startup.ServiceProvider == null)
                    {
                        // A fresh folder per run keeps settings and map packages from earlier runs
                        // out of the results.
                        Startup.Init("appsettings.json", Path.Combine(Path.GetTempPath(), "omn3-gpxtests-" + Guid.NewGuid().ToString("N")));
                    }
                    await StaticSettings.Initialize();
                    _booted = true;
                }
                // Reset on every call, outside the once-only block, because the expected strings
                // are in km and m and another test may have switched units.
                StaticSettings.UnitsDistanceImperial = false;
                StaticSettings.UnitsHeightImperial = false;
            }
            finally
            {
                // Released in finally so a failed boot doesn't block later tests. _booted stays
                // false, so the next test tries again.
                BootAccess.Release();
            }
        }

        private static string TempFile(string aText)
        {
            string tPath = Path.Combine(Path.GetTempPath(), "omn3-gpx-" + Guid.NewGuid().ToString("N") + ".gpx");
            File.WriteAllText(tPath, aText);
            return tPath;
        }

        /// <summary>
        /// Writes the NASA height tile of the one-degree square at aLon, aLat into the app's map
        /// folder, with the app's own package writer. Its heights rise evenly from 0 m on the
        /// south edge to 1200 m on the north edge, so a point's height is 1200 m times its
        /// latitude's fraction of a degree.
        /// </summary>
        private static void WriteHeightTile(int aLon, int aLat)
        {
            // Each row and column holds 1201 samples, so one step is 1/1200 of a degree and row r
            // lies r/1200 of a degree south of the north edge.
            const int size = 1201;
            byte[] tSamples = new byte[size * size * 2];
            for (int tRow = 0; tRow < size; tRow++)
            {
                // Row 0 is the north edge.
                short tHeight = (short)(size - 1 - tRow);
                for (int tColumn = 0; tColumn < size; tColumn++)
                {
                    // Samples are big-endian 16-bit values, high byte first. For example, 1200 =
                    // 0x04B0 is stored as 0x04, 0xB0.
                    tSamples[2 * (tRow * size + tColumn)] = (byte)(tHeight >> 8);
                    tSamples[2 * (tRow * size + tColumn) + 1] = (byte)tHeight;
                }
            }

            MapPackageHeader tHeader = new MapPackageHeader { Format = PackageFormat.wgs84 };
            Indices tIndices = new Indices { AllIndices = new VeldeLia.Index[1, 1] };
            using (MemoryStream tProbe = new MemoryStream())
            {
                // The header and index have the same size whatever the offset, so the tile goes
                // right after them.
                MapPackage.WriteheaderAndIndices(tProbe, tHeader, tIndices);
                // The probe writes the header and index once to measure them. The tile's offset is
                // that length, so the index can hold it before the real write.
                tIndices.AllIndices[0, 0].Offset = (int)tProbe.Length;
            }

            // The file is named by the tile's south-west degree. The track at lon -1.5, lat 51.1
            // to 51.3 falls in the square at -2, 51.
            string tPath = Path.Combine(StaticSettings.PackagesFolder, "6", "dbs", $"{aLon}", $"{aLon}_{aLat}.pkg");
            Directory.CreateDirectory(Path.GetDirectoryName(tPath));
            using (FileStream tFile = File.Create(tPath))
            {
                MapPackage.WriteheaderAndIndices(tFile, tHeader, tIndices);
                int tOffset = MapPackage.AddToPackage(tFile, new MemoryStream(tSamples), $"{aLon}_{aLat}.hgt");
                // This check fails if the header size turned out to depend on the offset value, or
                // if AddToPackage put the tile anywhere else.
                Assert.Equal(tIndices.AllIndices[0, 0].Offset, tOffset);
                // The checksum goes on last, after the tile is in the package.
                Checksum.WriteChecksum(tFile);
            }
        }

        /// <summary>
        /// Three points due north along longitude -1.5, 0.1 degrees of latitude apart.
        /// </summary>
        private const string Gpx11Track =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\">\n" +
            "  <trk><name>Ridge</name><trkseg>\n" +
            "    <trkpt lat=\"51.1\" lon=\"-1.5\"><name>A</name></trkpt>\n" +
            "    <trkpt lat=\"51.2\" lon=\"-1.5\"><name>B</name></trkpt>\n" +
            "    <trkpt lat=\"51.3\" lon=\"-1.5\"><name>C</name></trkpt>\n" +
            "  </trkseg></trk>\n" +
            "</gpx>\n";

        /// <summary>
        /// This file uses GPX 1.0 forms that 1.1 moved or dropped: top-level name and time,
        /// url/urlname, and course/speed on track points. It also has two track segments, of 2
        /// points and 1.
        /// </summary>
        private const string Gpx10File =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<gpx version=\"1.0\" creator=\"old logger\" xmlns=\"http://www.topografix.com/GPX/1/0\">\n" +
            "  <name>Lakes</name>\n" +
            "  <time>2004-05-06T07:08:09Z</time>\n" +
            "  <wpt lat=\"54.45\" lon=\"-3.2\">\n" +
            "    <ele>978</ele><time>2004-05-06T08:00:00Z</time><name>Summit</name>\n" +
            "    <url>http://example.org/summit</url><urlname>About</urlname><sym>Summit</sym><fix>3d</fix><sat>7</sat>\n" +
            "  </wpt>\n" +
            "  <rte><name>Round</name><number>2</number>\n" +
            "    <rtept lat=\"54.40\" lon=\"-3.10\"><name>R1</name></rtept>\n" +
            "    <rtept lat=\"54.41\" lon=\"-3.10\"><name>R2</name></rtept>\n" +
            "  </rte>\n" +
            "  <trk><name>Log</name><trkseg>\n" +
            "    <trkpt lat=\"54.30\" lon=\"-3.0\"><ele>100</ele><time>2004-05-06T09:00:00Z</time><course>12.5</course><speed>1.4</speed></trkpt>\n" +
            "    <trkpt lat=\"54.31\" lon=\"-3.0\"><ele>110</ele></trkpt>\n" +
            "  </trkseg><trkseg>\n" +
            "    <trkpt lat=\"54.32\" lon=\"-3.0\"/>\n" +
            "  </trkseg></trk>\n" +
            "</gpx>\n";

        [Fact]
        public async Task TrackStatisticsShowItsDistanceAscentAndHeights()
        {
            await BootAsync();
            WriteHeightTile(-2, 51);

            // Due north along a meridian from 51.1 to 51.3: 0.2 degrees of latitude is about
            // 22.25 km, and the ground rises from 120 m to 360 m.
            GPX tGpx = GPX.Load(TempFile(Gpx11Track));
            Assert.NotNull(tGpx);
            GPXManager.GPXS.Add(tGpx);
            // The profile is shared static state, so it is restored in finally.
            EstimatedTime tProfile = EstimatedTimeViewModel.SelectedEstimatedTimeProfile;
            // Speed is in km/h and Ascent in metres an hour. Descent 0 adds nothing for going
            // down.
            EstimatedTimeViewModel.SelectedEstimatedTimeProfile = new EstimatedTime { Name = "Naismith", Speed = 5, Ascent = 600, Descent = 0 };
            try
            {
                Track tTrack = tGpx.Tracks.Single();
                StatisticsViewModel tStats = new StatisticsViewModel();
                await tStats.Set(tTrack);

                string Row(string aHeading) => tStats.StatsCols.Single(c => c.StatHeading == aHeading).StatValue;
                Assert.Equal("Ridge", Row("Name"));
                // 0.2 × about 111.2 km a degree.
                Assert.Equal("22.25 km", Row("Distance"));
                // From the height tile: 360 m at 51.3 minus 120 m at 51.1.
                Assert.Equal("240 m", Row("Total Ascent"));
                Assert.Equal("0 m", Row("Total Descent"));
                Assert.Equal("120 m", Row("Min Height"));
                Assert.Equal("360 m", Row("Max Height"));
                Assert.Equal("3", Row("Trackpoints count"));
                Assert.Equal("Track: 22.25 km, Ascent: 240 m, Descent: 0 m.", tStats.ItemStatsString);

                // Naismith's rule: 22.25 km at 5 km/h plus 240 m of climb at 600 m an hour is
                // about 4 h 51 min.
                Assert.InRange((await tTrack.GetTotalEstimatedTime()).TotalMinutes, 290, 292);

                // The file's figures are those of its one track.
                Assert.InRange(await tGpx.GetDistance(), 22240, 22260);
            }
            finally
            {
                // Removed in finally so later tests don't find this file among the loaded ones.
                GPXManager.GPXS.Remove(tGpx);
                EstimatedTimeViewModel.SelectedEstimatedTimeProfile = tProfile;
            }
        }

        [Fact]
        public async Task Gpx10FileIsReadIntoTheSameItems()
        {
            await BootAsync();

            GPX tGpx = GPX.Load(TempFile(Gpx10File));

            Assert.NotNull(tGpx);
            Assert.Equal("Lakes", tGpx.metadata.name);
            // GPX 1.0's top-level time ends up in metadata.
            Assert.True(tGpx.metadata.timeSpecified);

            Waypoint tSummit = tGpx.Waypoints.Single();
            Assert.Equal("Summit", tSummit.name);
            Assert.Equal(54.45, tSummit.lat, 6);
            Assert.Equal(-3.2, tSummit.lon, 6);
            Assert.Equal(978m, tSummit.ele);
            Assert.True(tSummit.eleSpecified);
            // Compared in UTC so the check doesn't depend on the machine's time zone.
            Assert.Equal(new DateTime(2004, 5, 6, 8, 0, 0, DateTimeKind.Utc), tSummit.time.ToUniversalTime());
            Assert.Equal(fix.Item3d, tSummit.fix);
            // The 1.0 url and urlname become a single 1.1 link with href and text.
            Assert.Equal("http://example.org/summit", tSummit.link.Single().href);
            Assert.Equal("About", tSummit.link.Single().text);

            Route tRoute = tGpx.Routes.Single();
            Assert.Equal("Round", tRoute.name);
            Assert.Equal(new[] { "R1", "R2" }, tRoute.RoutePoints.Select(p => p.name));

            Track tTrack = tGpx.Tracks.Single();
            Assert.Equal("Log", tTrack.name);
            // The segments stay separate: 2 points, then 1.
            Assert.Equal(new[] { 2, 1 }, tTrack.trkseg.Select(s => s.TrackPoints.Count));
            Assert.Equal(110m, tTrack.trkseg[0].TrackPoints[1].ele);
            // Reading a 1.0 file into 1.1 items doesn't mark the file as changed.
            Assert.False(tGpx.IsDirty);
        }

        [Fact]
        public async Task SavedFileReloadsAsGpx11WithTheSameContent()
        {
            await BootAsync();
            GPX tOriginal = GPX.Load(TempFile(Gpx10File));
            string tPath = Path.Combine(Path.GetTempPath(), "omn3-gpx-" + Guid.NewGuid().ToString("N") + ".gpx");

            Assert.True(tOriginal.Save(tPath));

            string tXml = File.ReadAllText(tPath);
            // A file loaded from 1.0 is always saved with the 1.1 namespace.
            Assert.Contains("http://www.topografix.com/GPX/1/1", tXml);
            // The figures are worked out, never written into the file.
            Assert.DoesNotContain("Distance", tXml);
            Assert.DoesNotContain("IsReversed", tXml);

            GPX tCopy = GPX.Load(tPath);
            Assert.NotNull(tCopy);
            Assert.Equal("1.1", tCopy.version);
            Assert.Equal("Lakes", tCopy.metadata.name);
            // Tuples compare the fields one by one, point by point and in order.
            Assert.Equal(tOriginal.Waypoints.Select(w => (w.name, w.lat, w.lon, w.ele, w.sym)), tCopy.Waypoints.Select(w => (w.name, w.lat, w.lon, w.ele, w.sym)));
            Assert.Equal("http://example.org/summit", tCopy.Waypoints[0].link.Single().href);
            Assert.Equal(tOriginal.Routes[0].RoutePoints.Select(p => (p.name, p.lat, p.lon)), tCopy.Routes[0].RoutePoints.Select(p => (p.name, p.lat, p.lon)));
            Assert.Equal("Log", tCopy.Tracks[0].name);
            Assert.Equal(new[] { 2, 1 }, tCopy.Tracks[0].trkseg.Select(s => s.TrackPoints.Count));
            Assert.Equal(tOriginal.Tracks[0].trkseg[0].TrackPoints[0].time, tCopy.Tracks[0].trkseg[0].TrackPoints[0].time);

            // The metadata's extensions are written back.
            GPX tExtended = GPX.Load(TempFile(Gpx11Track.Replace("<trk>", "<metadata><extensions><x:tag xmlns:x=\"urn:t\">1</x:tag></extensions></metadata><trk>")));
            // This overwrites the earlier saved file at the same path.
            Assert.True(tExtended.Save(tPath));
            Assert.Contains("urn:t", File.ReadAllText(tPath));
        }

        [Fact]
        public async Task MalformedFileIsRefused()
        {
            await BootAsync();

            // The XML is cut off inside an attribute. Load returns null here rather than throwing.
            Assert.Null(GPX.Load(TempFile("<?xml version=\"1.0\"?>\n<gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\"><trk><trkseg><trkpt lat=\"51.1\"")));
            // Well-formed XML whose root isn't gpx is also refused.
            Assert.Null(GPX.Load(TempFile("<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document/></kml>")));
            // A path that doesn't exist gives null too.
            Assert.Null(GPX.Load(Path.Combine(Path.GetTempPath(), "omn3-no-such-file.gpx")));
        }

        [Fact]
        public async Task InfoPanelKeepsTheLastSelectedRouteWhenNothingIsSet()
        {
            await BootAsync();
            GPX tGpx = GPX.Load(TempFile(Gpx10File));
            GPXManager.GPXS.Add(tGpx);
            try
            {
                Route tRoute = tGpx.Routes.Single();
                GPXManager.SelectItemById(tRoute.Id);
                Assert.True(tRoute.IsSelected);

                // A route point selected next is counted as its route.
                GPXManager.SelectItemById(tRoute.RoutePoints[1].Id);
                Assert.Same(tRoute.RoutePoints[1], GPXManager.GetOneSelectedWaypoint());
                Assert.Same(tRoute, GPXManager.GetSelectedRoute());

                // With the pointer off every item the panel shows the route that was selected.
                StatisticsViewModel tStats = new StatisticsViewModel();
                // With no item passed, the panel falls back on the last selected route.
                await tStats.Set();
                Assert.False(tStats.HaveItemSelected);
                Assert.Equal("Round", tStats.StatsCols.Single(c => c.StatHeading == "Name").StatValue);
                // 0.01 degrees of latitude is about 1.11 km.
                Assert.Equal("1.11 km", tStats.StatsCols.Single(c => c.StatHeading == "Distance").StatValue);

                // Clearing the selection leaves nothing to show.
                GPXManager.UnSelectAll();
                await tStats.Set();
                // After UnSelectAll there is no route to fall back on, so no rows are shown.
                Assert.Empty(tStats.StatsCols);
            }
            finally
            {
                GPXManager.GPXS.Remove(tGpx);
            }
        }
    }
}
