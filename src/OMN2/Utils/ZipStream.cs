using System.IO;
using System.IO.Compression;

namespace OMN2.Utils
{
    /// <summary>
    /// Copies a zlib-compressed stream into another, uncompressed.
    /// </summary>
    public static class ZipStream
    {
        public static void UnZlib(Stream input, Stream output)
        {
            using (var z = new ZLibStream(input, CompressionMode.Decompress, true))
                z.CopyTo(output);
        }
    }
}
