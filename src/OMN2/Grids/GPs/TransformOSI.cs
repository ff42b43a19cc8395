using System;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Irish grid conversions: lettered references (OSI) to and from numeric eastings and
    /// northings (OSINatGrid, metres), to and from Ireland 1965 latitude and longitude (Airy
    /// Modified, degrees), and to and from WGS84 (degrees) by the Helmert shift that Ordnance
    /// Survey Ireland publishes, good to about 2 metres.
    /// </summary>
    public static class TransformOSI
    {
        /// <summary>
        /// The grid is 5 by 5 squares of 100 km, lettered A to Z without I from the north-west,
        /// so V is at the false origin and O is 300 km east and 200 km north of it.
        /// </summary>
        const int Squares = 5;

        #region Lettered references

        /// <summary>
        /// Numeric eastings and northings to the letter of their 100 km square and the offsets
        /// within it, so 315904, 234671 gives "O", 15904, 34671. Outside the grid there is no
        /// square: the name is empty and the offsets are the full easting and northing.
        /// </summary>
        public static void OSINatGridToOSI(out string squareName, out double gridX, out double gridY, double x, double y)
        {
            int e100k = (int)Math.Floor(x / GridReferenceText.SquareSide);
            int n100k = (int)Math.Floor(y / GridReferenceText.SquareSide);
            if (e100k < 0 || e100k >= Squares || n100k < 0 || n100k >= Squares)
            {
                squareName = "";
                gridX = x;
                gridY = y;
                return;
            }

            squareName = TransformOS.Letter((Squares - 1 - n100k) * Squares + e100k).ToString();
            gridX = x - e100k * GridReferenceText.SquareSide;
            gridY = y - n100k * GridReferenceText.SquareSide;
        }

        /// <summary>
        /// A lettered reference ("O 15904 34671", "O1590434671", "O 159 346", "O") to eastings and
        /// northings of the south-west corner of the cell its precision gives. Without a letter,
        /// up to five digits a side are taken in the square that puts the point nearest the
        /// reference point (refX, refY); six or seven digits a side are whole eastings and
        /// northings. False, with 0, 0, when the text is not a reference on the grid.
        /// </summary>
        public static bool OSIToOSINatGrid(out double x, out double y, string gridReference, double refX, double refY)
        {
            x = 0;
            y = 0;
            if (!GridReferenceText.TryParse(gridReference, 1, out string letters, out double east, out double north,
                    out int digits))
                return false;

            double resultX, resultY;
            if (letters.Length == 1)
            {
                int index = TransformOS.LetterIndex(letters[0]);
                if (index < 0)
                    return false;
                resultX = (index % Squares) * GridReferenceText.SquareSide + east;
                resultY = (Squares - 1 - index / Squares) * GridReferenceText.SquareSide + north;
            }
            else if (digits > 5)
            {
                resultX = east;
                resultY = north;
            }
            else
            {
                resultX = GridReferenceText.NearestTo(east, refX, Squares);
                resultY = GridReferenceText.NearestTo(north, refY, Squares);
            }

            if (resultX >= Squares * GridReferenceText.SquareSide || resultY >= Squares * GridReferenceText.SquareSide)
                return false;

            x = resultX;
            y = resultY;
            return true;
        }

        #endregion

        #region Projection and datum

        /// <summary>
        /// Eastings and northings to Ireland 1965 latitude and longitude in degrees.
        /// </summary>
        public static void OSINatGridToOSILatLon(out double lat, out double lon, double x, double y)
        {
            TransverseMercator.IrishGrid.Inverse(x, y, out lat, out lon);
        }

        /// <summary>
        /// Ireland 1965 latitude and longitude in degrees to eastings and northings.
        /// </summary>
        public static void OSILatLonToOSINatGrid(out double x, out double y, double lat, double lon)
        {
            TransverseMercator.IrishGrid.Forward(lat, lon, out x, out y);
        }

        /// <summary>
        /// Eastings and northings with an Ireland 1965 ellipsoid height to WGS84 latitude,
        /// longitude (degrees) and ellipsoid height (metres).
        /// </summary>
        public static void OSINatGridToWGS84(out double lat, out double lon, out double resultHeight, double x, double y,
            double height)
        {
            TransverseMercator.IrishGrid.Inverse(x, y, out double irishLat, out double irishLon);
            DatumShift.Ireland1965.ToWgs84(irishLat, irishLon, height, out lat, out lon, out resultHeight);
        }

        /// <summary>
        /// WGS84 latitude, longitude (degrees) and ellipsoid height to eastings, northings and the
        /// Ireland 1965 ellipsoid height.
        /// </summary>
        public static void WGS84ToOSINatGrid(out double x, out double y, out double resultHeight, double lat, double lon,
            double height)
        {
            DatumShift.Ireland1965.FromWgs84(lat, lon, height, out double irishLat, out double irishLon, out resultHeight);
            TransverseMercator.IrishGrid.Forward(irishLat, irishLon, out x, out y);
        }

        #endregion
    }
}
