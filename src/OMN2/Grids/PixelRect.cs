/*
 * Pixel-space rectangle held as bottom-left and top-right corners over BaseRect. A map tile
 * rectangle is converted corner by corner into pixel points. Each corner getter builds a new
 * PixelPoint, and Equals allows a tolerance of 0.1 on each edge. Clone gives the copy its own
 * corner objects.
 */
using System;

using OMN3.Util;
using OMN2.Grids.GPs;
using OMN3Core.Grids;

namespace OMN2.Grids
{
    public class PixelRect : BaseRect
    {
        public PixelRect()
        { }
        public PixelRect(PixelPoint aBL, PixelPoint aTR) :
            base(aBL, aTR)
        { }
        public PixelRect(PixelPoint aCentre, double aWidth, double aHeight) :
            base(aCentre, aWidth, aHeight)
        { }
        /// <summary>
        /// Each tile corner is converted through the PixelPoint tile constructor, which scales it
        /// by the tile side length.
        /// </summary>
        public PixelRect(OMN3Core.Grids.MapTileRect aMapTileRect)
        {
            tr = new PixelPoint(aMapTileRect.TR);
            bl = new PixelPoint(aMapTileRect.BL);
        }

        public PixelPoint TR
        {
            // Each corner getter returns a new point, so changing the result does not move the
            // rectangle.
            get { return new PixelPoint(tr.x, tr.y, tr._MapTypeId); }
        }
        public PixelPoint BL
        {
            get { return new PixelPoint(bl.x, bl.y, bl._MapTypeId); }
        }
        public PixelPoint TL
        {
            // The top-left corner combines bl.x with tr.y and takes its map id from tr.
            get { return new PixelPoint(bl.x, tr.y, tr._MapTypeId); }
        }
        public PixelPoint BR
        {
            // The bottom-right corner combines tr.x with bl.y and takes its map id from bl.
            get { return new PixelPoint(tr.x, bl.y, bl._MapTypeId); }
        }

        public PixelPoint PixelPointCentre()
        {
            // Reuses the BaseRect centre and converts it to a PixelPoint with the same map id.
            BasePoint centre = base.Centre();
            return new PixelPoint(centre.x, centre.y, centre._MapTypeId);
        }

        public bool Equals(PixelRect aRect)
        {
            // Each edge must lie within 0.1 of the other rectangle's edge.
            if (Math.Abs(Left - aRect.Left) > 0.1) return false;
            if (Math.Abs(Right - aRect.Right) > 0.1) return false;
            if (Math.Abs(Top - aRect.Top) > 0.1) return false;
            if (Math.Abs(Bottom - aRect.Bottom) > 0.1) return false;
            return true;
        }

        public bool contains(PixelRect aPixelRect)
        {
            return base.contains(aPixelRect);
        }
        public PixelRect Clone()
        {
            PixelRect rct = (PixelRect)MemberwiseClone();
            // New corner objects mean that moving a corner of the clone leaves the original
            // unchanged.
            rct.bl = new BasePoint(bl.x, bl.y, bl._MapTypeId);
            rct.tr = new BasePoint(tr.x, tr.y, tr._MapTypeId);
            return rct;
        }

        // same as centre but returns a PixelPoint
        public PixelPoint Centre()
        {
            // Midpoint of the two corners, using the rectangle's own zoom id; corners (0,0) and
            // (100,50) give (50,25).
            return new PixelPoint(bl.x + (tr.x - bl.x) / 2.0, bl.y + (tr.y - bl.y) / 2.0,
                    _MapTypeZoomID);
        }
    }

}
