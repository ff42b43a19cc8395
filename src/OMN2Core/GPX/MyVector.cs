/*
 * Immutable two-dimensional vector of doubles. It supplies the point-to-segment distance used for
 * the arc hit test, plus addition, subtraction, scaling, dot product and value equality.
 */
using System;

namespace OMN2Core.GPX
{
	public struct MyVector
	{
		private readonly double _x; 
		private readonly double _y;  

		public MyVector(double x, double y)
		{
			_x = x;
			_y = y;

		}

		private double DistanceSquared(MyVector otherPoint)
		{
			double distanceX = otherPoint._x - _x; 
			double distanceY = otherPoint._y - _y; 
			return distanceX * distanceX + distanceY * distanceY;
		}

		/// <summary>
		/// Square root of DistanceToLineSegmentSquared, with the same closest point.
		/// </summary>
		public double DistanceToLineSegment(MyVector lineSegmentPoint1, MyVector lineSegmentPoint2,
		   out MyVector closestPoint)
		{
			return Math.Sqrt(DistanceToLineSegmentSquared(lineSegmentPoint1, lineSegmentPoint2, out closestPoint));
		}

		/// <summary>
		/// Projects this point onto the segment and clamps the projection to the segment's ends.
		/// Returns the squared distance to that closest point and passes the point back through
		/// closestPoint.
		/// </summary>
		public double DistanceToLineSegmentSquared(MyVector lineSegmentPoint1, MyVector lineSegmentPoint2,
		   out MyVector closestPoint)
		{
			double segmentLengthSquared = lineSegmentPoint1.DistanceSquared(lineSegmentPoint2);
			// Segments shorter than about 3e-4 are treated as a single point, which also avoids
			// dividing by a near-zero length.
			if (segmentLengthSquared < 1E-7f)
			{
				// lineSegmentPoint1 and lineSegmentPoint2 are at the same position
				closestPoint = lineSegmentPoint1;
				return DistanceSquared(closestPoint);
			}

			MyVector segment = lineSegmentPoint2 - lineSegmentPoint1;

			// t is the projection parameter along the segment, from 0 at point 1 to 1 at point 2.
			// For the segment (0,0) to (10,0) and the point (5,3), t = 0.5, the closest point is
			// (5,0) and the result is 9.
			double t = (this - lineSegmentPoint1).DotProduct(segment) / segmentLengthSquared;

			// Clamping keeps the closest point on the segment. The point (-2,1) gives t = -0.2, so
			// point 1 is used and the result is 5.
			if (t <= 0)
			{
				closestPoint = lineSegmentPoint1;
			}
			else if (t >= 1)
			{
				closestPoint = lineSegmentPoint2;
			}
			else
			{
				closestPoint = lineSegmentPoint1 + (segment * t);
			}

			return DistanceSquared(closestPoint);
		}

		public double DotProduct(MyVector otherVector)
		{
			return _x * otherVector._x + _y * otherVector._y;
		}

		public static MyVector operator +(MyVector leftVector, MyVector rightVector)
		{
			return new MyVector(leftVector._x + rightVector._x, leftVector._y + rightVector._y);
		}

		public static MyVector operator -(MyVector leftVector, MyVector rightVector)
		{
			return new MyVector(leftVector._x - rightVector._x, leftVector._y - rightVector._y);
		}

		public static MyVector operator *(MyVector aVector, double aScalar)
		{
			return new MyVector(aVector._x * aScalar, aVector._y * aScalar);
		}

        /// <summary>
        /// Compares both coordinates exactly with double.Equals, so NaN coordinates count as equal
        /// to each other.
        /// </summary>
        public bool Equals(MyVector other)
        {
            return _x.Equals(other._x) && _y.Equals(other._y);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            return obj is MyVector && Equals((MyVector)obj);
        }

        /// <summary>
        /// Mixes the two coordinate hashes with the multiplier 397. unchecked lets the product wrap
        /// instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (_x.GetHashCode() * 397) ^ _y.GetHashCode();
            }
        }

        public static bool operator ==(MyVector left, MyVector right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(MyVector left, MyVector right)
        {
            return !left.Equals(right);
        }
	}
}
