/*
 * Represents a map point as a float X/Y pair held in an SKPoint, tagged with a map type id and a
 * level of detail, and reads and writes it on a binary stream. Save writes the map type id as
 * Int32, then X and Y widened to double. Load reads the same three values in that order and
 * narrows X and Y back to float.
 */
using System.IO;
using SkiaSharp;

namespace OMN3Core.OGrids
{
    public struct OPoint
    {
        private SKPoint _skPoint;

        public int MapTypeId { get; }

        public int LevelOfDetail { get; }

        public OPoint(float x, float y, int mapTypeId, int levelOfDetail)
        {
            _skPoint = new SKPoint();
            MapTypeId = mapTypeId;
            LevelOfDetail = levelOfDetail;
            X = x;
            Y = y;
        }

        public float X
        {
            get
            {
                CheckInstantiated();
                return _skPoint.X;
            }
            set
            {
                CheckInstantiated();
                _skPoint.X = value;
            }
        }

        public float Y
        {
            get
            {
                CheckInstantiated();
                return _skPoint.Y;
            }
            set
            {
                CheckInstantiated();
                _skPoint.Y = value;
            }
        }

        /// <summary>
        /// Has an empty body, so the X and Y accessors here never reject a point, unlike OTile's
        /// check.
        /// </summary>
        private void CheckInstantiated()
        {
        }

        public override string ToString()
        {
            return $"OPoint - X:{X} Y:{Y} MapTypeId: {MapTypeId} LevelOfDetail: {LevelOfDetail}";
        }

        public void Save(BinaryWriter w)
        {
            w.Write(MapTypeId);
            w.Write((double)X);
            w.Write((double)Y);

        }

        public static OPoint Load(BinaryReader r)
        {
            var mapTypeId = r.ReadInt32();
            var x = (float)r.ReadDouble();
            var y = (float)r.ReadDouble();
            // Save does not write the level of detail, so every loaded point gets 1000 whatever
            // value it had when saved.
            var point = new OPoint(x, y, mapTypeId, 1000);
            return point;
        }
    }
}
