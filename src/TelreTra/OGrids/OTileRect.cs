/*
 * Holds a rectangle over OTile coordinates as a SkiaSharp SKRect plus map type id and level of
 * detail, mirroring OPointRect but without moving, point union or serialization. Top holds the
 * smaller Y and Bottom the larger, so the bl tile gives Bottom and the tr tile gives Top. Clone,
 * and therefore union, resets Version to -1. Equality compares map type, level and edges but not
 * Version.
 */
using SkiaSharp;
using System;
using OMN3Core.OGrids;

namespace TelreTra.OGrids
{
    public struct OTileRect
    {
        SKRect _skRect;
        public int Version { get; set; }
        public int MapTypeId { get; }
        public int LevelOfDetail { get; }


        /// <summary>
        /// Throws when the two tiles differ in level of detail or map type; the rectangle takes
        /// both from bl.
        /// </summary>
        public OTileRect(OTile bl, OTile tr, int version = -1)
        {
            if (bl.LevelOfDetail != tr.LevelOfDetail || bl.MapTypeId != tr.MapTypeId)
            {
                throw new Exception("Incompatible OPoints bl " + bl.ToString() + " tr " + tr.ToString());
            }

            this.Version = version;
            MapTypeId = bl.MapTypeId;
            LevelOfDetail = bl.LevelOfDetail;

            _skRect = new SKRect { Bottom = bl.Y, Left = bl.X, Top = tr.Y, Right = tr.X };

        }

        /// <summary>
        /// Halves width and height by integer division: width 3 and height 4 around tile (5,5) give
        /// Left 4, Right 6, Top 3 and Bottom 7, a 2 by 4 rectangle.
        /// </summary>
        public OTileRect(OTile centre, int width, int height, int version = -1)
        {
            Version = version;
            MapTypeId = centre.MapTypeId;
            LevelOfDetail = centre.LevelOfDetail;

            _skRect = new SKRect()
            {
                Bottom = centre.Y + height / 2,
                Left = centre.X - width / 2,
                Top = centre.Y - height / 2,
                Right = centre.X + width / 2
            };
        }

        public OTileRect(float left, float top, float right, float bottom, int mapTypeId, int levelOfDetail, int version = -1)
        {
            this.Version = version;
            this.MapTypeId = mapTypeId;
            this.LevelOfDetail = levelOfDetail;
            _skRect = new SKRect()
            {
                Bottom = bottom,
                Left = left,
                Top = top,
                Right = right
            };

        }

      
        public float Left
        {
            get
            {
                return _skRect.Left;
            }
            set
            {
                _skRect.Left = value;
            }


        }



        public float Right
        {
            get
            {
                return _skRect.Right;
            }
            set
            {
                _skRect.Right = value;
            }
        }

        public float Top
        {
            get
            {
                return _skRect.Top;
            }
            set
            {
                _skRect.Top = value;
            }
        }
        public float Bottom
        {
            get
            {
                return _skRect.Bottom;
            }
            set
            {
                _skRect.Bottom = value;
            }
        }


        /// <summary>
        /// The corners come back as OPoints, not OTiles, carrying this rectangle's edges, map type
        /// and level.
        /// </summary>
        public OPoint BL
        {
            get { return new OPoint(Left, Bottom, MapTypeId, LevelOfDetail); }
        }

        public OPoint TR
        {
            get { return new OPoint(Right, Top, MapTypeId, LevelOfDetail); }
        }





        /// <summary>
        /// Width is Right minus Left and Height is Bottom minus Top, so both are negative if the
        /// edges were given in reversed order.
        /// </summary>
        public float Width
        {
            get
            {
                return _skRect.Width;
            }
        }

        public float Height
        {
            get
            {
                return _skRect.Height;
            }
        }

        public override string ToString()
        {
            return string.Format("Rect: {0}  MapTypeId: {1} LevelOfDetail: {2}", _skRect, MapTypeId, LevelOfDetail);
        }

        public OTileRect Clone()
        {
            return new OTileRect(this.Left, this.Top, this.Right, this.Bottom, this.MapTypeId, this.LevelOfDetail, -1);
        }

        /// <summary>
        /// Returns a clone united with the other rectangle's SKRect; the other rectangle's map type
        /// and level are ignored, and the result keeps this one's.
        /// </summary>
        public OTileRect union(OTileRect pointRect)
        {
            OTileRect result = Clone();
            result._skRect.Union(pointRect._skRect);
            return result;
        }

    

        /// <summary>
        /// Delegates to SKRect.Contains on the edges alone, so map type and level of detail play no
        /// part.
        /// </summary>
        public bool contains(OTileRect aPointRect)
        {
            return _skRect.Contains(aPointRect._skRect);
        }

        

        public static bool operator ==(OTileRect a, OTileRect b)
        {
            try
            {
                if (a.MapTypeId != b.MapTypeId)
                {
                    return false;
                }
                if (a.LevelOfDetail != b.LevelOfDetail)
                {
                    return false;
                }
                if (a._skRect != b._skRect)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        public static bool operator !=(OTileRect a, OTileRect b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Anything that is not an OTileRect is unequal; otherwise the == operator decides.
        /// </summary>
        public override bool Equals(Object obj)
        {
            return obj is OTileRect && this == (OTileRect)obj;
        }
    }


}
