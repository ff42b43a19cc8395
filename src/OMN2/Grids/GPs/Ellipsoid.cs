using System;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Reference ellipsoid given by its semi-major axis a and semi-minor axis b, in metres.
    /// </summary>
    [Serializable]
    public class Ellipsoid
    {
        /// <summary>
        /// Airy 1830, the ellipsoid of OSGB36 and the British national grid.
        /// </summary>
        public static readonly Ellipsoid Airy1830 = new Ellipsoid(6377563.396, 6356256.909);

        /// <summary>
        /// Airy Modified, the ellipsoid of Ireland 1965 and the Irish grid.
        /// </summary>
        public static readonly Ellipsoid AiryModified = new Ellipsoid(6377340.189, 6356034.447);

        /// <summary>
        /// GRS80, the ellipsoid of ETRS89 and RGF93; WGS84 differs from it by 0.1 mm in b.
        /// </summary>
        public static readonly Ellipsoid GRS80 = new Ellipsoid(6378137.000, 6356752.3141);

        public Ellipsoid(double aSemiMajor, double aSemiMinor)
        {
            a = aSemiMajor;
            b = aSemiMinor;
            e2 = (a * a - b * b) / (a * a);
        }

        /// <summary>
        /// Semi-major axis (equatorial radius) in metres.
        /// </summary>
        public double a { get; }

        /// <summary>
        /// Semi-minor axis (polar radius) in metres.
        /// </summary>
        public double b { get; }

        /// <summary>
        /// First eccentricity squared.
        /// </summary>
        public double e2 { get; }

        /// <summary>
        /// Latitude, longitude (radians) and ellipsoid height (metres) to Earth-centred
        /// cartesian X, Y, Z in metres.
        /// </summary>
        public void ToCartesian(double phi, double lambda, double height, out double x, out double y, out double z)
        {
            double sinPhi = Math.Sin(phi);
            double cosPhi = Math.Cos(phi);
            // nu is the radius of curvature in the prime vertical.
            double nu = a / Math.Sqrt(1 - e2 * sinPhi * sinPhi);

            x = (nu + height) * cosPhi * Math.Cos(lambda);
            y = (nu + height) * cosPhi * Math.Sin(lambda);
            z = ((1 - e2) * nu + height) * sinPhi;
        }

        /// <summary>
        /// Earth-centred cartesian X, Y, Z (metres) to latitude, longitude (radians) and ellipsoid
        /// height (metres). The latitude is iterated until it moves by less than 1e-12 radians
        /// (about 6 micrometres on the ground).
        /// </summary>
        public void FromCartesian(double x, double y, double z, out double phi, out double lambda, out double height)
        {
            lambda = Math.Atan2(y, x);
            double p = Math.Sqrt(x * x + y * y);
            // First estimate ignores the height; each pass refines it with nu at the last latitude.
            phi = Math.Atan2(z, p * (1 - e2));
            double nu = a;
            for (int i = 0; i < 100; i++)
            {
                double sinPhi = Math.Sin(phi);
                nu = a / Math.Sqrt(1 - e2 * sinPhi * sinPhi);
                double next = Math.Atan2(z + e2 * nu * sinPhi, p);
                bool done = Math.Abs(next - phi) < 1e-12;
                phi = next;
                if (done)
                    break;
            }

            double sin = Math.Sin(phi);
            nu = a / Math.Sqrt(1 - e2 * sin * sin);
            // p / cos(phi) is undefined at the poles; there the height comes from z instead.
            double cos = Math.Cos(phi);
            height = Math.Abs(cos) > 1e-10 ? p / cos - nu : Math.Abs(z) - nu * (1 - e2);
        }
    }
}
