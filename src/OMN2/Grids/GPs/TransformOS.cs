using System;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// British national grid conversions: lettered references (OSGB) to and from numeric eastings
    /// and northings (NatGridUK, metres from the false origin), to and from OSGB36 latitude and
    /// longitude (Airy 1830, degrees), and to and from WGS84 (degrees) by the Helmert shift of
    /// the Ordnance Survey's "A guide to coordinate systems in Great Britain". The Helmert shift
    /// is good to a few metres; OSTN15 is not used.
    /// </summary>
    public static class TransformOS
    {
        const double DegToRad = Math.PI / 180.0;

        /// <summary>
        /// The grid covers 0 to 700 km east and 0 to 1300 km north of the false origin.
        /// </summary>
        const int SquaresEast = 7;
        const int SquaresNorth = 13;

        #region Lettered references

        /// <summary>
        /// Numeric eastings and northings to the two letters of their 100 km square and the
        /// offsets within it, so 651409, 313177 gives "TG", 51409, 13177. Outside the grid there
        /// is no square: the name is empty and the offsets are the full easting and northing.
        /// </summary>
        public static void NatGridUKToOSGB(out string squareName, out double gridX, out double gridY, double x, double y)
        {
            int e100k = (int)Math.Floor(x / GridReferenceText.SquareSide);
            int n100k = (int)Math.Floor(y / GridReferenceText.SquareSide);
            if (e100k < 0 || e100k >= SquaresEast || n100k < 0 || n100k >= SquaresNorth)
            {
                squareName = "";
                gridX = x;
                gridY = y;
                return;
            }

            // The 500 km squares (S, T, N, O, H, J) and the 100 km squares within each are lettered
            // A to Z without I, row by row from the north-west.
            int l1 = (19 - n100k) - (19 - n100k) % 5 + (e100k + 10) / 5;
            int l2 = (19 - n100k) * 5 % 25 + e100k % 5;
            squareName = new string(new[] { Letter(l1), Letter(l2) });
            gridX = x - e100k * GridReferenceText.SquareSide;
            gridY = y - n100k * GridReferenceText.SquareSide;
        }

        /// <summary>
        /// A lettered reference ("TG 51409 13177", "tg5140913177", "SP 108 367", "SP") to eastings
        /// and northings of the south-west corner of the cell its precision gives. Without
        /// letters, up to five digits a side are taken in the 100 km square that puts the point
        /// nearest the reference point (refX, refY), as the map centre; six or seven digits a side
        /// are whole eastings and northings. False, with 0, 0, when the text is not a reference on
        /// the grid.
        /// </summary>
        public static bool OSGBToNatGridUK(out double x, out double y, string gridReference, double refX, double refY)
        {
            x = 0;
            y = 0;
            if (!GridReferenceText.TryParse(gridReference, 2, out string letters, out double east, out double north,
                    out int digits))
                return false;

            double resultX, resultY;
            if (letters.Length == 2)
            {
                if (!SquareOrigin(letters, out int e100k, out int n100k))
                    return false;
                resultX = e100k * GridReferenceText.SquareSide + east;
                resultY = n100k * GridReferenceText.SquareSide + north;
            }
            else if (digits > 5)
            {
                resultX = east;
                resultY = north;
            }
            else
            {
                resultX = GridReferenceText.NearestTo(east, refX, SquaresEast);
                resultY = GridReferenceText.NearestTo(north, refY, SquaresNorth);
            }

            if (resultX >= SquaresEast * GridReferenceText.SquareSide || resultY >= SquaresNorth * GridReferenceText.SquareSide)
                return false;

            x = resultX;
            y = resultY;
            return true;
        }

        /// <summary>
        /// The 100 km square of two letters, in squares east and north of the false origin. False
        /// for letters that name no square of the grid.
        /// </summary>
        static bool SquareOrigin(string letters, out int e100k, out int n100k)
        {
            e100k = -1;
            n100k = -1;
            int l1 = LetterIndex(letters[0]);
            int l2 = LetterIndex(letters[1]);
            if (l1 < 0 || l2 < 0)
                return false;

            e100k = ((l1 - 2) % 5) * 5 + l2 % 5;
            n100k = (19 - (l1 / 5) * 5) - l2 / 5;
            // The modulo of a negative number is negative in C#, so the first letters A and B land
            // outside too.
            return l1 >= 2 && e100k >= 0 && e100k < SquaresEast && n100k >= 0 && n100k < SquaresNorth;
        }

        /// <summary>
        /// Position of a letter in the 25-letter alphabet without I, or -1.
        /// </summary>
        internal static int LetterIndex(char c)
        {
            c = char.ToUpperInvariant(c);
            if (c < 'A' || c > 'Z' || c == 'I')
                return -1;
            int i = c - 'A';
            return i > 8 ? i - 1 : i;
        }

        /// <summary>
        /// Letter at a position of the 25-letter alphabet without I.
        /// </summary>
        internal static char Letter(int index)
        {
            return (char)('A' + (index > 7 ? index + 1 : index));
        }

        #endregion

        #region Projection and datum

        /// <summary>
        /// Eastings and northings to OSGB36 latitude and longitude in degrees.
        /// </summary>
        public static void NatGridUKToOSGBLatLon(out double lat, out double lon, double x, double y)
        {
            TransverseMercator.NationalGridGB.Inverse(x, y, out lat, out lon);
        }

        /// <summary>
        /// OSGB36 latitude and longitude in degrees to eastings and northings.
        /// </summary>
        public static void OSGBLatLonToNatGridUK(out double x, out double y, double lat, double lon)
        {
            TransverseMercator.NationalGridGB.Forward(lat, lon, out x, out y);
        }

        /// <summary>
        /// Eastings and northings with an OSGB36 ellipsoid height to WGS84 latitude, longitude
        /// (degrees) and ellipsoid height (metres).
        /// </summary>
        public static void NatGridUKToWGS84(out double lat, out double lon, out double resultHeight, double x, double y,
            double height)
        {
            TransverseMercator.NationalGridGB.Inverse(x, y, out double osgbLat, out double osgbLon);
            DatumShift.Osgb36.ToWgs84(osgbLat, osgbLon, height, out lat, out lon, out resultHeight);
        }

        /// <summary>
        /// WGS84 latitude, longitude (degrees) and ellipsoid height to eastings, northings and the
        /// OSGB36 ellipsoid height, through GridConversion (which takes radians).
        /// </summary>
        public static void WGS84ToNatGridUK(out double x, out double y, out double resultHeight, double lat, double lon,
            double height)
        {
            double phi = lat * DegToRad;
            double lambda = lon * DegToRad;
            double h = height;
            new GridConversion().WGS84ToOSGB(out x, out y, out resultHeight, ref phi, ref lambda, ref h);
        }

        #endregion

        /// <summary>
        /// Splits decimal degrees into whole degrees, minutes and rounded seconds, each carrying the
        /// sign of the value: -1.5 gives -1, -30, 0. Seconds that round to 60 carry into the
        /// minutes and minutes into the degrees.
        /// </summary>
        public static void GetDegMinSec(double value, out int deg, out int min, out int sec)
        {
            int sign = value < 0 ? -1 : 1;
            double totalSeconds = Math.Round(Math.Abs(value) * 3600.0);
            deg = (int)(totalSeconds / 3600);
            totalSeconds -= deg * 3600.0;
            min = (int)(totalSeconds / 60);
            sec = (int)(totalSeconds - min * 60.0);

            deg *= sign;
            min *= sign;
            sec *= sign;
        }
    }
}
