// Stand-in for the tile host's images: a minimal PNG encoder (8-bit RGB, one IDAT, zlib from
// System.IO.Compression) for the blank placeholder tile and the seed's plain logos.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CloudServer
{
    public static class Png
    {
        private static readonly uint[] CrcTable = MakeCrcTable();

        /// <summary>A width x height image filled with one colour.</summary>
        public static byte[] Solid(int width, int height, byte red, byte green, byte blue)
        {
            if (width < 1 || height < 1 || width > 4096 || height > 4096)
            {
                throw new ArgumentOutOfRangeException(nameof(width), "Sizes run from 1 to 4096.");
            }

            var raw = new byte[height * (1 + width * 3)];
            for (var y = 0; y < height; y++)
            {
                var row = y * (1 + width * 3);
                raw[row] = 0; // filter: none
                for (var x = 0; x < width; x++)
                {
                    raw[row + 1 + x * 3] = red;
                    raw[row + 2 + x * 3] = green;
                    raw[row + 3 + x * 3] = blue;
                }
            }

            byte[] compressed;
            using (var buffer = new MemoryStream())
            {
                using (var zlib = new ZLibStream(buffer, CompressionLevel.Optimal, true))
                {
                    zlib.Write(raw, 0, raw.Length);
                }

                compressed = buffer.ToArray();
            }

            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                var header = new byte[13];
                WriteBigEndian(header, 0, (uint)width);
                WriteBigEndian(header, 4, (uint)height);
                header[8] = 8;  // bit depth
                header[9] = 2;  // colour type: RGB
                header[10] = 0; // compression
                header[11] = 0; // filter method
                header[12] = 0; // no interlace
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            stream.Write(length, 0, 4);
            var typeBytes = Encoding.ASCII.GetBytes(type);
            stream.Write(typeBytes, 0, 4);
            stream.Write(data, 0, data.Length);
            var crc = 0xFFFFFFFFu;
            crc = Crc(crc, typeBytes);
            crc = Crc(crc, data);
            var crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc ^ 0xFFFFFFFFu);
            stream.Write(crcBytes, 0, 4);
        }

        private static uint Crc(uint crc, byte[] data)
        {
            foreach (var b in data)
            {
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }

            return crc;
        }

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }

                table[n] = c;
            }

            return table;
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
