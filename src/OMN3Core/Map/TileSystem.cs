using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using OMN2.Grids.GPs;
using OMN3.Map;
using OMN3Core.Interfaces;
using OMN3Core.OGrids;

namespace Microsoft.MapPoint
{
    /// <summary>
    /// The app's tile maths. Every map type is a quadtree of 256-pixel tiles laid on its own grid
    /// (its GPDatum): at level of detail L there are 2^L tiles a side, and a tile covers the map
    /// type's metres per tile at that level (MetresPerPixel at the top level, doubling for each
    /// level below). Pixel x grows east; pixel y grows down the tiles as they are drawn.
    /// <list type="bullet">
    /// <item>British and Irish national grids and Lambert 93: pixel x is the easting divided by
    /// the metres per pixel. With ReverseYAxis the rows count south from the grid's top edge
    /// MetresY, so pixel y is (MetresY - northing) / metres per pixel; otherwise the rows count
    /// north from the grid origin and pixel y is northing / metres per pixel. Other grids (UTM,
    /// latitude/longitude) have no tile layout and are refused.</item>
    /// <item>Spherical Mercator (and WGS84): the world is one square of the map type's tiles,
    /// 2 pi 6378137 m round the equator, from 180°W and 85.05°N; with no metres per tile known it
    /// is Bing Maps' 256 * 2^L pixels.</item>
    /// </list>
    /// A quad key is the map type id, '-', then one digit 0 to 3 a level (1 east, 2 south), so
    /// "12-0312" is a level 4 tile of map type 12 and "12-03120" its first quarter.
    /// </summary>
    public static class TileSystem
    {
        public const int TileSide = 256;

        const char QuadSeparator = '-';
        const double EarthRadius = 6378137.0;
        const double MaxLatitude = 85.05112878;

        #region Pixels and latitude/longitude

        /// <summary>
        /// WGS84 latitude and longitude (degrees) to the pixel of a map type at a level of
        /// detail, with the map type's grid looked up from the map type service.
        /// </summary>
        public static async Task<OPoint> LatLongToPixelXY(double latitude, double longitude, int levelOfDetail, int mapTypeId)
        {
            var grid = await MapTypeGridAsync(mapTypeId, levelOfDetail);
            return LatLongToPixelXY(latitude, longitude, levelOfDetail, mapTypeId, grid.Datum, grid.MetresPerTile,
                grid.ReverseYAxis, grid.MetresY);
        }

        /// <summary>
        /// WGS84 latitude and longitude (degrees) to the pixel of a map type at a level of
        /// detail, on the grid given.
        /// </summary>
        public static OPoint LatLongToPixelXY(double latitude, double longitude, int levelOfDetail, int mapTypeId,
            GPDatum mapDatum, float metresPerTile, bool reverseYAxis, float metresY)
        {
            double px, py;
            if (IsMercator(mapDatum))
            {
                double mapSize = MercatorMapSize(levelOfDetail, metresPerTile);
                double lat = Math.Max(-MaxLatitude, Math.Min(MaxLatitude, latitude));
                double sinLat = Math.Sin(lat * Math.PI / 180.0);
                px = (longitude + 180.0) / 360.0 * mapSize;
                py = (0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI)) * mapSize;
            }
            else
            {
                Wgs84ToGrid(mapDatum, latitude, longitude, out double easting, out double northing);
                double metresPerPixel = MetresPerPixel(metresPerTile);
                px = easting / metresPerPixel;
                py = (reverseYAxis ? metresY - northing : northing) / metresPerPixel;
            }

            return new OPoint((float)px, (float)py, mapTypeId, levelOfDetail);
        }

        /// <summary>
        /// A pixel of a map type (its MapTypeId and LevelOfDetail) to WGS84 latitude and
        /// longitude, with the map type's grid looked up from the map type service.
        /// </summary>
        public static async Task<wgs84Pt> PixelXYToLatLong(OPoint point)
        {
            var grid = await MapTypeGridAsync(point.MapTypeId, point.LevelOfDetail);
            return PixelXYToLatLong(point, grid.Datum, grid.MetresPerTile, grid.ReverseYAxis, grid.MetresY);
        }

