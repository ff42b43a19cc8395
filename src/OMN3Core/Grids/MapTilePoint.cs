using System;
using OMN2.Grids;

namespace OMN3Core.Grids
{
    /// <summary>
    /// A tile position (column x, row y) of one map type/zoom; PixelPoint turns it into pixels by
    /// the map's tile side.
    /// </summary>
    [Serializable]
    public class MapTilePoint : BasePoint
    {
        public MapTilePoint()
        {
        }

        public MapTilePoint(double aX, double aY, int aMapTypeZoomID)
            : base(aX, aY, aMapTypeZoomID)
        {
        }
    }
}
