/*
 * Wraps a SkiaSharp SKRect with a map type id and level of detail, so that rectangles of OPoint
 * coordinates can be built, moved, merged, compared and serialized. Edges follow the SKRect
 * convention: Top holds the smaller Y and Bottom the larger. That is why the bottom-left point
 * supplies Bottom and the top-right point supplies Top. Clone resets Version to -1, so both union
 * methods return rectangles with Version -1, and equality ignores Version. Because this is a
 * struct, assignment copies it, and Move and the setters change only the copy they are called on.
 */
using SkiaSharp;
using System;
using System.IO;
using OMN3Core.OGrids;

namespace TelreTra.OGrids
{
    public struct OPointRect
    {
        SKRect _skRect;
        public int Version { get; set; }
        public int MapTypeId { get; }
        public int LevelOfDetail { get; }


        /// <summary>
        /// Both corners must share map type and level of detail, otherwise an Exception is thrown;
        /// the rectangle takes those values from bl.
        /// </summary>
        public OPointRect(OPoint bl, OPoint tr, int version = -1)
        {
            if (bl.LevelOfDetail != tr.LevelOfDetail || bl.MapTypeId != tr.MapTypeId)
            {
                throw new Exception("Incompatible OPoints bl " + bl.ToString() + " tr " + tr.ToString());
            }

            this.Version = version;
            MapTypeId = bl.MapTypeId;
            LevelOfDetail = bl.LevelOfDetail;

            _skRect = new SKRect {Bottom = bl.Y, Left = bl.X, Top = tr.Y, Right = tr.X};

        }

        /// <summary>
        /// Width and height are halved with integer division, so odd sizes lose one unit: centre
        /// (10,10), width 5 and height 3 give Left 8, Right 12, Top 9 and Bottom 11, a 4 by 2
        /// rectangle.
        /// </summary>
        public OPointRect(OPoint centre, int width, int height, int version = -1)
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

        public OPointRect(float left, float top, float right, float bottom, int mapTypeId, int levelOfDetail, int version = -1)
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


        /// <summary>
        /// Shifts all four edges by the same offset, so Width and Height stay the same.
        /// </summary>
        public void Move(float aX, float aY)
        {
            Left += aX;
            Right += aX;
            Bottom += aY;
            Top += aY;
        }


        public OPoint Centre()
        {
            return new OPoint(_skRect.MidX, _skRect.MidY, MapTypeId, LevelOfDetail);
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
        /// The corner getters build new OPoints from the current edges with this rectangle's map
        /// type and level; BL pairs Left with Bottom and TR pairs Right with Top.
        /// </summary>
        public OPoint BL
        {
            get { return new OPoint(Left, Bottom, MapTypeId, LevelOfDetail); }
        }

        public OPoint TR
        {
            get { return new OPoint(Right, Top, MapTypeId, LevelOfDetail); }
        }

        public OPoint BR
        {
            get { return new OPoint(Right, Bottom, MapTypeId, LevelOfDetail); }
        }

        public OPoint TL
        {
            get { return new OPoint(Left, Top, MapTypeId, LevelOfDetail); }
        }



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

        public OPointRect Clone()
        {
            return new OPointRect(this.Left, this.Top, this.Right, this.Bottom, this.MapTypeId, this.LevelOfDetail, -1);
        }

        /// <summary>
        /// Unites a clone with the other rectangle's SKRect and leaves this one unchanged; the
        /// other rectangle's map type and level are not checked, and the result keeps this one's.
        /// </summary>
        public OPointRect union(OPointRect pointRect)
        {
            OPointRect result = Clone();
            result._skRect.Union(pointRect._skRect);
            return result;
        }

        /// <summary>
        /// Grows a copy just enough to take in the point, testing each edge against this rectangle:
        /// with L0 T0 R10 B10, the point (15,-5) moves Right to 15 and Top to -5, giving L0 T-5 R15
        /// B10.
        /// </summary>
        public OPointRect union(OPoint aPoint)
        {
            OPointRect result = Clone();
            if (aPoint.X < _skRect.Left)
            {
                result._skRect.Left = aPoint.X;
            }
            if (aPoint.Y > _skRect.Bottom)
            {
                result._skRect.Bottom = aPoint.Y;
            }

            if (aPoint.X > _skRect.Right)
            {
                result._skRect.Right = aPoint.X;
            }
            if (aPoint.Y < _skRect.Top)
            {
                result._skRect.Top = aPoint.Y;
            }

            return result;
        }

        public bool contains(OPointRect aPointRect)
        {
            return _skRect.Contains(aPointRect._skRect);
        }

        /// <summary>
        /// Writes Version, then the BL point, then the TR point; load reads them back in this same
        /// order.
        /// </summary>
        public void save(BinaryWriter w)
        {
            w.Write(Version);
            BL.Save(w);
            TR.Save(w);
        }

        static public OPointRect load(BinaryReader r)
        {
            int version  = r.ReadInt32();
            OPoint bl = OPoint.Load(r);
            OPoint tr = OPoint.Load(r);
            // Rebuilds the edges from the corners: Left and Bottom come from bl, Right and Top
            // from tr, and map type and level from bl, while the stored version is kept.
            return new OPointRect(bl.X, tr.Y, tr.X,bl.Y, bl.MapTypeId, bl.LevelOfDetail,version);
        }

        /// <summary>
        /// Equal when map type, level of detail and all four SKRect edges match; Version is not
        /// compared.
        /// </summary>
        public static bool operator==(OPointRect a, OPointRect b)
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
            catch(Exception e )
            {
                return false;
            }
            return true;
        }

        public static bool operator !=(OPointRect a, OPointRect b)
        {
            return !(a == b);
        }

        public override bool Equals(Object obj)
        {
            return obj is OPointRect && this == (OPointRect)obj;
        }
    }


}
