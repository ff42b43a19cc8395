using OMN2Core.Utils.Zlib;

namespace omn3Functions.Shared.Suppot.Utils
{
    /// <summary>
    /// Compressed blobs of the database objects: ZlibBytes' length-prefixed zlib format.
    /// </summary>
    public static class InflateDeflate
    {
        public static byte[] BytesToCompressedBytes(byte[] bytes) => ZlibBytes.Compress(bytes);

        public static byte[] CompressedBytesTobytes(byte[] bytes) => ZlibBytes.Uncompress(bytes);
    }
}
