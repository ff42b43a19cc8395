using System;
using System.Linq;

namespace OMN2.Grids.GPs
{
    public class GridConversion
    {
        const double AIRY1830_A = 6377563.396,
            AIRY1830_B = 6356256.910;
        const double GRS80_A = 6378137.000,
        GRS80_B = 6356752.3141;
        /// <summary>
        /// These are Helmert parameters from WGS84 to OSGB36. Rotations are given in arc seconds
        /// and divided by 206264.8 arc seconds per radian.
        /// </summary>
        const double W2OtX = -446.448,  // translation in x (consistent units)
            W2OtY = +125.157,           // translation in y (consistent units)
            W2OtZ = -542.060,           // translation in z (consistent units)
            W2Os = +20.4894E-6,         // s (unitless)
            W2OrX = -0.1502 / 206264.8, // rx in radians
            W2OrY = -0.2470 / 206264.8, // ry in radians
            W2OrZ = -0.8421 / 206264.8; // rz in radians
        const double NGN0 = -100000.0,  // measured in metres
            NGE0 = +400000.0,           // measured in metres
            NGF0 = 0.9996012717,        // unitless
        NGPhi0 = 49.0 * 2 * Math.PI / 360, // 49/180 * pi in radians
            NGLamda0 = -2.0 * 2 * Math.PI / 360, // -2/180 * pi in radians
            // Parameters for Airy 1830 (a.k.a. NGa, NGb here) and GRS 80 see Grid ref p16:
            NGa = AIRY1830_A,           // equatorial radius
            NGb = AIRY1830_B,
            NGe2 = (NGa * NGa - NGb * NGb) / (NGa * NGa); // eccentricity squared
        /// <summary>
        /// Iteration stops once latitude changes by less than 0.01 arc second, or after 500 passes.
        /// </summary>
        const double ACCURACY_OSGBLL = 4.84813681109536e-08,	// 0.01 arc seconds in radians
        MAX_ITERATIONS_OSGBLL = 500;

        public void WGS84ToOSGB(
                          out double East, out double North, out double Height,
                          ref double Lat, ref double Lon, ref double Z)

        {
            // CONSTANTS
            // declare and initialise variables Phi, Lambda and H to values of the
            // latitude, longitude and height above the WGS84 ellipsoid from GPS measurement

            double x1, y1, z1, x2, y2, z2;
            // Lat and Lon go into the trigonometric functions directly, so they must be in
            // radians, and Z must be the ellipsoid height in metres.
            convertLatLonto3D(out x1, out y1, out z1, ref Lat, ref Lon, ref Z, GRS80_A, GRS80_B);

            // using Helmert transformation parameters find X, Y and Z at OSGB36

            WGS84ToOSGBcart(out x2, out y2, out z2, x1, y1, z1);

            // The order matters: datum shift in Cartesian space, then back to OSGB36 latitude and
            // longitude, then projection. Projecting before the shift puts the result on the wrong
            // datum.
            double Phi, Lambda;
            convert3DtoLatLon(out Phi, out Lambda, out Height, ref x2, ref y2, ref z2, AIRY1830_A, AIRY1830_B);
            LatLongToEN(out East, out North, ref Phi, ref Lambda);
        }

        // METHODS

        // LatLongToEN is a straight implementation of the grid conversion;
        // 	input: the computed latitude (Phi), longitude (Lambda), from the datum
        //       conversion described above
        //  output: the, East and North coordinates

        private void LatLongToEN(out double east, out double north, ref double phi, ref double lamda)
        {
            // CONSTANTS

            double n = (NGa - NGb) / (NGa + NGb);

            // COMPUTATION
            double v = NGa * NGF0 * Math.Pow(1 - NGe2 * Math.Sin(phi) * Math.Sin(phi), -0.5);
            double rho = NGa * NGF0 * (1 - NGe2) * Math.Pow(1 - NGe2 * Math.Sin(phi) * Math.Sin(phi), -1.5);
            // n2 (eta squared) is the ratio of the prime-vertical radius to the meridian radius,
            // minus 1.
            double n2 = v / rho - 1;

            double M = CalcM(ref phi, ref n);

            // Adding the false northing of -100000 m moves the grid's northing origin.
            double I = M + NGN0;
            double II = v / 2 * Math.Sin(phi) * Math.Cos(phi);
            double III = v / 24 * Math.Sin(phi) * Math.Pow(Math.Cos(phi), 3) * (5 - Math.Pow(Math.Tan(phi), 2) + 9 * n2);
            double IIIA = v / 720 * Math.Sin(phi) * Math.Pow(Math.Cos(phi), 5) * (61 - 58 * Math.Pow(Math.Tan(phi), 2) + Math.Pow(Math.Tan(phi), 4));
            double IV = v * Math.Cos(phi);
            double V = v / 6 * Math.Pow(Math.Cos(phi), 3) * (v / rho - Math.Pow(Math.Tan(phi), 2));
            double VI = v / 120 * Math.Pow(Math.Cos(phi), 5) * (5 - 18 * Math.Pow(Math.Tan(phi), 2) + Math.Pow(Math.Tan(phi), 4) + 14 * n2 - 58 * Math.Pow(Math.Tan(phi), 2) * n2);

            // The series is in powers of the longitude offset from the central meridian at 2° W.
            // Accuracy falls off far from that meridian.
            north = I + II * Math.Pow(lamda - NGLamda0, 2) + III * Math.Pow(lamda - NGLamda0, 4) + IIIA * Math.Pow(lamda - NGLamda0, 6);
            east = NGE0 + IV * (lamda - NGLamda0) + V * Math.Pow(lamda - NGLamda0, 3) + VI * Math.Pow(lamda - NGLamda0, 5);

        }

