using System;

namespace OMN2.Grids
{
    /// <summary>
    /// A point of one map type/zoom (_MapTypeId), in that map's own units: pixels for a
    /// PixelPoint, tiles for a MapTilePoint.
    /// </summary>
    [Serializable]
    public class BasePoint
    {
        public double x;
        public double y;
        public int _MapTypeId;

        /// <summary>
        /// Needed for serializing; the point is 0, 0 of map type/zoom 0.
        /// </summary>
        public BasePoint()
        {
        }

        public BasePoint(double aX, double aY, int aMapTypeId)
        {
            x = aX;
            y = aY;
            _MapTypeId = aMapTypeId;
        }
    }
}
