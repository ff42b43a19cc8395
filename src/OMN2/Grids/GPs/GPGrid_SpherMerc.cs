using System;
using System.Text;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Represents Grid point coordinates in Spherical Mercator format.
    /// See: http://blogs.msdn.com/b/codefx/archive/2011/03/18/bing-maps-morton-index-and-quadtree-data-encoding.aspx
    /// and: http://msdn.microsoft.com/en-us/library/ff701716.aspx
    /// </summary>
    /// 
    public class GPGrid_SpherMerc : GPBaseProjection
    {
        /// <summary>
        /// Radius of the World (geo coordinates) in metres
        /// </summary>
        const double EarthRadius = 6378137;

        /// <summary>
        /// Minimum geographic bounds in decimal latitude - aprox -85.05112878.
        /// and -180 decimal longitude
        /// </summary>
        const double MinLatitude = -85.05112878;

        /// <summary>
        /// Maximum geographic bounds in decimal latitude - aprox 85.05112878.
        /// and 180 decimal longitude
        /// </summary>
        const double MaxLatitude = 85.05112878;

        const double MaxLongitude = 180;
        const double MinLongitude = -180;

        int ObjVersion = 100;
        string coordinateLabel = "SpheMerc";

        #region Constructors

        /// <summary>
        /// The default level 11 gives a 256 &lt;&lt; 11 = 524288 pixel wide world map, the scale
        /// that pixel x and y are read at by the conversions below.
        /// </summary>
        public GPGrid_SpherMerc()
        {
            x = 0;
            y = 0;
            height = 0;
            DetailLevel = 11;
        }

        public GPGrid_SpherMerc(IGPElement igpElement)
            : base(igpElement)
        { }

        #endregion

        /// <summary>
        /// Level of detail currently in use.
        /// </summary>
        public int DetailLevel { get; set; }

        #region IGP inherited methods + properties
        public override string GridType
        {
            get { return "Spherical Mercator"; }
        }

        public override enGridType iGridType
        {
            get
            {
                return enGridType.SpherMerc;
            }
        }

        public override int ObjType
        {
            get
            {
                return 111;
            }
        }

        #endregion

        #region StaticMethods
        /// <summary>
        /// Create a GPGrid_SpherMerc coordinate object
        /// </summary>
        /// <param name="aDetailLevel">Level of detail</param>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <param name="aHeight">Height</param>
        /// <returns>GPGrid_SpherMerc object</returns>
        public static GPGrid_SpherMerc Create(int aDetailLevel, double x, double y, int aHeight = 0)
        {
            return new GPGrid_SpherMerc() { xValue = x, yValue = y, heightValue = aHeight, DetailLevel = aDetailLevel };
        }
        #endregion

        #region Virtual methods

        /// <summary>
        /// Returns grid datum type
        /// </summary>
        /// <returns>GPDatum gridDatum</returns>
        public override GPDatum Datum()
        {
            return GPDatum.SpherMerc;
        }

        /// <summary>
        /// Returns coordinate grid units
        /// </summary>
        /// <returns>string coordinate grid units</returns>
        public override string ToStringUnit()
        {
            string stringUnit = "M / M (Spherical Mercator)";

            return stringUnit;
        }


        /// <summary>
        /// Each level doubles the map size, so going from level 11 to 13 multiplies x and y by 2^2
        /// = 4, and going down one level halves them.
        /// </summary>
        public IGP ConvertToLevelOfDetail(int LevelOfDetail)
        {
            GPGrid_SpherMerc newPoint = (GPGrid_SpherMerc)this.Clone();
            int diff = LevelOfDetail - this.DetailLevel;
            // The factor is held as a float, so very large pixel coordinates at high levels lose
            // precision when scaled.
            float factor = (float)Math.Pow(2, diff);

            newPoint.x *= factor;
            newPoint.y *= factor;
            newPoint.DetailLevel = LevelOfDetail;

            // The result is a new wrapper around the clone, and this point keeps its own values.
            // The clone's DetailLevel is set to LevelOfDetail.
            return new GP(newPoint);
        }

        /// <summary>
        /// Returns coordinates as a formatted String.
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            return "TBA";
        }
        #endregion

        #region "Internal methods"

        /// <summary>
        /// Clips a number to the specified minimum and maximum values.
        /// </summary>
        private static double Clip(double n, double minValue, double maxValue)
        {
            // Max is taken before Min, so a range with minValue above maxValue always returns
            // maxValue.
            return Math.Min(Math.Max(n, minValue), maxValue);
        }

        /// <summary>
        /// Determines the map width and height (in pixels) at a specified level
        /// of detail.
        /// </summary>
        public static uint MapSize(int levelOfDetail)
        {
            // Each tile is 256 pixels and each level doubles the tiles per side, so level 1 is 512
            // and level 3 is 2048. The uint shift overflows above level 23.
            return (uint)256 << levelOfDetail;
        }

        /// <summary>
        /// Determines the ground resolution (in meters per pixel) at a specified
        /// latitude and level of detail.
        /// </summary>
        /// <param name="latitude">Latitude (in degrees) at which to measure the
        /// ground resolution.</param>
        /// <param name="levelOfDetail">Level of detail, from 1 (lowest detail)
        /// to 23 (highest detail).</param>
        /// <returns>The ground resolution, in meters per pixel.</returns>
        public static double GroundResolution(double latitude, int levelOfDetail)
        {
            // The latitude is clipped to the Mercator limits so that cosine stays positive and
            // matches the area the projection covers.
            latitude = Clip(latitude, GPGrid_SpherMerc.MinLatitude, GPGrid_SpherMerc.MaxLatitude);
            // Dividing degrees by 180 (MaxLongitude) and multiplying by pi gives radians. At the
            // equator, level 1 gives 2 * pi * 6378137 / 512, about 78271.5 metres per pixel.
            return Math.Cos(latitude * Math.PI / GPGrid_SpherMerc.MaxLongitude) * 2 * Math.PI * GPGrid_SpherMerc.EarthRadius / GPGrid_SpherMerc.MapSize(levelOfDetail);
        }

        /// <summary>
        /// Determines the map scale at a specified latitude, level of detail,
        /// and screen resolution.
        /// </summary>
        /// <param name="latitude">Latitude (in degrees) at which to measure the
        /// map scale.</param>
        /// <param name="levelOfDetail">Level of detail, from 1 (lowest detail)
        /// to 23 (highest detail).</param>
        /// <param name="screenDpi">Resolution of the screen, in dots per inch.</param>
        /// <returns>The map scale, expressed as the denominator N of the ratio 1 : N.</returns>
        public static double MapScale(double latitude, int levelOfDetail, int screenDpi)
        {
            // 0.0254 metres per inch turns metres per pixel into a 1 : N ratio. At 96 dpi and
            // 78271.5 m/px, N is about 295.8 million.
            return GroundResolution(latitude, levelOfDetail) * screenDpi / 0.0254;
        }

        /// <summary>
        /// Converts a point from pixel XY coordinates to latitude/longitude WGS-84
        /// coordinates (in degrees).
        /// </summary>
        /// <param name="pixelX">X coordinate of the point, in pixels.</param>
        /// <param name="pixelY">Y coordinates of the point, in pixels.</param>
        /// <param name="levelOfDetail">Level of detail, from 1 (lowest detail) to 23 (highest detail)</param>
        /// <param name="latitude">Output parameter receiving the latitude.</param>
        /// <param name="longitude">Output parameter receiving the longitude.</param>
        public static void PixelXYToLatLong(int pixelX, int pixelY, int levelOfDetail,
            out double latitude, out double longitude)
        {
            double mapSize = (double)MapSize(levelOfDetail);
            // x runs from -0.5 at the left edge to just under 0.5 at the right, so longitude
            // covers -180 up to about 180.
            double x = (Clip(pixelX, 0, mapSize - 1) / mapSize) - 0.5;
            // Y is measured from the top here, so a larger pixelY gives a point further south.
            // Pixel 0 gives the northern limit.
            double y = 0.5 - (Clip(pixelY, 0, mapSize - 1) / mapSize);
            // This is the inverse Mercator: y of 0 gives latitude 0, and y of 0.5 gives about
            // 85.0511 degrees.
            latitude = 90 - 360 * Math.Atan(Math.Exp(-y * 2 * Math.PI)) / Math.PI;
            longitude = 360 * x;
        }

        /// <summary>
        /// Converts a pixel from pixel XY coordinates at a specified level of detail
        /// into tile coordinates.
        /// </summary>
        /// <param name="pixelX">Pixel X coordinate.</param>
        /// <param name="pixelY">Pixel Y coordinate.</param>
        /// <param name="tileX">Output parameter receiving the tile X coordinate.</param>
        /// <param name="tileY">Output parameter receiving the tile Y coordinate.</param>
        public static void PixelXYToTileXY(int pixelX, int pixelY,
            out int tileX, out int tileY)
        {
            // Integer division truncates toward zero, so a negative pixel in the range -1 to -255
            // lands in tile 0, not tile -1.
            tileX = pixelX / 256;
            tileY = pixelY / 256;
        }

        /// <summary>
        /// Converts tile XY coordinates into pixel XY coordinates of the upper-left pixel
        /// of the specified tile.
        /// </summary>
        /// <param name="tileX">Tile X coordinate.</param>
        /// <param name="tileY">Tile Y coordinate.</param>
        /// <param name="pixelX">Output parameter receiving the pixel X coordinate.</param>
        /// <param name="pixelY">Output parameter receiving the pixel Y coordinate.</param>
        public static void TileXYToPixelXY(int tileX, int tileY,
            out int pixelX, out int pixelY)
        {
            // This gives the tile's corner pixel. Tile coordinates above about 8388607 overflow
            // int.
            pixelX = tileX * 256;
            pixelY = tileY * 256;
        }

        /// <summary>
        /// Converts tile XY coordinates into a QuadKey at a specified level of detail.
        /// </summary>
        /// <param name="tileX">Tile X coordinate.</param>
        /// <param name="tileY">Tile Y coordinate.</param>
        /// <param name="levelOfDetail">Level of detail, from 1 (lowest detail) to 23 (highest detail).</param>
        /// <returns>A string containing the QuadKey.</returns>
        public static string TileXYToQuadKey(int tileX, int tileY, int levelOfDetail)
        {
            StringBuilder quadKey = new StringBuilder();
            // The highest bit comes first, so the key has exactly levelOfDetail digits. Tile (3,5)
            // at level 3 gives "213".
            for (int i = levelOfDetail; i > 0; i--)
            {
                char digit = '0';
                int mask = 1 << (i - 1);
                if ((tileX & mask) != 0)
                {
                    // The x bit adds 1 and the y bit adds 2, so each digit is in the range '0' to
                    // '3'.
                    digit++;
                }
                if ((tileY & mask) != 0)
                {
                    digit++;
                    digit++;
                }
                quadKey.Append(digit);
            }
            return quadKey.ToString();
        }

        /// <summary>
        /// Converts a QuadKey into tile XY coordinates.
        /// </summary>
        /// <param name="quadKey">QuadKey of the tile.</param>
        /// <param name="tileX">Output parameter receiving the tile X coordinate.</param>
        /// <param name="tileY">Output parameter receiving the tile Y coordinate.</param>
        /// <param name="levelOfDetail">Output parameter receiving the level of detail.</param>
        public static void QuadKeyToTileXY(string quadKey, out int tileX, out int tileY, out int levelOfDetail)
        {
            tileX = tileY = 0;
            // The key length is the level, and an empty key gives tile (0,0) at level 0. A null
            // key throws a NullReferenceException.
            levelOfDetail = quadKey.Length;
            for (int i = levelOfDetail; i > 0; i--)
            {
                int mask = 1 << (i - 1);
                // Digits are read from the left, matching the highest-bit-first order of
                // TileXYToQuadKey.
                switch (quadKey[levelOfDetail - i])
                {
                    case '0':
                        break;
                    case '1':
                        tileX |= mask;
                        break;
                    case '2':
                        tileY |= mask;
                        break;
                    case '3':
                        tileX |= mask;
                        tileY |= mask;
                        break;
                    default:
                        throw new ArgumentException("Invalid QuadKey digit sequence.");
                }
            }
        }

        #endregion 

        #region Conversion
        /// <summary>
        /// Convert this SpherMerc point to another coordinate system
        /// </summary>
        /// <param name="targetPoint">Target point: Any GP coordinate will suffice - its type determines the conversion destination</param>
        /// <returns>Ref to converted point</returns>
        public override IGP ConvertToGeneric(ref IGP targetPoint)
        {
            if (targetPoint is GPGrid_WGS84)
                return ConvertToSpecific((GPGrid_WGS84)targetPoint);
            if (targetPoint is GPGrid_UTM)  // via WGS94
            {
                // There is no direct route to UTM, so the conversion goes through a temporary
                // WGS84 point built from this point's pixel values.
                IGP targetA = ConvertToSpecific(new GPGrid_WGS84());
                return targetA.ConvertToGeneric(ref targetPoint);
            }
            // Any other target type is returned unchanged, with no conversion done.
            return targetPoint;
        }

        /// <summary>
        /// Convert pixel XY (SpherMerc) to lat/long (Wgs84) coordinates 
        /// NOTE: This uses the projection's DetailLevel
        /// </summary>
        /// <param name="targetCoordinate"></param>
        /// <returns>IGP target (WGS84)</returns>
        private IGP ConvertToSpecific(GPGrid_WGS84 targetCoordinate)
        {
            double latitude, longitude;
            // The pixel values are truncated to int before conversion, so fractional pixels are
            // lost.
            PixelXYToLatLong((int)xValue, (int)yValue, DetailLevel, out latitude, out longitude);
            targetCoordinate.latitudeValue = latitude;
            targetCoordinate.longitudeValue = longitude;
            return targetCoordinate;
        }
        #endregion
    }
}
