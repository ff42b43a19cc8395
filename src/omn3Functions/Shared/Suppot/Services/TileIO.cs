using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.MapPoint;
using OMN2.Grids.GPs;
using OMN3;
using OMN3.macOS.Map;
using OMN3.Util;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Services.ServiceSupport;
using omn3Functions.Shared.Suppot.Utils;
using SkiaSharp;

namespace omn3Functions.Shared.Suppot.Services
{
    /// <summary>
    /// Reads and writes the map files under the packages folder, one folder per map type:
    /// <list type="bullet">
    /// <item>dbs/{L}/{T}_{digits}.db3: a downloaded map file, an SQLite database whose DbTile rows
    /// hold the level L tiles of map type T that lie in the quad {T}-{digits}, five levels up
    /// (the whole level below level 5). A row's SubQuad is the rest of the tile's quad key.</item>
    /// <item>str/{L}/{T}_{digits}.db3: the same layout, for tiles streamed from the tile host.</item>
    /// <item>index.db3: the map index from the file host: a DbIndex row per map file, keyed
    /// "{L}/{T}_{digits}", with its size and highest tile version, and the map type's
    /// "MaxProcessed" in DbProcessed.</item>
    /// </list>
    /// A tile's image is PNG or JPEG bytes. A tile from the tile host (.vpng) is a UInt16 version
    /// and a UInt16 processed count before the image.
    /// </summary>
    public class TileIO : ITileIOService
    {
        private const int QuadDigitsPerFile = 5;
        private const string MapFolder = "dbs";
        private const string IndexFileName = "index.db3";
        private const string MaxProcessedKey = "MaxProcessed";

        private string _directory;

        private readonly ConcurrentDictionary<int, Dictionary<string, ValueTuple<int, int>>> _mapIndices =
            new ConcurrentDictionary<int, Dictionary<string, ValueTuple<int, int>>>();

        /// <summary>
        /// Map files live under this folder, or under the packages folder of the settings when none
        /// was set.
        /// </summary>
        private string Directory => string.IsNullOrEmpty(_directory) ? StaticSettings.PackagesFolder : _directory;

        public void SetDirectory(string dir)
        {
            _directory = dir;
        }

        #region Tiles