        private void convertLatLonto3D(out double aX, out double aY, out double aZ, ref double aPhi, ref double  aLamda, ref double aHeight, double a, double b)
        {
            double sqrd_a = a * a;
            double e2 = (sqrd_a - b * b) / sqrd_a;
            double sin_Phi = Math.Sin(aPhi);
            double cos_Phi = Math.Cos(aPhi);
            double v = a / (Math.Sqrt(1 - e2 * (sin_Phi * sin_Phi)));

            aX = (v + aHeight) * cos_Phi * Math.Cos(aLamda);
            aY = (v + aHeight) * cos_Phi * Math.Sin(aLamda);
            aZ = ((1 - e2) * v + aHeight) * sin_Phi;

        }

        private void WGS84ToOSGBcart(out double Xout, out double Yout, out double Zout, double Xin, double Yin, double Zin)
        {
            // The following equation has been taken from English translation of Ordnance
            // Survey GPS/Nat Grid No.215 (Parts 1-4)
            Xout = W2OtX + (1.0 + W2Os) * Xin - W2OrZ * Yin + W2OrY * Zin;
            // This is a small-angle Helmert transform: scale by 1 + s and apply a linearised
            // rotation.
            Yout = W2OtY + W2OrZ * Xin + (1.0 + W2Os) * Yin - W2OrX * Zin;
            Zout = W2OtZ - W2OrY * Xin + W2OrX * Yin + (1.0 + W2Os) * Zin;
        }

        private void convert3DtoLatLon(out double aPhi, out double aLamda, out double aHeight, ref double aX, ref double aY, ref double aZ, double a, double b)
        {
            aPhi = 0;
            aLamda = Math.Atan2(aY, aX);
            double sqrd_a = a * a;
            double esq = (sqrd_a - b * b) / sqrd_a;
            double p = Math.Sqrt(aX * aX + aY * aY);
            // The first estimate of latitude ignores height. Each pass refines it with the
            // prime-vertical radius v.
            double Phi1 = Math.Atan(aZ / (p * (1.0 - esq)));
            double Phi0 = 1.0;
            long iter = 0;
            double v, sinPhi;
            while (Phi0 > ACCURACY_OSGBLL && iter < MAX_ITERATIONS_OSGBLL)
            {
                sinPhi = Math.Sin(Phi1);
                v = a / Math.Sqrt(1.0 - (esq * sinPhi * sinPhi));
                aPhi = Math.Atan((aZ + (esq * v * sinPhi)) / p);
                Phi0 = Math.Abs(aPhi - Phi1);
                Phi1 = aPhi;
                iter += 1;
            }
            sinPhi = Math.Sin(aPhi);
            v = a / Math.Sqrt(1.0 - (esq * sinPhi * sinPhi));
            // The height formula divides by cos(phi), so at the poles p and cos(phi) both go to 0
            // and the height is not defined.
            aHeight = (p / Math.Cos(aPhi)) - v;
        }

        private double CalcM(ref double phi, ref double n)
        {
            // This is the meridian arc length from the 49° origin latitude to phi, scaled by F0,
            // as a series in n up to n cubed.
            return NGb * NGF0 *
                                                      ((1 + n + (5.0 / 4) * Math.Pow(n, 2) +
                                                        (5.0 / 4) * Math.Pow(n, 3)) * (phi - NGPhi0) -
                                                       (3 * n + 3 * Math.Pow(n, 2) +
                                                        (21.0 / 8) * Math.Pow(n, 3)) *
                                                       Math.Sin(phi - NGPhi0) *
                                                       Math.Cos(phi + NGPhi0) +
                                                       ((15.0 / 8) * Math.Pow(n, 2) +
                                                        (15.0 / 8) * Math.Pow(n, 3)) *
                                                       Math.Sin(2 * (phi - NGPhi0)) *
                                                       Math.Cos(2 * (phi + NGPhi0)) -
                                                       (35.0 / 24) * Math.Pow(n, 3) *
                                                       Math.Sin(3 * (phi - NGPhi0)) *
                                                       Math.Cos(3 * (phi + NGPhi0)));
        }
    }
}
