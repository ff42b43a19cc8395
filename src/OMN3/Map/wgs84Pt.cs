/*
 * A value-type pair where X is longitude and Y is latitude, as the lon and lat getters expose,
 * with a 20-byte binary form: a float version marker followed by X and Y as doubles.
 */
using System;
using System.IO;

namespace OMN3.Map
{
    [Serializable]
    public struct wgs84Pt
    {
        public wgs84Pt(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Component-wise difference, used by wgs84Polygon to turn segment endpoints into direction
        /// vectors; for example (3,5).Subtract((1,2)) gives (2,3).
        /// </summary>
        public wgs84Pt Subtract(wgs84Pt pt)
        {
            return new wgs84Pt(X - pt.X, Y - pt.Y);
        }

        public override string ToString()
        {
            return String.Format("{0}, {1}", X, Y);
        }

        /// <summary>
        /// The chained this() zero-initialises the struct so the properties can be assigned by the
        /// reader.
        /// </summary>
        public wgs84Pt(Stream stream)
            : this()
        {
            ReadFromStream(stream);
        }

        public wgs84Pt(BinaryReader reader)
            : this()
        {
            ReadFromStream(reader);
        }

        public wgs84Pt(byte[] bytes)
            : this()
        {
            FromBytes(bytes);
        }

        public double X { set; get; }
        public double Y { set; get; }

        public double lon
        {
            get { return X; }
        }

        public double lat
        {
            get { return Y; }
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
        /// Disposing the BinaryWriter also closes stream; the BinaryWriter overload, which
        /// wgs84Rect and wgs84Polygon call, leaves the stream open for the records that follow.
        /// </summary>
        public void WriteToStream(Stream stream)
        {
            using var Binary = new BinaryWriter(stream);
            WriteToStream(Binary);
        }

        public void WriteToStream(BinaryWriter binary)
        {
            binary.Write((float) 1); // version
            binary.Write(X);
            binary.Write(Y);
        }

        public void ReadFromStream(Stream stream)
        {
            using var Binary = new BinaryReader(stream);
            ReadFromStream(Binary);
        }

        public void ReadFromStream(BinaryReader binary)
        {
            var version = binary.ReadSingle();
            X = binary.ReadDouble();
            Y = binary.ReadDouble();
        }
    }
}
