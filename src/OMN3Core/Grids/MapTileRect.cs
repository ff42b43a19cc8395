/*
 * Describes a rectangle of map tiles, built from a pixel rectangle by dividing each corner by the
 * tile side for its map type and zoom. The bottom-left corner is treated as inclusive and the
 * top-right as exclusive, so Width and Height count tiles, and GetMapTilePoints lists tiles from
 * bl up to, but not including, tr. Clone copies both corners, so the copy's corners can be changed
 * on their own.
 */
using System.Collections.Generic;
using OMN3.Util;

namespace OMN3Core.Grids
{
    public class MapTileRect : OMN2.Grids.BaseRect
    {
        public MapTileRect()
        {
        }

        public MapTileRect(OMN2.Grids.PixelRect aPixelRect)
        {
            // For example, with a tile side of 256, pixel x values from 300 to 800 become tile 1
            // (300/256 truncated) and tile 4 (800/256 truncated, plus 1), giving a Width of 3.
            float tileSide = TelreTra.Maps.MapTypes.tileSide(aPixelRect._MapTypeZoomID);

            bl.x = (int)(aPixelRect.bl.x / tileSide);
            tr.x = (int)(aPixelRect.tr.x / tileSide) + 1;
            tr.y = (int)(aPixelRect.tr.y / tileSide) + 1;
            bl.y = (int)(aPixelRect.bl.y / tileSide);
            bl._MapTypeId = tr._MapTypeId = aPixelRect._MapTypeZoomID;
        }

        public int Width => (int)(tr.x - bl.x);

        public int Height => (int)(tr.y - bl.y);

        public MapTilePoint TR
        {
            get { return new MapTilePoint(tr.x, tr.y, _MapTypeZoomID); }
            set { tr = value; }
        }

        public MapTilePoint BL
        {
            get { return new MapTilePoint(bl.x, bl.y, _MapTypeZoomID); }
            set { bl = value; }
        }

        public int Left
        {
            get { return ((int)bl.x); }
            set { bl.x = value; }
        }

        public int Right
        {
            get { return ((int)tr.x); }
            set { tr.x = value; }
        }

        public int Top
        {
            get { return ((int)tr.y); }
            set { tr.y = value; }
        }

        public int Bottom
        {
            get { return ((int)bl.y); }
            set { bl.y = value; }
        }

        public MapTileRect Clone()
        {
            // Fresh corner points are built from the copied values, so changing the clone's
            // corners does not reach this rect.
            MapTileRect aMapTileRect = (MapTileRect)base.MemberwiseClone();
            aMapTileRect.bl = new OMN2.Grids.BasePoint(bl.x, bl.y, bl._MapTypeId);
            aMapTileRect.tr = new OMN2.Grids.BasePoint(tr.x, tr.y, tr._MapTypeId);

            return aMapTileRect;
        }

        public List<MapTilePoint> GetMapTilePoints()
        {
            List<MapTilePoint> tilePoints = new List<MapTilePoint>();
            // The list is filled column by column: a 3-by-2 rect at (1,5) yields (1,5), (1,6),
            // (2,5), (2,6), (3,5), (3,6). It is empty when Width or Height is zero or negative.
            for (double x = this.bl.x; x < this.tr.x; x++)
            {
                for (double y = this.bl.y; y < this.tr.y; y++)
                {
                    tilePoints.Add(new MapTilePoint(x, y, this.bl._MapTypeId));
                }
            }
            return tilePoints;
        }
    }
}
