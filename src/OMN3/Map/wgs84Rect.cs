/*
 * An axis-aligned WGS84 box given by its bottom-left and top-right corners, which wgs84Polygon
 * uses as a quick bounding test. It offers an inclusive containment check, a centre point and a
 * 44-byte binary form: a float version marker followed by both corners in their own 20-byte point
 * format.
 */
using System;
using System.IO;

namespace OMN3.Map
{
    [Serializable]
    public struct wgs84Rect
    {
        public wgs84Pt BL { get; set; }
        public wgs84Pt TR { get; set; }

        public override string ToString()
        {
            return String.Format("{0}, {1}", BL, TR);
        }

        public wgs84Rect(wgs84Pt bl, wgs84Pt tr)
        {
            BL = bl;
            TR = tr;
        }

        /// <summary>
        /// Points on the edges count as inside; this expects BL to be no higher and no further
        /// right than TR, otherwise no point passes.
        /// </summary>
        public bool Contains(wgs84Pt pt)
        {
            if (pt.X < BL.X || pt.X > TR.X) return false;
            if (pt.Y < BL.Y || pt.Y > TR.Y) return false;
            return true;
        }

        public wgs84Rect(Stream stream)
            : this()
        {
            ReadFromStream(stream);
        }

        public wgs84Rect(byte[] bytes)
            : this()
        {
            FromBytes(bytes);
        }

        public wgs84Rect(BinaryReader binary)
            : this()
        {
            ReadFromStream(binary);
        }

        /// <summary>
        /// Midpoint of the two corners; for example BL (0,0) and TR (4,2) give (2,1).
        /// </summary>
        public wgs84Pt Centre
        {
            get
            {
                return new wgs84Pt(BL.X + ((TR.X - BL.X) / 2), BL.Y + ((TR.Y - BL.Y) / 2));
            }
        }

        /// <summary>
        /// Argument order is left, bottom, right, top, which is the order wgs84Polygon passes when
        /// building its bounding box.
        /// </summary>
        public wgs84Rect(double l, double b, double r, double t)
        {
            BL = new wgs84Pt(l, b);
            TR = new wgs84Pt(r, t);
        }

        public byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            {
                WriteToStream(stream);
                return stream.ToArray();
            }
        }

        public void FromBytes(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                ReadFromStream(stream);
            }
        }

        /// <summary>
        /// Disposing the writer closes stream, so records nested in a larger stream should use the
        /// BinaryWriter overload.
        /// </summary>
        public void WriteToStream(Stream stream)
        {
            using (var Binary = new BinaryWriter(stream))
            {
                WriteToStream(Binary);
            }
        }

        public void WriteToStream(BinaryWriter binary)
        {
            binary.Write((float)1); // version
            BL.WriteToStream(binary);
            TR.WriteToStream(binary);
        }

        public void ReadFromStream(Stream stream)
        {
            using (var Binary = new BinaryReader(stream))
            {
                ReadFromStream(Binary);
            }
        }

        public void ReadFromStream(BinaryReader binary)
        {
            var version = binary.ReadSingle();
            BL = new wgs84Pt(binary);
            TR = new wgs84Pt(binary);
        }
    }
}
