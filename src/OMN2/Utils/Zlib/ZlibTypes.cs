/*
 * Zlib compression settings: method codes (8 for deflate, as in the zlib header), deflate
 * strategies, and a resettable running checksum fed bytes through Update.
 */
namespace OMN2.Utils.Zlib
{
    public enum CompressionMethod
    {
        Stored = 0,
        Deflated = 8
    }

    public enum DeflateStrategy
    {
        Default,
        Filtered,
        HuffmanOnly
    }

    public interface IChecksum
    {
        long Value { get; }

        void Reset();

        void Update(int bval);

        void Update(byte[] buffer);

        void Update(byte[] buf, int off, int len);
    }
}
