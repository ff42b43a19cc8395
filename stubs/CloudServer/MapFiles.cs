// Stand-in for the file host's map files: the map index and the map files of a map type, made from
// its OMN3MapType row as the app's TileIO reads them. The index lists, for each level L from
// MinLevelOfDetail to MaxLevelOfDetail, the file "{L}/{T}_{digits}" of every quad five levels up
// (the whole level below level 5) that meets the map type's Coverage, tested with the app's own
// Coverage.Intersects on the map type's grid. A map file holds a DbTile row for every level L tile
// of its quad, written by TileIO.SaveDbTile: the placeholder art (the tile host's blank tile) as
// version 1, processed as the map type's MaxProcessed. Such files differ only in name, so one is
// made per map type (and tile depth below the file's quad) and served under each name; its length
// is the index's Size.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.MapPoint;
using Newtonsoft.Json;
using OMN3.macOS.Map;
using OMN3Core.DataObject;
using OMN3Core.Services.ServiceSupport;
using omn3Functions.Shared.Suppot.Services;

namespace CloudServer
{
    internal sealed class MapFiles
    {
        private const int QuadDigitsPerFile = 5;
        private const ushort ArtVersion = 1;
        private const string FileExtension = ".db3";

        private static readonly Lazy<byte[]> PlaceholderArt = new Lazy<byte[]>(() => Png.Solid(256, 256, 255, 255, 255));

        /// <summary>What a map type row gives, by map type id and row version.</summary>
        private readonly ConcurrentDictionary<string, Lazy<Layout>> _layouts = new ConcurrentDictionary<string, Lazy<Layout>>();

        private sealed class Layout
        {
            /// <summary>The index's file names, each with the depth of its tiles below the file's quad.</summary>
            public Dictionary<string, int> Depths = new Dictionary<string, int>(StringComparer.Ordinal);

            /// <summary>The map file of each depth.</summary>
            public Dictionary<int, byte[]> Files = new Dictionary<int, byte[]>();

            public byte[] Index;
        }

        public byte[] Index(JsonObject mapTypeRow)
        {
            return LayoutOf(mapTypeRow).Index;
        }

        /// <summary>The map file "{L}/{T}_{digits}.db3" when the index lists it, else null.</summary>
        public byte[] File(JsonObject mapTypeRow, string name)
        {
            if (!name.EndsWith(FileExtension, StringComparison.Ordinal))
            {
                return null;
            }

            var layout = LayoutOf(mapTypeRow);
            int depth;
            return layout.Depths.TryGetValue(name.Substring(0, name.Length - FileExtension.Length), out depth)
                ? layout.Files[depth]
                : null;
        }

        private Layout LayoutOf(JsonObject mapTypeRow)
        {
            var key = FileHost.IntOf(mapTypeRow, "MapTypeId") + "/" + mapTypeRow["version"];
            return _layouts.GetOrAdd(key, _ => new Lazy<Layout>(() => Make(mapTypeRow))).Value;
        }

        private static Layout Make(JsonObject mapTypeRow)
        {
            var mapType = JsonConvert.DeserializeObject<OMN3MapType>(mapTypeRow.ToJsonString());
            var layout = new Layout();
            if (mapType.Coverage != null)
            {
                var coverage = Coverage.FromBytes(mapType.Coverage);
                for (var level = mapType.MinLevelOfDetail; level <= mapType.MaxLevelOfDetail; level++)
                {
                    foreach (var quad in FileQuads(mapType, coverage, Math.Max(0, level - QuadDigitsPerFile)))
                    {
                        layout.Depths[level + "/" + quad.Replace('-', '_')] = Math.Min(level, QuadDigitsPerFile);
                    }
                }
            }

            foreach (var depth in layout.Depths.Values.Distinct())
            {
                layout.Files[depth] = MapFile(mapType, depth);
            }

            layout.Index = FileHost.IndexFile(layout.Depths.Select(f => new DbIndex
            {
                Quad = f.Key,
                Size = layout.Files[f.Value].Length,
                MaxVersion = ArtVersion
            }), mapType.MaxProcessed);
            return layout;
        }

