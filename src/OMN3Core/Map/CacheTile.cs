using SkiaSharp;

namespace OMN3Core.Interfaces
{
    /// <summary>
    /// A tile held by the tile cache: its quad key, how far its loading has got and, once loaded,
    /// its image. The two checks are worked out once per tile and kept (null until then):
    /// CanAccessTile, whether the user's own coverage takes in the tile; TileExists, whether the
    /// map type has the tile at all.
    /// </summary>
    public class CacheTile
    {
        public string Quad { get; set; }

        public EnumStatus Status { get; set; }

        public SKImage Image { get; set; }

        public bool? CanAccessTile { get; set; }

        public bool? TileExists { get; set; }
    }
}
