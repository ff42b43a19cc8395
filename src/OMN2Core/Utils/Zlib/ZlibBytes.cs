/*
 * Byte and string helpers. Compress and Uncompress use a 4-byte length prefix followed by data
 * from the Deflater and Inflater classes. Zip and Unzip wrap UTF-8 text in gzip using
 * System.IO.Compression. GetBytesFromString and GetStringFromBytes copy UTF-16 code units to and
 * from raw bytes with no encoding step.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using OMN2.Utils.Zlib;

namespace OMN2Core.Utils.Zlib
{
    public static class ZlibBytes
    {
        /// <summary>
        /// The output starts with the input length written as a little-endian Int32 by
        /// BinaryWriter. Uncompress reads this prefix to size its result buffer.
        /// </summary>
        public static byte[] Compress(byte[] aInput)
        {
            using (MemoryStream memoryStreamInput = new MemoryStream(aInput))
            {
                BinaryReader binaryReader = new BinaryReader(memoryStreamInput);
                byte[] arrInput = binaryReader.ReadBytes((Int32)memoryStreamInput.Length);
                // The first buffer allows the input size plus 1% plus 64 bytes. For example, 1000
                // input bytes give 1074.
                byte[] arrOutput = new byte[arrInput.Length + arrInput.Length / 100 + 64];
                Deflater compresser = new Deflater(1);
                compresser.SetInput(arrInput);
                compresser.Finish();
                int nOutSize = compresser.Deflate(arrOutput);
                using (MemoryStream memoryStreamOutput = new MemoryStream())
                {
                    BinaryWriter writer = new BinaryWriter(memoryStreamOutput);
                    writer.Write(arrInput.Length);
                    writer.Write(arrOutput, 0, nOutSize);
                    // Keeps draining the deflater until it produces nothing more, so output larger
                    // than the buffer is still written in full.
                    while ((nOutSize = compresser.Deflate(arrOutput)) > 0)
                        writer.Write(arrOutput, 0, nOutSize);
                    return memoryStreamOutput.ToArray();
                }
            }
        }

        public static byte[] Uncompress(byte[] aInput)
        {
            using (MemoryStream memoryStreamInput = new MemoryStream(aInput))
            {
                using (BinaryReader reader = new BinaryReader(memoryStreamInput))
                {
                    // The length prefix fixes the size of the returned array.
                    Int32 nMessageLength = reader.ReadInt32();
                    byte[] arrInput = new byte[memoryStreamInput.Length - 1];
                    reader.Read(arrInput, 0, (Int32)(memoryStreamInput.Length - 1));

                    byte[] arrOutput = new byte[nMessageLength];
                    Inflater decompresser = new Inflater();
                    decompresser.SetInput(arrInput);
                    decompresser.Inflate(arrOutput);

                    return arrOutput;
                }
            }

        }


		/// <summary>
		/// Copies in 4096-byte chunks until Read returns 0.
		/// </summary>
		private static void CopyTo(Stream src, Stream dest) {
			byte[] bytes = new byte[4096];

			int cnt;

			while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0) {
				dest.Write(bytes, 0, cnt);
			}
		}

		public static byte[] Zip(string str) {
			var bytes = Encoding.UTF8.GetBytes(str);

			using (var msi = new MemoryStream(bytes))
			using (var mso = new MemoryStream()) {
				// The GZipStream is disposed before ToArray, which flushes the final compressed
				// block and the gzip trailer into mso.
				using (var gs = new GZipStream(mso, CompressionMode.Compress)) {
					CopyTo(msi, gs);
				}

				return mso.ToArray();
			}
		}

		public static string Unzip(byte[] bytes) {
			using (var msi = new MemoryStream(bytes))
			using (var mso = new MemoryStream()) {
				using (var gs = new GZipStream(msi, CompressionMode.Decompress)) {
					CopyTo(gs, mso);
				}

				return Encoding.UTF8.GetString(mso.ToArray());
			}
		}
    

/// <summary>
/// Copies the string's UTF-16 code units directly in machine byte order, two bytes per char. For
/// example, "ab" gives 4 bytes.
/// </summary>
public static byte[] GetBytesFromString(string str)
{
    byte[] bytes = new byte[str.Length * sizeof(char)];
    Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
    return bytes;
}


        /// <summary>
        /// Reverses GetBytesFromString: each pair of bytes becomes one char.
        /// </summary>
        public static string GetStringFromBytes(byte[] bytes)
        {
            char[] chars = new char[bytes.Length / sizeof(char)];
            Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }
    }
}
