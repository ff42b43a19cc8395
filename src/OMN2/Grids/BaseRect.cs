using System;

namespace OMN2.Grids
{
    /// <summary>
    /// A rectangle held as its bottom-left (bl) and top-right (tr) corners, y growing from bl to
    /// tr, on one map type/zoom.
    /// </summary>
    [Serializable]
    public class BaseRect
    {
        public BasePoint bl;
        public BasePoint tr;

        /// <summary>
        /// Both corners at 0, 0 of map type/zoom 0, ready to be set.
        /// </summary>
        public BaseRect()
        {
            bl = new BasePoint();
            tr = new BasePoint();
        }

        /// <summary>
        /// Copies the corners, so later changes to the arguments do not move the rectangle; the
        /// map type/zoom is the bottom-left corner's.
        /// </summary>
        public BaseRect(BasePoint aBL, BasePoint aTR)
            : this(aBL, aTR, aBL._MapTypeId)
        {
        }

        public BaseRect(BasePoint aBL, BasePoint aTR, int aMapTypeZoomID)
        {
            bl = new BasePoint(aBL.x, aBL.y, aMapTypeZoomID);
            tr = new BasePoint(aTR.x, aTR.y, aMapTypeZoomID);
        }

        /// <summary>
        /// A rectangle of the given width and height centred on a point, of the point's map
        /// type/zoom.
        /// </summary>
        public BaseRect(BasePoint aCentre, double aWidth, double aHeight)
        {
            bl = new BasePoint(aCentre.x - aWidth / 2.0, aCentre.y - aHeight / 2.0, aCentre._MapTypeId);
            tr = new BasePoint(aCentre.x + aWidth / 2.0, aCentre.y + aHeight / 2.0, aCentre._MapTypeId);
        }

        /// <summary>
        /// The map type/zoom of the rectangle, kept on its corners: reading gives the bottom-left
        /// corner's, setting changes both.
        /// </summary>
        public int _MapTypeZoomID
        {
            get { return bl._MapTypeId; }
            set
            {
                bl._MapTypeId = value;
                tr._MapTypeId = value;
            }
        }

        public double Left
        {
            get { return bl.x; }
            set { bl.x = value; }
        }

        public double Right
        {
            get { return tr.x; }
            set { tr.x = value; }
        }

        public double Top
        {
            get { return tr.y; }
            set { tr.y = value; }
        }

        public double Bottom
        {
            get { return bl.y; }
            set { bl.y = value; }
        }

        /// <summary>
        /// Midpoint of the corners, as a new point.
        /// </summary>
        public BasePoint Centre()
        {
            return new BasePoint((bl.x + tr.x) / 2.0, (bl.y + tr.y) / 2.0, _MapTypeZoomID);
        }

        /// <summary>
        /// True when the other rectangle lies wholly inside this one, edges included; the map
        /// type/zoom is not compared.
        /// </summary>
        public bool contains(BaseRect aRect)
        {
            return aRect.Left >= Left && aRect.Right <= Right && aRect.Bottom >= Bottom && aRect.Top <= Top;
        }
    }
}