        public SKBitmap LoadSkBitmap(string quad)
        {
            try
            {
                return BytesToSkBitmap(LoadTileImage(quad));
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public SKImage LoadSkImage(string quad)
        {
            try
            {
                return BytesToSkImage(LoadTileImage(quad));
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// The tile from the downloaded map files (folder "") or from another folder such as the
        /// streamed tiles ("str"); null when that file does not hold it.
        /// </summary>
        public DbTile LoadDbTile(string quad, string folder = "")
        {
            try
            {
                var file = TilePath(quad, folder, out var subQuad);
                if (!File.Exists(file)) return null;

                var connection = FileAccessControl.GetConnection(file);
                if (connection == null) return null;
                try
                {
                    return connection.Find<DbTile>(subQuad);
                }
                finally
                {
                    FileAccessControl.ReleaseConnection(file);
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Keeps a tile from the tile host in the streamed tiles and returns its image.
        /// </summary>
        public async Task<byte[]> SaveS3Tile(string quad, byte[] s3tile)
        {
            try
            {
                ushort version;
                ushort processed;
                byte[] image;
                using (var reader = new BinaryReader(new MemoryStream(s3tile)))
                {
                    version = reader.ReadUInt16();
                    processed = reader.ReadUInt16();
                    image = reader.ReadBytes(s3tile.Length - 2 * sizeof(ushort));
                }

                await SaveDbTile(quad, image, version, processed);
                return image;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public Task SaveDbTile(string quad, byte[] bytes, ushort version, ushort processed, string folder = "str")
        {
            try
            {
                var file = TilePath(quad, folder, out var subQuad);
                var connection = FileAccessControl.GetConnection(file, true);
                // A file being replaced is locked; the tile is simply not kept then.
                if (connection == null) return Task.CompletedTask;
                try
                {
                    connection.InsertOrReplace(new DbTile
                    {
                        SubQuad = subQuad,
                        Version = version,
                        Processed = processed,
                        Size = bytes.Length,
                        Image = bytes
                    });
                }
                finally
                {
                    FileAccessControl.ReleaseConnection(file);
                }

                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public SKImage BytesToSkImage(byte[] bytes)
        {
            var bitmap = BytesToSkBitmap(bytes);
            return bitmap == null ? null : SKImage.FromBitmap(bitmap);
        }

        public SKBitmap BytesToSkBitmap(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return null;
            return SKBitmap.Decode(bytes);
        }

        public bool Db3ExistsOnDisk(string quad)
        {
            try
            {
                return File.Exists(TilePath(quad, "", out _));
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// A downloaded map file holds the tile when the map is installed; otherwise it may have
        /// been streamed before.
        /// </summary>
        private byte[] LoadTileImage(string quad)
        {
            return LoadDbTile(quad)?.Image ?? LoadDbTile(quad, "str")?.Image;
        }

        /// <summary>
        /// Path of the map file that holds a tile in a folder ("" for the downloaded maps), and the
        /// tile's key inside it. For example, tile "12-031203120" is row "03120" of
        /// "12/dbs/9/12_0312.db3".
        /// </summary>
        private string TilePath(string quad, string folder, out string subQuad)
        {
            var mapTypeId = TileSystem.QuadKeyToMapTypeId(quad);
            var digits = quad.Substring(quad.IndexOf('-') + 1);
            var fileDigits = digits.Substring(0, Math.Max(0, digits.Length - QuadDigitsPerFile));
            subQuad = digits.Substring(fileDigits.Length);

            return MapFilePath(mapTypeId, string.IsNullOrEmpty(folder) ? MapFolder : folder,
                MapFileName(mapTypeId, digits.Length, fileDigits));
        }

        #endregion

        #region Map files

        /// <summary>
        /// The index name of a map file: "{level}/{mapTypeId}_{digits}".
        /// </summary>
        private static string MapFileName(int mapTypeId, int levelOfDetail, string fileDigits)
        {
            return $"{levelOfDetail}/{mapTypeId}_{fileDigits}";
        }

        private string MapFilePath(int mapTypeId, string folder, string fileName)
        {
            return Path.Combine(Directory, mapTypeId.ToString(), folder, fileName.Replace('/', Path.DirectorySeparatorChar) + ".db3");
        }

        /// <summary>
        /// The file a map file name lies in, read from the name: "9/12_0312" is map type 12.
        /// </summary>
        private static int MapTypeIdOfFile(string fileName)
        {
            var name = fileName.Substring(fileName.LastIndexOf('/') + 1);
            return int.Parse(name.Substring(0, name.IndexOf('_')));
        }

        /// <summary>
        /// The highest tile version in a downloaded map file, or -1 when it is not on disk.
        /// </summary>
        public Task<int> MaxVersion(string fileName)
        {
            try
            {
                var file = MapFilePath(MapTypeIdOfFile(fileName), MapFolder, fileName);
                if (!File.Exists(file)) return Task.FromResult(-1);

                var connection = FileAccessControl.GetConnection(file);
                if (connection == null) return Task.FromResult(-1);
                try
                {
                    return Task.FromResult(connection.ExecuteScalar<int>("SELECT IFNULL(MAX(Version), 0) FROM DbTile"));
                }
                finally
                {
                    FileAccessControl.ReleaseConnection(file);
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Downloads a file of a map type from the file host into the map type's folder, replacing
        /// the copy on disk: "dbs/9/12_0312" with ".db3" becomes {packages}/12/dbs/9/12_0312.db3.
        /// </summary>
        public async Task DownloadDb3Async(string fileName, int mapTypeId, FileDownloadProgress fileDownloadProgress,
            string fileExtension, CancellationToken cancellationToken)
        {
            try
            {
                var blob = fileName + fileExtension;
                var file = Path.Combine(Directory, mapTypeId.ToString(), blob.Replace('/', Path.DirectorySeparatorChar));
                await Startup.ServiceProvider.GetService<IDownloadServiceNew>()
                    .GetBlobAsFileAsync(blob, file, mapTypeId, true, fileDownloadProgress, cancellationToken);
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// A height file exists when the map index of the heights lists it; without an index it is
        /// worth asking the file host.
        /// </summary>
        public async Task<bool> HeightTileExists(int mapTypeId, int x, int y)
        {
            try
            {
                return await FileExists($"{x}/{x}_{y}", mapTypeId) != false;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Whether the map index lists the file; null when the map type has no index on disk.
        /// </summary>
        public async Task<bool?> FileExists(string fileName, int mapTypeId)
        {
            try
            {
                var index = await LoadMapIndexAsync(mapTypeId);
                if (!File.Exists(IndexPath(mapTypeId))) return null;
                return index.ContainsKey(fileName);
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// The map files of the index that cover any part of the coverage.
        /// </summary>
        public async Task<List<string>> FileNames(Coverage coverage, int mapTypeId, CancellationToken token,
            bool ignoreMaxZoomLevelMinusOne = false)
        {
            try
            {
                var result = new List<string>();
                if (coverage == null) return result;

                var mapTypes = Startup.ServiceProvider.GetService<IMapTypeService>();
                var maxZoom = await mapTypes.MaxZoomAsync(mapTypeId);
                var datum = await mapTypes.GPDatumAsync(mapTypeId);
                var reverseYAxis = await mapTypes.ReverseYAxisAsync(mapTypeId);
                var metresY = await mapTypes.MetresYAsync(mapTypeId);
                var metresPerTile = new Dictionary<int, float>();

                var index = await LoadMapIndexAsync(mapTypeId, token);
                foreach (var fileName in index.Keys.OrderBy(x => x, StringComparer.Ordinal))
                {
                    token.ThrowIfCancellationRequested();

                    var levelOfDetail = int.Parse(fileName.Substring(0, fileName.IndexOf('/')));
                    if (ignoreMaxZoomLevelMinusOne && levelOfDetail == maxZoom - 1) continue;

                    // The file's quad, five levels above the tiles it holds.
                    var quad = fileName.Substring(fileName.IndexOf('/') + 1).Replace('_', '-');
                    var quadLevel = quad.Length - quad.IndexOf('-') - 1;
                    if (!metresPerTile.TryGetValue(quadLevel, out var mPerTile))
                    {
                        mPerTile = await mapTypes.MetresPerTileAsync(mapTypeId, quadLevel);
                        metresPerTile[quadLevel] = mPerTile;
                    }

                    if (coverage.Intersects(quad, datum, mPerTile, reverseYAxis, metresY))
                        result.Add(fileName);
                }

                return result;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// The downloaded files of a map that no other installed map of the same type needs.
        /// </summary>
        public async Task<List<string>> FilesToRemove(Coverage coverage, string mapId, int mapTypeId, CancellationToken token)
        {
            try
            {
                var files = await FileNames(coverage, mapTypeId, token);

                var others = await Startup.ServiceProvider.GetService<IMyMapsService>().InstalledCoverages(mapTypeId, mapId);
                foreach (var other in others)
                {
                    var kept = await FileNames(other, mapTypeId, token);
                    files = files.Except(kept).ToList();
                }

                return files.Where(x => File.Exists(MapFilePath(mapTypeId, MapFolder, x))).ToList();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Removes a downloaded map file.
        /// </summary>
        public void RemoveFiles(int mapTypeId, string fileName)
        {
            try
            {
                FileAccessControl.ReplacingFile(MapFilePath(mapTypeId, MapFolder, fileName));
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Removes a map file, both the downloaded one and the streamed tiles of the same area.
        /// </summary>
        public void RemoveAllFiles(int mapTypeId, string fileName)
        {
            try
            {
                RemoveFiles(mapTypeId, fileName);
                FileAccessControl.ReplacingFile(MapFilePath(mapTypeId, "str", fileName));
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        #endregion

        #region Map index

        private string IndexPath(int mapTypeId)
        {
            return Path.Combine(Directory, mapTypeId.ToString(), IndexFileName);
        }

        /// <summary>
        /// Fetches the map index when it is not on disk, or when the map type has been processed
        /// since it was fetched.
        /// </summary>
        public async Task UpdateMapIndexIfRequiredAsync(int mapTypeId, CancellationToken cancellationToken = default)
        {
            try
            {
                var file = IndexPath(mapTypeId);
                if (File.Exists(file))
                {
                    var maxProcessed = await Startup.ServiceProvider.GetService<IMapTypeService>().MaxProcessedAsync(mapTypeId);
                    if (maxProcessed < 0 || IndexMaxProcessed(file) >= maxProcessed) return;
                }

                var downloaded = await Startup.ServiceProvider.GetService<IDownloadServiceNew>()
                    .GetBlobAsFileAsync(IndexFileName, file, mapTypeId, true, null, cancellationToken);
                if (downloaded)
                    _mapIndices.TryRemove(mapTypeId, out _);
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// The map files the index lists, each with its size and highest tile version; empty when
        /// there is no index.
        /// </summary>
        public async Task<Dictionary<string, ValueTuple<int, int>>> LoadMapIndexAsync(int mapTypeId,
            CancellationToken cancellationToken = default)
        {
            try
            {
                await UpdateMapIndexIfRequiredAsync(mapTypeId, cancellationToken);

                if (_mapIndices.TryGetValue(mapTypeId, out var loaded)) return loaded;

                var index = new Dictionary<string, ValueTuple<int, int>>();
                var file = IndexPath(mapTypeId);
                if (!File.Exists(file)) return index;

                var connection = FileAccessControl.GetConnection(file);
                if (connection == null) return index;
                try
                {
                    if (connection.GetTableInfo(nameof(DbIndex)).Count > 0)
                        foreach (var row in connection.Table<DbIndex>())
                            index[row.Quad] = (row.Size, row.MaxVersion);
                }
                finally
                {
                    FileAccessControl.ReleaseConnection(file);
                }

                _mapIndices[mapTypeId] = index;
                return index;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public void UnLoadMapIndex()
        {
            _mapIndices.Clear();
        }

        private static int IndexMaxProcessed(string file)
        {
            var connection = FileAccessControl.GetConnection(file);
            if (connection == null) return -1;
            try
            {
                if (connection.GetTableInfo(nameof(DbProcessed)).Count == 0) return -1;
                var row = connection.Find<DbProcessed>(MaxProcessedKey);
                return row != null && int.TryParse(row.Value, out var value) ? value : -1;
            }
            finally
            {
                FileAccessControl.ReleaseConnection(file);
            }
        }

        #endregion
    }
}
