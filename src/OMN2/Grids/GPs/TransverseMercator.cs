using System;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Transverse Mercator projection of one ellipsoid and parameter set, with the series of the
    /// Ordnance Survey's "A guide to coordinate systems in Great Britain" (annex C) in both
    /// directions. Latitude and longitude are in degrees, eastings and northings in metres.
    /// </summary>
    [Serializable]
    public class TransverseMercator
    {
        const double DegToRad = Math.PI / 180.0;

        /// <summary>
        /// British national grid: Airy 1830, true origin 49°N 2°W, false origin 400 km west and
        /// 100 km north of it, scale 0.9996012717 on the central meridian.
        /// </summary>
        public static readonly TransverseMercator NationalGridGB =
            new TransverseMercator(Ellipsoid.Airy1830, 0.9996012717, 49.0, -2.0, 400000.0, -100000.0);

        /// <summary>
        /// Irish grid: Airy Modified, true origin 53°30'N 8°W, false easting 200 km, false
        /// northing 250 km, scale 1.000035 on the central meridian.
        /// </summary>
        public static readonly TransverseMercator IrishGrid =
            new TransverseMercator(Ellipsoid.AiryModified, 1.000035, 53.5, -8.0, 200000.0, 250000.0);

        readonly Ellipsoid _ellipsoid;
        readonly double _f0;
        readonly double _phi0;
        readonly double _lambda0;
        readonly double _e0;
        readonly double _n0;
        readonly double _n;

        public TransverseMercator(Ellipsoid ellipsoid, double scaleFactor, double originLatitude, double centralMeridian,
            double falseEasting, double falseNorthing)
        {
            _ellipsoid = ellipsoid;
            _f0 = scaleFactor;
            _phi0 = originLatitude * DegToRad;
            _lambda0 = centralMeridian * DegToRad;
            _e0 = falseEasting;
            _n0 = falseNorthing;
            _n = (ellipsoid.a - ellipsoid.b) / (ellipsoid.a + ellipsoid.b);
        }

        /// <summary>
        /// A UTM zone on the given ellipsoid: central meridian 6 * zone - 183 degrees, scale
        /// 0.9996, false easting 500 km, false northing 10000 km in the southern hemisphere.
        /// </summary>
        public static TransverseMercator Utm(Ellipsoid ellipsoid, int zone, bool isNorth)
        {
            return new TransverseMercator(ellipsoid, 0.9996, 0.0, 6.0 * zone - 183.0, 500000.0, isNorth ? 0.0 : 10000000.0);
        }

        /// <summary>
        /// Latitude and longitude (degrees) to easting and northing (metres).
        /// </summary>
        public void Forward(double latitude, double longitude, out double easting, out double northing)
        {
            double phi = latitude * DegToRad;
            double dLambda = longitude * DegToRad - _lambda0;

            double sinPhi = Math.Sin(phi);
            double cosPhi = Math.Cos(phi);
            double tanPhi = Math.Tan(phi);
            double tan2 = tanPhi * tanPhi;
            double tan4 = tan2 * tan2;

            Radii(sinPhi, out double nu, out double rho);
            double eta2 = nu / rho - 1;

            double I = MeridianArc(phi) + _n0;
            double II = nu / 2 * sinPhi * cosPhi;
            double III = nu / 24 * sinPhi * Math.Pow(cosPhi, 3) * (5 - tan2 + 9 * eta2);
            double IIIA = nu / 720 * sinPhi * Math.Pow(cosPhi, 5) * (61 - 58 * tan2 + tan4);
            double IV = nu * cosPhi;
            double V = nu / 6 * Math.Pow(cosPhi, 3) * (nu / rho - tan2);
            double VI = nu / 120 * Math.Pow(cosPhi, 5) * (5 - 18 * tan2 + tan4 + 14 * eta2 - 58 * tan2 * eta2);

            double l2 = dLambda * dLambda;
            northing = I + l2 * (II + l2 * (III + l2 * IIIA));
            easting = _e0 + dLambda * (IV + l2 * (V + l2 * VI));
        }

        /// <summary>
        /// Easting and northing (metres) to latitude and longitude (degrees). The footpoint
        /// latitude is iterated until the meridian arc matches the northing to 0.01 mm.
        /// </summary>
        public void Inverse(double easting, double northing, out double latitude, out double longitude)
        {
            double a = _ellipsoid.a;
            double phi = (northing - _n0) / (a * _f0) + _phi0;
            double M = MeridianArc(phi);
            for (int i = 0; i < 100 && Math.Abs(northing - _n0 - M) >= 0.00001; i++)
            {
                phi += (northing - _n0 - M) / (a * _f0);
                M = MeridianArc(phi);
            }

            double sinPhi = Math.Sin(phi);
            double cosPhi = Math.Cos(phi);
            double tanPhi = Math.Tan(phi);
            double secPhi = 1 / cosPhi;
            double tan2 = tanPhi * tanPhi;
            double tan4 = tan2 * tan2;
            double tan6 = tan4 * tan2;

            Radii(sinPhi, out double nu, out double rho);
            double eta2 = nu / rho - 1;
            double nu3 = nu * nu * nu;
            double nu5 = nu3 * nu * nu;
            double nu7 = nu5 * nu * nu;

            double VII = tanPhi / (2 * rho * nu);
            double VIII = tanPhi / (24 * rho * nu3) * (5 + 3 * tan2 + eta2 - 9 * tan2 * eta2);
            double IX = tanPhi / (720 * rho * nu5) * (61 + 90 * tan2 + 45 * tan4);
            double X = secPhi / nu;
            double XI = secPhi / (6 * nu3) * (nu / rho + 2 * tan2);
            double XII = secPhi / (120 * nu5) * (5 + 28 * tan2 + 24 * tan4);
            double XIIA = secPhi / (5040 * nu7) * (61 + 662 * tan2 + 1320 * tan4 + 720 * tan6);

            double dE = easting - _e0;
            double dE2 = dE * dE;
            double lat = phi - dE2 * (VII - dE2 * (VIII - dE2 * IX));
            double lon = _lambda0 + dE * (X - dE2 * (XI - dE2 * (XII - dE2 * XIIA)));

            latitude = lat / DegToRad;
            longitude = lon / DegToRad;
        }

        /// <summary>
        /// nu and rho, the radii of curvature in the prime vertical and in the meridian, scaled
        /// by F0.
        /// </summary>
        void Radii(double sinPhi, out double nu, out double rho)
        {
            double a = _ellipsoid.a;
            double e2 = _ellipsoid.e2;
            double w = 1 - e2 * sinPhi * sinPhi;
            nu = a * _f0 / Math.Sqrt(w);
            rho = a * _f0 * (1 - e2) / (w * Math.Sqrt(w));
        }

        /// <summary>
        /// M, the meridian arc from the origin latitude to phi (radians), scaled by F0, as a
        /// series in n to n cubed.
        /// </summary>
        double MeridianArc(double phi)
        {
            double n = _n;
            double n2 = n * n;
            double n3 = n2 * n;
            double dPhi = phi - _phi0;
            double sPhi = phi + _phi0;
            return _ellipsoid.b * _f0 *
                   ((1 + n + 5.0 / 4 * n2 + 5.0 / 4 * n3) * dPhi
                    - (3 * n + 3 * n2 + 21.0 / 8 * n3) * Math.Sin(dPhi) * Math.Cos(sPhi)
                    + (15.0 / 8 * n2 + 15.0 / 8 * n3) * Math.Sin(2 * dPhi) * Math.Cos(2 * sPhi)
                    - 35.0 / 24 * n3 * Math.Sin(3 * dPhi) * Math.Cos(3 * sPhi));
        }
    }
}
