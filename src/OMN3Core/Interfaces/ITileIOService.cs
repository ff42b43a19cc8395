/*
 * Tile storage keyed by quad strings: loading tiles as SkiaSharp bitmaps or images or as DbTile,
 * saving tile bytes, converting bytes to images, and per-map-type file work such as listing,
 * downloading, checking and removing files and handling a map index. Loaders and byte converters
 * are synchronous, while saves, downloads and updating or loading the index return Tasks.
 */
namespace OMN3Core.Interfaces
{
    using Nito.AsyncEx;
    using OMN2.Grids;
    using OMN2.Map;
    using OMN3.macOS.Map;
    using OMN3.Map;
    using OMN3Core.DataObject;
    using OMN3Core.Maps;
    using SkiaSharp;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    public delegate void QuadDownloaded(string fileName);

    public interface ITileIOService
    {
        void SetDirectory(string dir);

        SKBitmap LoadSkBitmap(string quad);

        SKImage LoadSkImage(string quad);

        /// <summary>
        /// This folder default differs from SaveDbTile's, so a load and a save that both omit it
        /// pass different folder values.
        /// </summary>
        DbTile LoadDbTile(string quad, string folder = "");

        Task<byte[]> SaveS3Tile(string quad, byte[] s3tile);

        /// <summary>
        /// version and processed are ushort, so each ranges from 0 to 65535.
        /// </summary>
        Task SaveDbTile(string quad, byte[] bytes, ushort version, ushort processed, string folder = "str");

        SKImage BytesToSkImage(byte[] bytes);

        SKBitmap BytesToSkBitmap(byte[] bytes);

        Task<List<string>> FilesToRemove(Coverage coverage, string mapId, int mapTypeId, CancellationToken token);

        Task DownloadDb3Async(string fileName, int mapTypeId, FileDownloadProgress fileDownloadProgress, string fileExtension, CancellationToken cancellationToken);

        Task<bool> HeightTileExists(int mapTypeId, int x, int y);

        Task<int> MaxVersion(string fileName);

        /// <summary>
        /// FileNames, FilesToRemove and DownloadDb3Async require a token, while the index methods
        /// below make it optional.
        /// </summary>
        Task<List<string>> FileNames(Coverage coverage, int mapTypeId, CancellationToken token, bool ignoreMaxZoomLevelMinusOne = false);
        Task UpdateMapIndexIfRequiredAsync(int mapTypeId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Each string key maps to a pair of ints.
        /// </summary>
        Task<Dictionary<string, ValueTuple<int, int>>> LoadMapIndexAsync(int mapTypeId, CancellationToken cancellationToken = default);
        /// <summary>
        /// bool? gives three results, so null is distinct from false.
        /// </summary>
        Task<bool?> FileExists(string fileName, int mapTypeId);

        bool Db3ExistsOnDisk(string quad);

        /// <summary>
        /// Synchronous, unlike updating and loading the index.
        /// </summary>
        void UnLoadMapIndex();

        void RemoveAllFiles(int mapTypeId, string fileName);

        void RemoveFiles(int mapTypeId, string fileName);

    }
}
