// Stand-in for the cloud backend's storage: the tables (one JSON file each under DATA/tables),
// the accounts (DATA/accounts.json, salted PBKDF2 hashes) and the sign-in tokens
// (DATA/tokens.json, kept as SHA-256 hashes). A new data folder is seeded from seed.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudServer
{
    public sealed class CloudData
    {
        /// <summary>The subscription row every user gets (DatabaseService.StandardMapSubscriptionId).</summary>
        public const int StandardMapSubscriptionId = 157730;

        private static readonly TimeSpan TokenLifetime = TimeSpan.FromDays(30);
        private static readonly string[] SystemColumns = { "version", "createdAt", "updatedAt", "deleted" };

        /// <summary>
        /// The catalogue the backend serves (map types, maps, subscriptions, cartographers, links,
        /// gazetteers): clients read these tables but never write them.
        /// </summary>
        private static readonly string[] CatalogueTables =
            { "OMN3MapType", "OMN3Map", "OMN3Subs", "CartographerDb", "WebLinks", "GazetteerDb", "Heights", "GazetteerPlaces" };
        private const int HashIterations = 100000;

        private readonly object _gate = new object();
        private readonly string _folder;
        private readonly Dictionary<string, List<JsonObject>> _tables =
            new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Account> _accounts;
        private readonly Dictionary<string, TokenEntry> _tokens;

        public CloudData(string folder, string seedFile)
        {
            _folder = Path.GetFullPath(folder);
            var tablesFolder = Path.Combine(_folder, "tables");
            if (!Directory.Exists(tablesFolder))
            {
                Seed(seedFile, tablesFolder);
            }

            foreach (var file in Directory.GetFiles(tablesFolder, "*.json"))
            {
                var rows = JsonNode.Parse(File.ReadAllText(file)) as JsonArray ?? new JsonArray();
                _tables[Path.GetFileNameWithoutExtension(file)] = rows.OfType<JsonObject>().Select(r => (JsonObject)r.DeepClone()).ToList();
            }

            _accounts = ReadFile<List<Account>>("accounts.json") ?? new List<Account>();
            _tokens = ReadFile<Dictionary<string, TokenEntry>>("tokens.json") ?? new Dictionary<string, TokenEntry>();
        }

        public string Folder => _folder;

        // ---- tables ----

        public bool HasTable(string table)
        {
            lock (_gate)
            {
                return _tables.ContainsKey(table);
            }
        }

        public bool IsCatalogue(string table)
        {
            return CatalogueTables.Contains(table, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The row with this id if the caller may see it (soft-deleted only when asked), or null.</summary>
        public JsonObject Lookup(string table, int callerId, string id, bool includeDeleted)
        {
            lock (_gate)
            {
                var row = Find(table, id);
                if (row == null || !IsVisible(row, callerId) || (IsDeleted(row) && !includeDeleted))
                {
                    return null;
                }

                return (JsonObject)row.DeepClone();
            }
        }

        /// <summary>Rows the caller may see, soft-deleted ones only when asked.</summary>
        public JsonArray List(string table, int callerId, bool includeDeleted)
        {
            lock (_gate)
            {
                var result = new JsonArray();
                foreach (var row in _tables[table])
                {
                    if (IsVisible(row, callerId) && (includeDeleted || !IsDeleted(row)))
                    {
                        result.Add(row.DeepClone());
                    }
                }

                return result;
            }
        }

        public TableResult Insert(string table, int callerId, JsonObject body)
        {
            lock (_gate)
            {
                var id = StringOf(body["id"]);
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString();
                }

                var existing = Find(table, id);
                if (existing != null)
                {
                    return IsVisible(existing, callerId)
                        ? TableResult.Fail(409, "An item with this id already exists.", existing)
                        : TableResult.Fail(409, "An item with this id already exists.");
                }

                var row = NewRow(id, body);
                if (!IsOwnedBy(row, callerId))
                {
                    return TableResult.Fail(403, "Only rows whose UserId is the signed-in user may be written.");
                }

                _tables[table].Add(row);
                SaveTable(table);
                return TableResult.Ok(201, row);
            }
        }

        /// <summary>
        /// Updates the row's fields from the body; a row the server does not have yet is created.
        /// A version in If-Match or in the body must be the row's current one.
        /// </summary>
        public TableResult Update(string table, int callerId, string id, JsonObject body, string ifMatch)
        {
            lock (_gate)
            {
                // A row sent marked deleted is a delete.
                if (body["deleted"] is JsonValue deleted && deleted.TryGetValue(out bool isDeleted) && isDeleted)
                {
                    return Delete(table, callerId, id, ifMatch ?? StringOf(body["version"]));
                }

                var bodyId = StringOf(body["id"]);
                if (!string.IsNullOrEmpty(bodyId) && bodyId != id)
                {
                    return TableResult.Fail(400, "The id in the body differs from the id in the URL.");
                }

                var existing = Find(table, id);
                if (existing == null)
                {
                    var created = NewRow(id, body);
                    if (!IsOwnedBy(created, callerId))
                    {
                        return TableResult.Fail(403, "Only rows whose UserId is the signed-in user may be written.");
                    }

                    _tables[table].Add(created);
                    SaveTable(table);
                    return TableResult.Ok(201, created);
                }

                if (IsDeleted(existing) || !IsVisible(existing, callerId))
                {
                    return TableResult.Fail(404, "No such item.");
                }

                if (!IsOwnedBy(existing, callerId))
                {
                    return TableResult.Fail(403, "Only rows whose UserId is the signed-in user may be written.");
                }

                var expected = ifMatch ?? StringOf(body["version"]);
                if (expected != null && expected != StringOf(existing["version"]))
                {
                    return TableResult.Fail(412, "The item has changed on the server.", existing);
                }

                var updated = (JsonObject)existing.DeepClone();
                foreach (var property in body)
                {
                    if (!SystemColumns.Contains(property.Key) && property.Key != "id")
                    {
                        updated[property.Key] = property.Value?.DeepClone();
                    }
                }

                if (!IsOwnedBy(updated, callerId))
                {
                    return TableResult.Fail(403, "UserId cannot be changed to another user.");
                }

                Stamp(updated);
                Replace(table, existing, updated);
                return TableResult.Ok(200, updated);
            }
        }

        /// <summary>
        /// Soft delete: the row stays, marked deleted, so that pulls can see the deletion. Deleting
        /// a row that another device deleted already succeeds and changes nothing.
        /// </summary>
        public TableResult Delete(string table, int callerId, string id, string ifMatch)
        {
            lock (_gate)
            {
                var existing = Find(table, id);
                if (existing == null || !IsVisible(existing, callerId))
                {
                    return TableResult.Fail(404, "No such item.");
                }

                if (!IsOwnedBy(existing, callerId))
                {
                    return TableResult.Fail(403, "Only rows whose UserId is the signed-in user may be deleted.");
                }

                if (IsDeleted(existing))
                {
                    return TableResult.Ok(200, existing);
                }

                if (ifMatch != null && ifMatch != StringOf(existing["version"]))
                {
                    return TableResult.Fail(412, "The item has changed on the server.", existing);
                }

                var deleted = (JsonObject)existing.DeepClone();
                deleted["deleted"] = true;
                Stamp(deleted);
                Replace(table, existing, deleted);
                return TableResult.Ok(200, deleted);
            }
        }

        /// <summary>Restores a soft-deleted row of the caller's; a live row is returned as it is.</summary>
        public TableResult Undelete(string table, int callerId, string id, string ifMatch)
        {
            lock (_gate)
            {
                var existing = Find(table, id);
                if (existing == null || !IsVisible(existing, callerId))
                {
                    return TableResult.Fail(404, "No such item.");
                }

                if (!IsOwnedBy(existing, callerId))
                {
                    return TableResult.Fail(403, "Only rows whose UserId is the signed-in user may be restored.");
                }

                if (ifMatch != null && ifMatch != StringOf(existing["version"]))
                {
                    return TableResult.Fail(412, "The item has changed on the server.", existing);
                }

                if (!IsDeleted(existing))
                {
                    return TableResult.Ok(200, existing);
                }

                var restored = (JsonObject)existing.DeepClone();
                restored["deleted"] = false;
                Stamp(restored);
                Replace(table, existing, restored);
                return TableResult.Ok(200, restored);
            }
        }

        /// <summary>The live row of OMN3MapType whose MapTypeId is the given one, or null.</summary>
        public JsonObject FindMapType(int mapTypeId)
        {
            lock (_gate)
            {
                List<JsonObject> rows;
                if (!_tables.TryGetValue("OMN3MapType", out rows))
                {
                    return null;
                }

                var row = rows.FirstOrDefault(r => !IsDeleted(r) && IntOf(r, "MapTypeId") == mapTypeId);
                return (JsonObject)row?.DeepClone();
            }
        }

        // ---- accounts ----

        /// <summary>Creates the account and returns its user id, or 0 when the email is taken.</summary>
        public int CreateAccount(string email, string password)
        {
            lock (_gate)
            {
                var key = NormaliseEmail(email);
                if (_accounts.Any(a => a.Email == key))
                {
                    return 0;
                }

                var userId = Math.Max(1, _accounts.Select(a => a.UserId).DefaultIfEmpty(1).Max()) + 1;
                if (userId == StandardMapSubscriptionId)
                {
                    userId++;
                }

                var salt = RandomNumberGenerator.GetBytes(16);
                _accounts.Add(new Account
                {
                    UserId = userId,
                    Email = key,
                    Salt = Convert.ToBase64String(salt),
                    Hash = Convert.ToBase64String(HashPassword(password, salt, HashIterations)),
                    Iterations = HashIterations,
                    Created = DateTimeOffset.UtcNow
                });
                WriteFile("accounts.json", _accounts);
                return userId;
            }
        }

        /// <summary>Checks the password; on success issues a new token for the account.</summary>
        public bool TrySignIn(string email, string password, out int userId, out string token)
        {
            userId = 0;
            token = null;
            lock (_gate)
            {
                var key = NormaliseEmail(email);
                var account = _accounts.FirstOrDefault(a => a.Email == key);
                if (account == null)
                {
                    return false;
                }

                var expected = Convert.FromBase64String(account.Hash);
                var actual = HashPassword(password, Convert.FromBase64String(account.Salt), account.Iterations);
                if (!CryptographicOperations.FixedTimeEquals(expected, actual))
                {
                    return false;
                }

                var now = DateTimeOffset.UtcNow;
                foreach (var stale in _tokens.Where(t => now - t.Value.Issued > TokenLifetime).Select(t => t.Key).ToList())
                {
                    _tokens.Remove(stale);
                }

                token = Base64Url(RandomNumberGenerator.GetBytes(32));
                _tokens[TokenKey(token)] = new TokenEntry { UserId = account.UserId, Issued = now };
                WriteFile("tokens.json", _tokens);
                userId = account.UserId;
                return true;
            }
        }

        /// <summary>The user id a token was issued to, or 0 when it is unknown or expired.</summary>
        public int UserOfToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return 0;
            }

            lock (_gate)
            {
                TokenEntry entry;
                if (!_tokens.TryGetValue(TokenKey(token), out entry) || DateTimeOffset.UtcNow - entry.Issued > TokenLifetime)
                {
                    return 0;
                }

                return _accounts.Any(a => a.UserId == entry.UserId) ? entry.UserId : 0;
            }
        }

        // ---- helpers ----

        private JsonObject Find(string table, string id)
        {
            return _tables[table].FirstOrDefault(r => StringOf(r["id"]) == id);
        }

        private void Replace(string table, JsonObject existing, JsonObject updated)
        {
            var rows = _tables[table];
            rows[rows.IndexOf(existing)] = updated;
            SaveTable(table);
        }

        private static JsonObject NewRow(string id, JsonObject body)
        {
            var row = new JsonObject { ["id"] = id };
            foreach (var property in body)
            {
                if (!SystemColumns.Contains(property.Key) && property.Key != "id")
                {
                    row[property.Key] = property.Value?.DeepClone();
                }
            }

            row["createdAt"] = Now();
            row["deleted"] = false;
            Stamp(row);
            return row;
        }

        private static void Stamp(JsonObject row)
        {
            row["version"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(8));
            row["updatedAt"] = Now();
        }

        private static string Now()
        {
            return DateTimeOffset.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }

        private static string StringOf(JsonNode node)
        {
            return node is JsonValue value && value.TryGetValue(out string text) ? text : null;
        }

        private static bool IsDeleted(JsonObject row)
        {
            return row["deleted"] is JsonValue v && v.TryGetValue(out bool b) && b;
        }

        /// <summary>A row that names another account in UserId is hidden; every other row is shared.</summary>
        private bool IsVisible(JsonObject row, int callerId)
        {
            var owner = IntOf(row, "UserId");
            return owner == null || owner == callerId || _accounts.All(a => a.UserId != owner);
        }

        private static bool IsOwnedBy(JsonObject row, int callerId)
        {
            return IntOf(row, "UserId") == callerId;
        }

        private static int? IntOf(JsonObject row, string column)
        {
            if (row[column] is JsonValue value)
            {
                if (value.TryGetValue(out long number))
                {
                    return (int)number;
                }

                if (value.TryGetValue(out double real) && real == Math.Floor(real))
                {
                    return (int)real;
                }

                if (value.TryGetValue(out string text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
                {
                    return parsed;
                }
            }

            return null;
        }

        private static string NormaliseEmail(string email)
        {
            return (email ?? "").Trim().ToLowerInvariant();
        }

        private static byte[] HashPassword(string password, byte[] salt, int iterations)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password ?? ""), salt, iterations, HashAlgorithmName.SHA256, 32);
        }

        private static string TokenKey(string token)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token)));
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private void SaveTable(string table)
        {
            var array = new JsonArray(_tables[table].Select(r => (JsonNode)r.DeepClone()).ToArray());
            WriteText(Path.Combine("tables", table + ".json"), array.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        private T ReadFile<T>(string name) where T : class
        {
            var path = Path.Combine(_folder, name);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) : null;
        }

        private void WriteFile<T>(string name, T value)
        {
            WriteText(name, JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true }));
        }

        private void WriteText(string relativePath, string text)
        {
            var path = Path.Combine(_folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temporary = path + ".tmp";
            File.WriteAllText(temporary, text);
            File.Move(temporary, path, true);
        }

        // ---- seeding ----

        /// <summary>
        /// Writes one table file per entry of the seed's "tables", giving each row its version,
        /// createdAt, updatedAt and deleted. Byte columns may be written in the seed as
        /// {"$polygons": [[[lon, lat], ...], ...]} (the app's wgs84 polygon list format),
        /// {"$json": {...}} (UTF-8 JSON) or {"$png": {"width", "height", "color": "#rrggbb"}}.
        /// </summary>
        private static void Seed(string seedFile, string tablesFolder)
        {
            if (!File.Exists(seedFile))
            {
                throw new FileNotFoundException("Seed file not found: " + seedFile, seedFile);
            }

            var seed = JsonNode.Parse(File.ReadAllText(seedFile)) as JsonObject;
            var tables = seed?["tables"] as JsonObject ?? throw new InvalidDataException("The seed has no \"tables\" object.");
            var staging = tablesFolder + ".seeding";
            if (Directory.Exists(staging))
            {
                Directory.Delete(staging, true);
            }

            Directory.CreateDirectory(staging);
            foreach (var table in tables)
            {
                var rows = new JsonArray();
                foreach (var seedRow in (table.Value as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    var body = new JsonObject();
                    foreach (var property in seedRow)
                    {
                        body[property.Key] = Expand(property.Value);
                    }

                    var id = StringOf(body["id"]) ?? Guid.NewGuid().ToString();
                    rows.Add(NewRow(id, body));
                }

                File.WriteAllText(Path.Combine(staging, table.Key + ".json"),
                    rows.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }

            Directory.Move(staging, tablesFolder);
        }

        private static JsonNode Expand(JsonNode value)
        {
            var special = value as JsonObject;
            if (special == null || special.Count != 1)
            {
                return value?.DeepClone();
            }

            var pair = special.First();
            switch (pair.Key)
            {
                case "$polygons":
                    return Convert.ToBase64String(PolygonBytes((JsonArray)pair.Value));
                case "$json":
                    return Convert.ToBase64String(Encoding.UTF8.GetBytes(pair.Value.ToJsonString()));
                case "$png":
                    var spec = (JsonObject)pair.Value;
                    var colour = spec["color"].GetValue<string>().TrimStart('#');
                    return Convert.ToBase64String(Png.Solid(spec["width"].GetValue<int>(), spec["height"].GetValue<int>(),
                        Convert.ToByte(colour.Substring(0, 2), 16), Convert.ToByte(colour.Substring(2, 2), 16),
                        Convert.ToByte(colour.Substring(4, 2), 16)));
                default:
                    return value.DeepClone();
            }
        }

        /// <summary>
        /// The app's polygon list (wgs84Utils.PolygonsToBytes): float 1, Int32 count, then per
        /// polygon float 2, Int32 point count and per point float 1, double lon, double lat.
        /// </summary>
        private static byte[] PolygonBytes(JsonArray polygons)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(1f);
                writer.Write(polygons.Count);
                foreach (JsonArray polygon in polygons)
                {
                    writer.Write(2f);
                    writer.Write(polygon.Count);
                    foreach (JsonArray point in polygon)
                    {
                        writer.Write(1f);
                        writer.Write(point[0].GetValue<double>());
                        writer.Write(point[1].GetValue<double>());
                    }
                }

                writer.Flush();
                return stream.ToArray();
            }
        }

        public sealed class Account
        {
            public int UserId { get; set; }
            public string Email { get; set; }
            public string Salt { get; set; }
            public string Hash { get; set; }
            public int Iterations { get; set; }
            public DateTimeOffset Created { get; set; }
        }

        public sealed class TokenEntry
        {
            public int UserId { get; set; }
            public DateTimeOffset Issued { get; set; }
        }
    }

    /// <summary>The outcome of a table write: an HTTP status and the row or an error message.</summary>
    public sealed class TableResult
    {
        public int Status { get; private set; }
        public JsonObject Row { get; private set; }
        public string Error { get; private set; }

        public static TableResult Ok(int status, JsonObject row)
        {
            return new TableResult { Status = status, Row = (JsonObject)row.DeepClone() };
        }

        public static TableResult Fail(int status, string error, JsonObject serverRow = null)
        {
            return new TableResult { Status = status, Error = error, Row = (JsonObject)serverRow?.DeepClone() };
        }
    }
}