        /// <summary>
        /// A pixel of a map type to WGS84 (X longitude, Y latitude, degrees), on the grid given.
        /// </summary>
        public static wgs84Pt PixelXYToLatLong(OPoint point, GPDatum mapDatum, float metresPerTile, bool reverseYAxis,
            float metresY)
        {
            if (IsMercator(mapDatum))
            {
                double mapSize = MercatorMapSize(point.LevelOfDetail, metresPerTile);
                double x = point.X / mapSize - 0.5;
                double y = 0.5 - point.Y / mapSize;
                double latitude = 90.0 - 360.0 * Math.Atan(Math.Exp(-y * 2 * Math.PI)) / Math.PI;
                return new wgs84Pt(360.0 * x, latitude);
            }

            double metresPerPixel = MetresPerPixel(metresPerTile);
            double easting = point.X * metresPerPixel;
            double northing = reverseYAxis ? metresY - point.Y * metresPerPixel : point.Y * metresPerPixel;
            GridToWgs84(mapDatum, easting, northing, out double lat, out double lon);
            return new wgs84Pt(lon, lat);
        }

        /// <summary>
        /// Rescales pixel coordinates from one level of detail to another: each level up doubles
        /// them, so 100, 50 at level 10 is 400, 200 at level 12.
        /// </summary>
        public static void ConvertBetweenLevelsOfDetail(int fromLevelOfDetail, int toLevelOfDetail, double x, double y,
            out double toX, out double toY)
        {
            double factor = Math.Pow(2, toLevelOfDetail - fromLevelOfDetail);
            toX = x * factor;
            toY = y * factor;
        }

        static bool IsMercator(GPDatum mapDatum)
        {
            return mapDatum == GPDatum.SpherMerc || mapDatum == GPDatum.WGS84;
        }

        /// <summary>
        /// Width of the Mercator world in pixels: the equator over the metres per pixel, or Bing
        /// Maps' 256 * 2^L when the map type gives no metres per tile.
        /// </summary>
        static double MercatorMapSize(int levelOfDetail, float metresPerTile)
        {
            if (metresPerTile > 0)
                return 2 * Math.PI * EarthRadius * TileSide / metresPerTile;
            return TileSide * Math.Pow(2, levelOfDetail);
        }

        static double MetresPerPixel(float metresPerTile)
        {
            if (metresPerTile <= 0)
                throw new ArgumentOutOfRangeException(nameof(metresPerTile), metresPerTile,
                    "The map type gives no metres per tile for this level.");
            return metresPerTile / (double)TileSide;
        }

        /// <summary>
        /// WGS84 to the eastings and northings of a metric map grid.
        /// </summary>
        static void Wgs84ToGrid(GPDatum mapDatum, double latitude, double longitude, out double easting, out double northing)
        {
            switch (mapDatum)
            {
                case GPDatum.NatGridUK:
                case GPDatum.OSGB:
                    TransformOS.WGS84ToNatGridUK(out easting, out northing, out _, latitude, longitude, 0.0);
                    break;
                case GPDatum.NatGridIreland:
                case GPDatum.OSI:
                    TransformIrish.Wsg84ToIrishGrid(out easting, out northing, latitude, longitude);
                    break;
                case GPDatum.Lambert93:
                    TransformIGN.Wsg84ToLambert(out easting, out northing, latitude, longitude);
                    break;
                default:
                    throw new NotSupportedException($"Map grid {mapDatum} has no tile layout.");
            }
        }

        /// <summary>
        /// Eastings and northings of a metric map grid to WGS84.
        /// </summary>
        static void GridToWgs84(GPDatum mapDatum, double easting, double northing, out double latitude, out double longitude)
        {
            switch (mapDatum)
            {
                case GPDatum.NatGridUK:
                case GPDatum.OSGB:
                    TransformOS.NatGridUKToWGS84(out latitude, out longitude, out _, easting, northing, 0.0);
                    break;
                case GPDatum.NatGridIreland:
                case GPDatum.OSI:
                    TransformIrish.IrishGridToWsg84(out latitude, out longitude, easting, northing);
                    break;
                case GPDatum.Lambert93:
                    TransformIGN.LambertToWsg84(out latitude, out longitude, easting, northing);
                    break;
                default:
                    throw new NotSupportedException($"Map grid {mapDatum} has no tile layout.");
            }
        }

        #endregion

        #region Quad keys

        /// <summary>
        /// The tile of a quad key: column, row, map type id and level of detail (its digit count).
        /// </summary>
        public static OTile QuadKeyToTileXY(string quadKey)
        {
            SplitQuadKey(quadKey, out int mapTypeId, out string digits);
            GPGrid_SpherMerc.QuadKeyToTileXY(digits, out int tileX, out int tileY, out int levelOfDetail);
            return new OTile(tileX, tileY, mapTypeId, levelOfDetail);
        }

        /// <summary>
        /// The map type id at the head of a quad key.
        /// </summary>
        public static int QuadKeyToMapTypeId(string quadKey)
        {
            SplitQuadKey(quadKey, out int mapTypeId, out _);
            return mapTypeId;
        }

