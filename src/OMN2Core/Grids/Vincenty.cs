/*
 * Geodesic calculations on the WGS-84 ellipsoid using Vincenty's iterative formulas.
 * vincentyFormula solves the inverse problem, giving the distance and bearings between two
 * latitude/longitude points. destinationPointByVincenty solves the direct problem, giving the
 * point reached from a start point along a bearing for a given distance.
 */
using System;
using OMN2.Grids;
using OMN2.Grids.GPs;

namespace OMN2Core.Grids
{
    public static class Vincenty
    {
        /// <summary>
        /// D2R is pi/180 and R2D is 180/pi, for converting between degrees and radians.
        /// </summary>
        private const double D2R = 0.01745329251994329577;
        private const double R2D = 57.29577951308232185913;

        /// <summary>
        /// Takes latitudes and longitudes in degrees and returns the distance in metres. It returns
        /// 0 for coincident points and NaN when lambda does not settle. The bearings are written as
        /// radians from Math.Atan2, in the range -pi to pi.
        /// </summary>
        public static double vincentyFormula(double lat0, double long0, double lat1, double long1, ref double initialBearing, ref double finalBearing)
        {
            //# convert from degrees to radians
            lat0 = Degrees2Radians(lat0);
            long0 = Degrees2Radians(long0);
            lat1 = Degrees2Radians(lat1);
            long1 = Degrees2Radians(long1);

            double a = 6378137, b = 6356752.3142, f = 1 / 298.257223563; // # WGS-84 ellipsiod
            double L = long1 - long0;
            // U1 and U2 are the reduced latitudes, which place both points on the auxiliary
            // sphere.
            double U1 = Math.Atan((1 - f) * Math.Tan(lat0));
            double U2 = Math.Atan((1 - f) * Math.Tan(lat1));
            double sinU1 = Math.Sin(U1);
            double cosU1 = Math.Cos(U1);
            double sinU2 = Math.Sin(U2);
            double cosU2 = Math.Cos(U2);

            double lam = L, lamP = Math.PI * 2; double cosSqAlpha = 0, sinSigma = 0, cosSigma = 0, cos2SigmaM = 0, sigma = 0, sinLam = 0, cosLam = 0;
            // Because of the pre-decrement in the loop condition, at most 19 iterations run.
            // Reaching 0 means the 1e-12 tolerance was never met.
            int iterLimit = 20;
            double cos_sqrlambda = 0;
            while (Math.Abs(lam - lamP) > 1E-12 && --iterLimit > 0)
            {
                sinLam = Math.Sin(lam);
                cosLam = Math.Cos(lam);
                double a1 = cosU2 * sinLam;
                double a2 = cosU1 * sinU2 - sinU1 * cosU2 * cosLam;
                sinSigma = Math.Sqrt(a1 * a1 + a2 * a2);
                if (sinSigma == 0.0)
                {
                    return 0.0; //      /* co-incident points */
                }
                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLam;
                sigma = Math.Atan2(sinSigma, cosSigma);
                double sinAlpha = cosU1 * cosU2 * sinLam / sinSigma;
                cosSqAlpha = 1.0 - sinAlpha * sinAlpha;
                cos2SigmaM = cosSigma - 2.0 * sinU1 * sinU2 / cosSqAlpha;
                // cosSqAlpha is 0 for a line along the equator, and the division then yields NaN,
                // so the term is set to 0.
                if (double.IsNaN(cos2SigmaM))
                {
                    cos2SigmaM = 0.0;	//   /* equatorial line: cos2SigmaM=0 */
                }
                cos_sqrlambda = f / 16.0 * cosSqAlpha * (4.0 + f * (4.0 - 3.0 * cosSqAlpha));
                lamP = lam;
                lam = L + (1.0 - cos_sqrlambda) * f * sinAlpha *
                    (sigma + cos_sqrlambda * sinSigma *
                    (cos2SigmaM + cos_sqrlambda * cosSigma *
                    (-1.0 + 2.0 * cos2SigmaM * cos2SigmaM)));
            }

            if (iterLimit == 0)
            {
                return double.NaN; //  /* formula failed to converge */
            }

            // uSq, A and B are Vincenty's series terms. They convert the arc length on the
            // auxiliary sphere into metres on the ellipsoid.
            double uSq = cosSqAlpha * (a * a - b * b) / (b * b);
            double A = 1 + uSq / 16384.0 * (4096.0 + uSq * (-768 + uSq * (320 - 175 * uSq)));
            double B = uSq / 1024.0 * (256.0 + uSq * (-128.0 + uSq * (74.0 - 47.0 * uSq)));
            double deltaSig = B * sinSigma * (cos2SigmaM + B / 4.0 * (cosSigma * (-1.0 + 2.0 * cos2SigmaM * cos2SigmaM) -
                B / 6.0 * cos2SigmaM * (-3.0 + 4.0 * sinSigma * sinSigma) * (-3.0 + 4.0 * cos2SigmaM * cos2SigmaM)));

            double dist = b * A * (sigma - deltaSig);
            // Both bearings use the sinLam and cosLam of the last iteration.
            initialBearing = Math.Atan2(cosU2 * sinLam, cosU1 * sinU2 - sinU1 * cosU2 * cosLam);
            finalBearing = Math.Atan2(cosU1 * sinLam, -sinU1 * cosU2 + cosU1 * sinU2 * cosLam);

            return dist;
        }


