// Stand-in for the cloud backend's file host: the files under the Files1/Files2 addresses that
// DownloadUrls hands out, /files/{mapTypeId}/{blob} and /backup/files/{mapTypeId}/{blob}. Each
// file is made on request from the stored rows, with the app's own writers and data classes, in
// the layout the app's readers read (TileIO, HeightsAccesor, FindViewModel):
//   index.db3                  the map index: a DbIndex row per file and DbProcessed "MaxProcessed"
//   dbs/{L}/{T}_{digits}.db3   a map file of map type T (an OMN3MapType row): the DbTile rows of
//                              the level L tiles in quad T-{digits}, five levels up (MapFiles.cs)
//   dbs/{x}/{x}_{y}.pkg        a height tile of a heights map type (a Heights row) (HeightFiles.cs)
//   gazetteer/{name}.gazx      a gazetteer of the GazetteerDb row with that Url, zlib-compressed
//                              (GazetteerFiles.cs)
// A file the stored rows do not give is 404, as on the real host.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using SQLite;
using OMN3Core.DataObject;

namespace CloudServer
{
    public sealed class FileHost
    {
        /// <summary>The table of heights map types: MapTypeId, MaxProcessed and the Coverage of the height tiles.</summary>
        public const string HeightsTable = "Heights";

        private const string IndexFileName = "index.db3";
        private const string MapFolder = "dbs/";
        private const string GazetteerFolder = "gazetteer/";

        private readonly CloudData _data;
        private readonly MapFiles _maps = new MapFiles();
        private readonly HeightFiles _heights = new HeightFiles();
        private readonly GazetteerFiles _gazetteers;

        public FileHost(CloudData data)
        {
            _data = data;
            _gazetteers = new GazetteerFiles(data);
        }

        /// <summary>The live Heights row whose MapTypeId is the given one, or null.</summary>
        public JsonObject FindHeights(int mapTypeId)
        {
            if (!_data.HasTable(HeightsTable))
            {
                return null;
            }

            return _data.List(HeightsTable, 0, false).OfType<JsonObject>()
                .FirstOrDefault(r => r["MapTypeId"] is JsonValue v && v.TryGetValue(out int id) && id == mapTypeId);
        }

        public IResult Serve(int mapTypeId, string blob)
        {
            blob = (blob ?? "").Replace('\\', '/');
            var mapType = _data.FindMapType(mapTypeId);
            var heights = mapType == null ? FindHeights(mapTypeId) : null;
            if (mapType == null && heights == null)
            {
                return Error(404, "No map type " + mapTypeId + ".");
            }

            byte[] file = null;
            if (blob == IndexFileName)
            {
                file = mapType != null ? _maps.Index(mapType) : _heights.Index(heights);
            }
            else if (blob.StartsWith(MapFolder, StringComparison.Ordinal))
            {
                var name = blob.Substring(MapFolder.Length);
                file = mapType != null ? _maps.File(mapType, name) : _heights.File(heights, name);
            }
            else if (blob.StartsWith(GazetteerFolder, StringComparison.Ordinal) && mapType != null)
            {
                file = _gazetteers.File(mapTypeId, blob);
            }

            return file == null
                ? Error(404, "No file " + blob + " for map type " + mapTypeId + ".")
                : Results.Bytes(file, "application/octet-stream");
        }

        /// <summary>
        /// The map index file: a DbIndex row per file name, with its size and highest tile
        /// version, and the map type's MaxProcessed in DbProcessed, as TileIO reads them.
        /// </summary>
        internal static byte[] IndexFile(System.Collections.Generic.IEnumerable<DbIndex> files, int maxProcessed)
        {
            var folder = Directory.CreateTempSubdirectory("cloudserver-").FullName;
            try
            {
                var path = Path.Combine(folder, IndexFileName);
                using (var connection = new SQLiteConnection(path))
                {
                    connection.CreateTable<DbIndex>();
                    connection.CreateTable<DbProcessed>();
                    connection.RunInTransaction(() =>
                    {
                        connection.InsertAll(files);
                        connection.Insert(new DbProcessed { Key = "MaxProcessed", Value = maxProcessed.ToString() });
                    });
                }

                return File.ReadAllBytes(path);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        internal static int IntOf(JsonObject row, string column)
        {
            return row[column] is JsonValue value && value.TryGetValue(out int number) ? number : 0;
        }

        private static IResult Error(int status, string message)
        {
            return Results.Content(new JsonObject { ["error"] = message }.ToJsonString(), "application/json", null, status);
        }
    }
}
