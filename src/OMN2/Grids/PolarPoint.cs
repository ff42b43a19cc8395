using System;

namespace OMN2.Grids
{
    /// <summary>
    /// A point in a plane held in polar form: distance from the origin and angle in radians from
    /// the x axis towards the y axis.
    /// </summary>
    [Serializable]
    public class PolarPoint
    {
        /// <summary>
        /// How the two numbers given to the constructor are read: x and y, or distance and angle.
        /// </summary>
        public enum PointRepresentation
        {
            Rectangular,
            Polar
        }

        /// <summary>
        /// Rectangular x and y.
        /// </summary>
        public PolarPoint(double aX, double aY)
            : this(aX, aY, PointRepresentation.Rectangular)
        {
        }

        public PolarPoint(double aFirst, double aSecond, PointRepresentation aRepresentation)
        {
            if (aRepresentation == PointRepresentation.Polar)
            {
                Radius = aFirst;
                Angle = aSecond;
            }
            else
            {
                Radius = Math.Sqrt(aFirst * aFirst + aSecond * aSecond);
                Angle = Math.Atan2(aSecond, aFirst);
            }
        }

        /// <summary>
        /// Distance from the origin.
        /// </summary>
        public double Radius { get; set; }

        /// <summary>
        /// Angle in radians.
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// The same point as x and y: distance 10 at angle pi/2 gives 0, 10.
        /// </summary>
        public Point RectangularPoint()
        {
            return new Point(Radius * Math.Cos(Angle), Radius * Math.Sin(Angle));
        }

        public static double Degree2Radian(double aDegrees)
        {
            return aDegrees * Math.PI / 180.0;
        }

        public static double Radian2Degree(double aRadians)
        {
            return aRadians * 180.0 / Math.PI;
        }
    }
}