        /// <summary>
        /// lat1 and lon1 are in degrees, radiansBearing is in radians and dist is in metres. The
        /// result is a GP built from the reached latitude and longitude in degrees.
        /// </summary>
        public static GP destinationPointByVincenty(double lat1, double lon1, double radiansBearing, double dist)
        {
            double a = 6378137, b = 6356752.3142, f = 1 / 298.257223563;  // # WGS-84 ellipsiod
            double s = dist;
            double alpha1 = radiansBearing;
            double sinAlpha1 = Math.Sin(alpha1);
            double cosAlpha1 = Math.Cos(alpha1);

            double tanU1 = (1 - f) * Math.Tan(PolarPoint.Degree2Radian(lat1));
            double cosU1 = 1 / Math.Sqrt(1 + tanU1 * tanU1), sinU1 = tanU1 * cosU1;
            // sigma1 is the angular distance on the auxiliary sphere from the equator to the start
            // point, measured along the bearing.
            double sigma1 = Math.Atan2(tanU1, cosAlpha1);

            double sinAlpha = cosU1 * sinAlpha1;
            double cosSqAlpha = 1 - sinAlpha * sinAlpha;
            double uSq = cosSqAlpha * (a * a - b * b) / (b * b);
            double A = 1 + uSq / 16384.0 * (4096.0 + uSq * (-768 + uSq * (320 - 175 * uSq)));
            double B = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));

            double sigma = s / (b * A), sigmaP = 2 * Math.PI;
            double sinSigma = 0, cosSigma = 0, cos2SigmaM = 0;
            // Repeats until two successive sigma values differ by at most 1e-12.
            while (Math.Abs(sigma - sigmaP) > 1E-12)
            {
                cos2SigmaM = Math.Cos(2 * sigma1 + sigma);
                sinSigma = Math.Sin(sigma);
                cosSigma = Math.Cos(sigma);
                double deltaSigma = B * sinSigma * (cos2SigmaM + B / 4.0 * (cosSigma * (-1.0 + 2.0 * cos2SigmaM * cos2SigmaM) -
                    B / 6.0 * cos2SigmaM * (-3.0 + 4.0 * sinSigma * sinSigma) * (-3.0 + 4.0 * cos2SigmaM * cos2SigmaM)));
                sigmaP = sigma;
                sigma = s / (b * A) + deltaSigma;
            }

            double tmp = sinU1 * sinSigma - cosU1 * cosSigma * cosAlpha1;
            double lat2a = Math.Atan2(sinU1 * cosSigma + cosU1 * sinSigma * cosAlpha1, (1 - f) * Math.Sqrt(sinAlpha * sinAlpha + tmp * tmp));

            double lambda = Math.Atan2(sinSigma * sinAlpha1, cosU1 * cosSigma - sinU1 * sinSigma * cosAlpha1);
            double cSquare = f / 16 * cosSqAlpha * (4 + f * (4 - 3 * cosSqAlpha));
            double lon2a = lambda - (1.0 - cSquare) * f * sinAlpha * (sigma + cSquare * sinSigma * (cos2SigmaM + cSquare * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));

            double latT = PolarPoint.Radian2Degree(lat2a);
            // lon2a is the change in longitude, so it is added to the starting longitude.
            double longT = lon1 + PolarPoint.Radian2Degree(lon2a);

            GP gp = new GP(new GPGrid_WGS84(latT, longT));

            return gp;
        }

        /// <summary>
        /// Returns pi/2 minus its argument. For example, 0 gives about 1.5708.
        /// </summary>
        public static double VincentyRadians2AvgpsRadians(double vincentyValue)
        {
            return Math.PI / 2.0 - vincentyValue;
        }

        private static double Degrees2Radians(double deg)
        {
            return D2R * deg;
        }

        private static double Radians2Degrees(double rad)
        {
            return R2D * rad;
        }
    }
}
