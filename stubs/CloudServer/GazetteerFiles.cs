// Stand-in for the file host's gazetteers, as the app's Find reads them: gazetteer/{name}.gazx is
// the gazetteer of the GazetteerDb row whose Url is that path and whose Match lists the map type
// (an empty Match is for every map type), made from the rows of the GazetteerPlaces table whose
// Gazetteer is that row's id. The file is the .gaz text of SortedListFile, one place a line
// "Name<TAB>Lat<TAB>Lon[<TAB>Column=Value]..." (the place's Columns), sorted by name with
// OrdinalIgnoreCase, zlib-compressed by the app's Deflater for ZipStream.UnZlib. The app takes a
// gazetteer as installed when its .gaz is as long as the row's Size, so the seed's GazetteerDb
// rows give the length of what is made here from the seed's places.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using OMN2.Utils.Zlib;

namespace CloudServer
{
    internal sealed class GazetteerFiles
    {
        public const string PlacesTable = "GazetteerPlaces";
        private const string GazetteersTable = "GazetteerDb";

        private readonly CloudData _data;

        public GazetteerFiles(CloudData data)
        {
            _data = data;
        }

        /// <summary>The compressed gazetteer at this path for the map type, or null.</summary>
        public byte[] File(int mapTypeId, string path)
        {
            if (!_data.HasTable(GazetteersTable))
            {
                return null;
            }

            var gazetteer = _data.List(GazetteersTable, 0, false).OfType<JsonObject>().FirstOrDefault(r =>
                string.Equals(Text(r, "Url").Trim('/'), path, StringComparison.OrdinalIgnoreCase)
                && (Text(r, "Match").Trim().Length == 0
                    || Text(r, "Match").Split(',').Select(s => s.Trim()).Contains(mapTypeId.ToString(CultureInfo.InvariantCulture))));
            return gazetteer == null ? null : Compress(Encoding.UTF8.GetBytes(Lines(Text(gazetteer, "id"))));
        }

        /// <summary>The .gaz text of a gazetteer's places.</summary>
        private string Lines(string gazetteerId)
        {
            if (!_data.HasTable(PlacesTable))
            {
                return "";
            }

            var lines = _data.List(PlacesTable, 0, false).OfType<JsonObject>()
                .Where(p => Text(p, "Gazetteer") == gazetteerId && p["Lat"] is JsonValue && p["Lon"] is JsonValue)
                .Select(p => new
                {
                    Name = Field(Text(p, "Name")),
                    Line = string.Join("\t", new[]
                        {
                            Field(Text(p, "Name")),
                            p["Lat"].GetValue<double>().ToString("0.######", CultureInfo.InvariantCulture),
                            p["Lon"].GetValue<double>().ToString("0.######", CultureInfo.InvariantCulture)
                        }
                        .Concat((p["Columns"] as JsonObject ?? new JsonObject())
                            .Select(c => Field(c.Key).Replace('=', ' ') + "=" + Field(c.Value?.ToString() ?? ""))))
                })
                .Where(p => p.Name.Length > 0)
                .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ThenBy(p => p.Line, StringComparer.Ordinal);
            return string.Concat(lines.Select(p => p.Line + "\n"));
        }

        private static byte[] Compress(byte[] text)
        {
            var deflater = new Deflater(9);
            deflater.SetInput(text);
            deflater.Finish();
            using (var output = new MemoryStream())
            {
                var buffer = new byte[65536];
                int count;
                while ((count = deflater.Deflate(buffer)) > 0)
                {
                    output.Write(buffer, 0, count);
                }

                return output.ToArray();
            }
        }

        /// <summary>A field on one line: no tabs or line breaks.</summary>
        private static string Field(string text)
        {
            return text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();
        }

        private static string Text(JsonObject row, string column)
        {
            return row[column] is JsonValue value && value.TryGetValue(out string text) ? text : "";
        }
    }
}
