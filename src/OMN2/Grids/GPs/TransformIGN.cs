using System;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// UTM and Lambert 93 on GRS80, as IGN uses them with RGF93, which agrees with WGS84 to well
    /// under a metre, so no datum shift is made. Latitude and longitude are in degrees,
    /// eastings and northings in metres.
    /// </summary>
    public static class TransformIGN
    {
        const double DegToRad = Math.PI / 180.0;

        #region UTM

        /// <summary>
        /// WGS84 latitude and longitude to UTM easting and northing in the point's own zone
        /// (6 degree zones from 180°W, with the Norway and Svalbard exceptions); isNorth is false
        /// south of the equator, where the false northing is 10000 km.
        /// </summary>
        public static void Wsg84ToUtm(out double easting, out double northing, out int zone, out bool isNorth,
            double latitude, double longitude)
        {
            zone = UtmZone(latitude, longitude);
            isNorth = latitude >= 0;
            TransverseMercator.Utm(Ellipsoid.GRS80, zone, isNorth).Forward(latitude, longitude, out easting, out northing);
        }

        /// <summary>
        /// UTM easting and northing in the given zone and hemisphere to WGS84 latitude and
        /// longitude.
        /// </summary>
        public static void UtmToWsg84(out double latitude, out double longitude, double easting, double northing, int zone,
            bool isNorth)
        {
            if (zone < 1 || zone > 60)
                throw new ArgumentOutOfRangeException(nameof(zone), zone, "UTM zones run from 1 to 60.");
            TransverseMercator.Utm(Ellipsoid.GRS80, zone, isNorth).Inverse(easting, northing, out latitude, out longitude);
        }

        /// <summary>
        /// The UTM zone of a point: 1 to 60 eastward from 180°W, except zone 32 widened to 3°E to
        /// 12°E between 56°N and 64°N, and zones 31, 33, 35 and 37 widened between 72°N and 84°N.
        /// </summary>
        public static int UtmZone(double latitude, double longitude)
        {
            double lon = longitude;
            if (lon < -180.0 || lon > 180.0)
                lon -= 360.0 * Math.Floor((lon + 180.0) / 360.0);
            // Longitude 180 is the east edge of zone 60.
            int zone = Math.Min(60, (int)Math.Floor((lon + 180.0) / 6.0) + 1);

            if (latitude >= 56.0 && latitude < 64.0 && lon >= 3.0 && lon < 12.0)
                zone = 32;

            if (latitude >= 72.0 && latitude < 84.0 && lon >= 0.0 && lon < 42.0)
            {
                if (lon < 9.0) zone = 31;
                else if (lon < 21.0) zone = 33;
                else if (lon < 33.0) zone = 35;
                else zone = 37;
            }

            return zone;
        }

        #endregion

        #region Lambert 93

        /// <summary>
        /// Lambert 93: conformal conic on GRS80 with standard parallels 44°N and 49°N, origin
        /// 46°30'N 3°E at easting 700 km, northing 6600 km.
        /// </summary>
        const double LambertE0 = 700000.0;
        const double LambertN0 = 6600000.0;
        static readonly double LambertLambda0 = 3.0 * DegToRad;
        static readonly double LambertE = Math.Sqrt(Ellipsoid.GRS80.e2);
        static readonly double LambertN;
        static readonly double LambertAF;
        static readonly double LambertRho0;

        static TransformIGN()
        {
            double phi1 = 44.0 * DegToRad;
            double phi2 = 49.0 * DegToRad;
            double phi0 = 46.5 * DegToRad;
            double m1 = LambertM(phi1);
            double m2 = LambertM(phi2);
            double t1 = LambertT(phi1);
            double t2 = LambertT(phi2);
            LambertN = (Math.Log(m1) - Math.Log(m2)) / (Math.Log(t1) - Math.Log(t2));
            LambertAF = Ellipsoid.GRS80.a * m1 / (LambertN * Math.Pow(t1, LambertN));
            LambertRho0 = LambertAF * Math.Pow(LambertT(phi0), LambertN);
        }

        /// <summary>
        /// WGS84 (RGF93) latitude and longitude to Lambert 93 easting and northing.
        /// </summary>
        public static void Wsg84ToLambert(out double easting, out double northing, double latitude, double longitude)
        {
            double rho = LambertAF * Math.Pow(LambertT(latitude * DegToRad), LambertN);
            double theta = LambertN * (longitude * DegToRad - LambertLambda0);
            easting = LambertE0 + rho * Math.Sin(theta);
            northing = LambertN0 + LambertRho0 - rho * Math.Cos(theta);
        }

        /// <summary>
        /// Lambert 93 easting and northing to WGS84 (RGF93) latitude and longitude. The latitude
        /// is iterated until it moves by less than 1e-12 radians.
        /// </summary>
        public static void LambertToWsg84(out double latitude, out double longitude, double easting, double northing)
        {
            double dx = easting - LambertE0;
            double dy = LambertRho0 - (northing - LambertN0);
            double rho = Math.Sqrt(dx * dx + dy * dy);
            double t = Math.Pow(rho / LambertAF, 1.0 / LambertN);
            double theta = Math.Atan2(dx, dy);

            double phi = Math.PI / 2 - 2 * Math.Atan(t);
            for (int i = 0; i < 100; i++)
            {
                double eSin = LambertE * Math.Sin(phi);
                double next = Math.PI / 2 - 2 * Math.Atan(t * Math.Pow((1 - eSin) / (1 + eSin), LambertE / 2));
                bool done = Math.Abs(next - phi) < 1e-12;
                phi = next;
                if (done)
                    break;
            }

            latitude = phi / DegToRad;
            longitude = (theta / LambertN + LambertLambda0) / DegToRad;
        }

        static double LambertM(double phi)
        {
            double sin = Math.Sin(phi);
            return Math.Cos(phi) / Math.Sqrt(1 - Ellipsoid.GRS80.e2 * sin * sin);
        }

        static double LambertT(double phi)
        {
            double eSin = LambertE * Math.Sin(phi);
            return Math.Tan(Math.PI / 4 - phi / 2) / Math.Pow((1 - eSin) / (1 + eSin), LambertE / 2);
        }

        #endregion
    }
}
