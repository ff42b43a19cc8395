/*
 * Tile cache contract: quads are submitted per map type, and CacheTile results come back as an
 * async stream, with events for loaded and downloaded tiles.
 */
namespace OMN3Core.Interfaces
{
    using OMN3Core.DataObject;
    using SkiaSharp;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public delegate void TileDownloaded(string quad);

    public delegate void TileLoaded();

    public interface ITileCacheService
    {
        event TileLoaded tileLoaded;

        event TileDownloaded tileDownloaded;

        /// <summary>
        /// Consume with await foreach; tiles arrive one by one as the stream yields them.
        /// </summary>
        IAsyncEnumerable<CacheTile> SubmitQuads(List<string> quads, int mapTypeId);
        void CheckCache(List<string> quads);

        void Cancel();

        void InternetOn();

        void EmptyCache();

        /// <summary>
        /// Overload taking a single map type id, unlike the argument-free EmptyCache above.
        /// </summary>
        void EmptyCache(int mapTypeId);

        Task LoadCoverage();
    }
}