        /// <summary>The quads of a level that meet the coverage, on the map type's grid.</summary>
        private static IEnumerable<string> FileQuads(OMN3MapType mapType, Coverage coverage, int quadLevel)
        {
            // The grid as MapTypeService gives it: the tile side doubles for each level above the
            // maximum; with SourceTilesY the rows count down from the grid's top edge.
            var metresPerTile = (float)(mapType.MetresPerPixel * Math.Pow(2, mapType.MaxLevelOfDetail - quadLevel) * TileSystem.TileSide);
            var reverseYAxis = mapType.SourceTilesY > 0;
            var metresY = mapType.SourceTilesY * mapType.MetresPerPixel * TileSystem.TileSide;

            // Candidates: the tiles under the coverage's corners' pixel box, one tile wider each
            // way for the bend of the grid's lines.
            double left = double.MaxValue, top = double.MaxValue, right = double.MinValue, bottom = double.MinValue;
            try
            {
                foreach (var point in coverage.Polygons.SelectMany(p => p.Points))
                {
                    var pixel = TileSystem.LatLongToPixelXY(point.Y, point.X, quadLevel, mapType.MapTypeId, mapType.MapDatum,
                        metresPerTile, reverseYAxis, metresY);
                    left = Math.Min(left, pixel.X);
                    right = Math.Max(right, pixel.X);
                    top = Math.Min(top, pixel.Y);
                    bottom = Math.Max(bottom, pixel.Y);
                }
            }
            catch (NotSupportedException)
            {
                // A grid with no tile layout (UTM, latitude/longitude) has no map files.
                return Enumerable.Empty<string>();
            }

            if (left > right)
            {
                return Enumerable.Empty<string>();
            }

            return TileSystem.Quads(mapType.MapTypeId, quadLevel, Pixel(left - TileSystem.TileSide), Pixel(bottom + TileSystem.TileSide),
                    Pixel(right + TileSystem.TileSide), Pixel(top - TileSystem.TileSide))
                .Where(q => coverage.Intersects(q, mapType.MapDatum, metresPerTile, reverseYAxis, metresY))
                .ToList();
        }

        private static int Pixel(double value)
        {
            return (int)Math.Max(int.MinValue / 2, Math.Min(int.MaxValue / 2, Math.Round(value)));
        }

        /// <summary>
        /// A map file whose tiles lie this many levels below its quad: every sub-quad with the
        /// placeholder art, written by TileIO (as the tiles of quad "T-") into a scratch folder in
        /// one transaction.
        /// </summary>
        private static byte[] MapFile(OMN3MapType mapType, int depth)
        {
            var folder = Directory.CreateTempSubdirectory("cloudserver-").FullName;
            try
            {
                const string made = "made";
                var tileIO = new TileIO();
                tileIO.SetDirectory(folder);
                var fileQuad = mapType.MapTypeId + "-";
                var path = Path.Combine(folder, mapType.MapTypeId.ToString(), made, depth.ToString(),
                    mapType.MapTypeId + "_" + FileExtension);
                var processed = (ushort)Math.Clamp(mapType.MaxProcessed, 0, ushort.MaxValue);

                var connection = FileAccessControl.GetConnection(path, true);
                try
                {
                    connection.BeginTransaction();
                    foreach (var subQuad in SubQuads(depth))
                    {
                        tileIO.SaveDbTile(fileQuad + subQuad, PlaceholderArt.Value, ArtVersion, processed, made).GetAwaiter().GetResult();
                    }

                    connection.Commit();
                }
                finally
                {
                    FileAccessControl.ReleaseConnection(path);
                }

                var bytes = System.IO.File.ReadAllBytes(path);
                FileAccessControl.ReplacingFile(path);
                return bytes;
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>All quad digit strings of a length, "00..0" to "33..3".</summary>
        private static IEnumerable<string> SubQuads(int digits)
        {
            var count = 1 << (2 * digits);
            for (var n = 0; n < count; n++)
            {
                var chars = new char[digits];
                var rest = n;
                for (var d = digits - 1; d >= 0; d--, rest >>= 2)
                {
                    chars[d] = (char)('0' + (rest & 3));
                }

                yield return new string(chars);
            }
        }
    }
}