        /// <summary>
        /// The quad key of a tile of a map type at a level of detail.
        /// </summary>
        public static string TileXYToQuadKey(int mapTypeId, int tileX, int tileY, int levelOfDetail)
        {
            return mapTypeId.ToString(CultureInfo.InvariantCulture) + QuadSeparator +
                   GPGrid_SpherMerc.TileXYToQuadKey(tileX, tileY, levelOfDetail);
        }

        /// <summary>
        /// Path of a tile on the tile hosts, under the map type's tile address: the level, then
        /// the quad key with '_' for '-' (as the map index writes it), with the .vpng extension
        /// that marks a tile: "12-0312" is "4/12_0312.vpng".
        /// </summary>
        public static string QuadToUrl(string quadKey)
        {
            SplitQuadKey(quadKey, out int mapTypeId, out string digits);
            return digits.Length.ToString(CultureInfo.InvariantCulture) + "/" +
                   mapTypeId.ToString(CultureInfo.InvariantCulture) + "_" + digits + ".vpng";
        }

        /// <summary>
        /// Quad keys of the tiles that a pixel rectangle of a map type at a level of detail
        /// touches, row by row from the top left; left/right and bottom/top may come in either
        /// order. Tiles outside the 2^L by 2^L of the level are left out.
        /// </summary>
        public static List<string> Quads(int mapTypeId, int levelOfDetail, int left, int bottom, int right, int top)
        {
            var quads = new List<string>();
            long lastTile = (1L << levelOfDetail) - 1;

            long x0 = FirstTile(Math.Min(left, right)), x1 = LastTile(Math.Max(left, right));
            long y0 = FirstTile(Math.Min(top, bottom)), y1 = LastTile(Math.Max(top, bottom));
            x0 = Math.Max(0, x0);
            y0 = Math.Max(0, y0);
            x1 = Math.Min(lastTile, x1);
            y1 = Math.Min(lastTile, y1);

            for (long y = y0; y <= y1; y++)
            {
                for (long x = x0; x <= x1; x++)
                {
                    quads.Add(TileXYToQuadKey(mapTypeId, (int)x, (int)y, levelOfDetail));
                }
            }
            return quads;
        }

        /// <summary>
        /// Tile holding the pixel at a rectangle's low edge.
        /// </summary>
        static long FirstTile(int pixel)
        {
            return (long)Math.Floor(pixel / (double)TileSide);
        }

        /// <summary>
        /// Last tile a rectangle reaches when its high edge is at the pixel; an edge on a tile
        /// boundary does not reach the next tile.
        /// </summary>
        static long LastTile(int pixel)
        {
            return (long)Math.Ceiling(pixel / (double)TileSide) - 1;
        }

        static void SplitQuadKey(string quadKey, out int mapTypeId, out string digits)
        {
            int separator = quadKey?.IndexOf(QuadSeparator) ?? -1;
            if (separator <= 0 ||
                !int.TryParse(quadKey.Substring(0, separator), NumberStyles.None, CultureInfo.InvariantCulture, out mapTypeId))
                throw new ArgumentException($"Not a quad key of the form mapTypeId-digits: '{quadKey}'.", nameof(quadKey));

            digits = quadKey.Substring(separator + 1);
            foreach (char c in digits)
            {
                if (c < '0' || c > '3')
                    throw new ArgumentException($"Invalid quad key digit in '{quadKey}'.", nameof(quadKey));
            }
        }

        #endregion

        #region Map type grids

        /// <summary>
        /// The grid of a map type at a level of detail, as the map type service describes it.
        /// </summary>
        struct MapTypeGrid
        {
            public GPDatum Datum;
            public float MetresPerTile;
            public bool ReverseYAxis;
            public float MetresY;
        }

        static async Task<MapTypeGrid> MapTypeGridAsync(int mapTypeId, int levelOfDetail)
        {
            var mapTypes = (IMapTypeService)OMN3.Startup.ServiceProvider?.GetService(typeof(IMapTypeService));
            if (mapTypes == null)
                throw new InvalidOperationException("No map type service is registered.");

            return new MapTypeGrid
            {
                Datum = await mapTypes.GPDatumAsync(mapTypeId),
                MetresPerTile = await mapTypes.MetresPerTileAsync(mapTypeId, levelOfDetail),
                ReverseYAxis = await mapTypes.ReverseYAxisAsync(mapTypeId),
                MetresY = await mapTypes.MetresYAsync(mapTypeId)
            };
        }

        #endregion
    }
}
