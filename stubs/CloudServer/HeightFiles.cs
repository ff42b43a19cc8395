// Stand-in for the file host's height tiles, as the app's HeightsAccesor reads them: the map index
// of a heights map type (a row of the Heights table) lists "{x}/{x}_{y}" for every one-degree cell
// (x, y the longitude and latitude of its south-west corner) that meets the row's Coverage, and
// dbs/{x}/{x}_{y}.pkg is a legacy map package (written with the app's MapPackage and Checksum)
// holding one tile: 1201 x 1201 big-endian Int16 heights in metres, rows from the north edge down,
// columns from the west edge, as in NASA's 3" tiles.
// No elevation data can be had here, so the heights are a plain computed surface, not the ground:
// 250 m give or take 200 m in smooth hills about 40 km across, the same for any point on any
// request (cells share their edge samples).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using OMN3.Map;
using OMN3Core.DataObject;
using OMN3Core.Models.Legacy;
using VeldeLia;
using PackageIndex = VeldeLia.Index;

namespace CloudServer
{
    internal sealed class HeightFiles
    {
        private const int Samples = 1201;
        private const ushort Version = 1;
        private const string FileExtension = ".pkg";

        /// <summary>The cells of a heights row, by map type id and row version.</summary>
        private readonly ConcurrentDictionary<string, Lazy<Layout>> _layouts = new ConcurrentDictionary<string, Lazy<Layout>>();

        private sealed class Layout
        {
            public HashSet<string> Cells = new HashSet<string>(StringComparer.Ordinal);
            public byte[] Index;
        }

        public byte[] Index(JsonObject heightsRow)
        {
            return LayoutOf(heightsRow).Index;
        }

        /// <summary>The package "{x}/{x}_{y}.pkg" when the index lists it, else null.</summary>
        public byte[] File(JsonObject heightsRow, string name)
        {
            if (!name.EndsWith(FileExtension, StringComparison.Ordinal))
            {
                return null;
            }

            var cell = name.Substring(0, name.Length - FileExtension.Length);
            var parts = cell.Split('/', '_');
            int x, y;
            if (parts.Length != 3 || !LayoutOf(heightsRow).Cells.Contains(cell)
                || !int.TryParse(parts[1], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out x)
                || !int.TryParse(parts[2], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out y))
            {
                return null;
            }

            return Package(x, y);
        }

        private Layout LayoutOf(JsonObject heightsRow)
        {
            var key = FileHost.IntOf(heightsRow, "MapTypeId") + "/" + heightsRow["version"];
            return _layouts.GetOrAdd(key, _ => new Lazy<Layout>(() => Make(heightsRow))).Value;
        }

        private static Layout Make(JsonObject heightsRow)
        {
            var layout = new Layout();
            var coverage = heightsRow["Coverage"] is JsonValue value && value.TryGetValue(out string base64)
                ? wgs84Utils.BytesToPolygons(Convert.FromBase64String(base64))
                : new List<wgs84Polygon>();
            if (coverage.Count > 0)
            {
                var box = wgs84Utils.BoundingBox(coverage);
                for (var x = (int)Math.Floor(box.BL.X); x < Math.Ceiling(box.TR.X); x++)
                {
                    for (var y = (int)Math.Floor(box.BL.Y); y < Math.Ceiling(box.TR.Y); y++)
                    {
                        var square = new wgs84Polygon
                        {
                            Points = new List<wgs84Pt> { new wgs84Pt(x, y), new wgs84Pt(x + 1, y), new wgs84Pt(x + 1, y + 1), new wgs84Pt(x, y + 1) }
                        };
                        if (coverage.Any(p => p.Intersects(square)))
                        {
                            layout.Cells.Add(x + "/" + x + "_" + y);
                        }
                    }
                }
            }

            // Every package has the same layout, so the same length.
            var size = layout.Cells.Count == 0 ? 0 : Package(0, 0).Length;
            layout.Index = FileHost.IndexFile(layout.Cells.Select(c => new DbIndex { Quad = c, Size = size, MaxVersion = Version }),
                FileHost.IntOf(heightsRow, "MaxProcessed"));
            return layout;
        }

        /// <summary>The surface's height in metres at a point.</summary>
        private static double Height(double latitude, double longitude)
        {
            return 250 + 200 * Math.Sin(latitude * Math.PI / 0.36) * Math.Sin(longitude * Math.PI / 0.6);
        }

        /// <summary>The package of the cell whose south-west corner is (x, y).</summary>
        private static byte[] Package(int x, int y)
        {
            var heights = new byte[Samples * Samples * 2];
            for (var row = 0; row < Samples; row++)
            {
                var latitude = y + 1 - row / (double)(Samples - 1);
                for (var column = 0; column < Samples; column++)
                {
                    var height = (short)Math.Round(Height(latitude, x + column / (double)(Samples - 1)));
                    var at = 2 * (row * Samples + column);
                    heights[at] = (byte)(height >> 8);
                    heights[at + 1] = (byte)height;
                }
            }

            using (var package = new MemoryStream())
            {
                // The header and index come first, so they are written again once the tile's
                // offset is known; they keep their length.
                var header = new MapPackageHeader { Format = PackageFormat.wgs84 };
                var indices = new Indices { AllIndices = new PackageIndex[1, 1] };
                MapPackage.WriteheaderAndIndices(package, header, indices);
                indices.AllIndices[0, 0].Offset = MapPackage.AddToPackage(package, new MemoryStream(heights), TileName(x, y));
                MapPackage.WriteheaderAndIndices(package, header, indices);
                Checksum.WriteChecksum(package);
                return package.ToArray();
            }
        }

        /// <summary>NASA's name of the cell: "N54W004" for latitude 54, longitude -4.</summary>
        private static string TileName(int x, int y)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1:00}{2}{3:000}",
                y < 0 ? 'S' : 'N', Math.Abs(y), x < 0 ? 'W' : 'E', Math.Abs(x));
        }
    }
}
