using System;

namespace VeldeLia
{
    /// <summary>
    /// Header of a legacy map package, serialized after the 16-byte checksum: the package format
    /// and the compressed and uncompressed sizes of the tile index that follows it.
    /// </summary>
    [Serializable]
    public class MapPackageHeader
    {
        public PackageFormat Format;
        public int IndicesSize;
        public int UncompressedIndicesSize;
    }
}
