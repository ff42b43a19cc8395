// Stand-in for Azure Mobile Apps' online tables, IMobileServiceTable and IMobileServiceTable<T>:
// the server side of a table, reached over HTTP at "tables/{name}".
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public interface IMobileServiceTable
    {
        /// <summary>
        /// PATCH tables/{name}/{id} with the item; its "version", when present, goes as If-Match.
        /// Returns the row as the server stored it.
        /// </summary>
        Task<JToken> UpdateAsync(JObject instance);
    }

    internal sealed class MobileServiceTable : IMobileServiceTable
    {
        private readonly MobileServiceClient _client;

        internal MobileServiceTable(MobileServiceClient client, string tableName)
        {
            _client = client;
            TableName = tableName;
        }

        internal string TableName { get; }

        public Task<JToken> UpdateAsync(JObject instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            var id = instance["id"]?.ToString();
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("The item has no id.", nameof(instance));
            }

            var version = instance["version"]?.Type == JTokenType.String ? instance["version"].ToString() : null;
            return _client.SendAsync(HttpMethod.Patch, "tables/" + TableName + "/" + Uri.EscapeDataString(id), null, instance, version);
        }

        /// <summary>POST tables/{name} with the item. Returns the row as the server stored it.</summary>
        internal Task<JToken> InsertAsync(JObject instance)
        {
            return _client.SendAsync(HttpMethod.Post, "tables/" + TableName, null, instance, null);
        }

        /// <summary>DELETE tables/{name}/{id}; the item's "version", when present, goes as If-Match.</summary>
        internal Task<JToken> DeleteAsync(JObject instance)
        {
            var version = instance["version"]?.Type == JTokenType.String ? instance["version"].ToString() : null;
            return _client.SendAsync(HttpMethod.Delete, "tables/" + TableName + "/" + Uri.EscapeDataString(instance["id"].ToString()), null, null, version);
        }

        /// <summary>GET tables/{name} with soft-deleted rows included: every row the caller may see.</summary>
        internal async Task<JArray> ReadAllAsync()
        {
            var result = await _client.SendAsync(HttpMethod.Get, "tables/" + TableName + "?__includeDeleted=true", null, null, null);
            return result as JArray ?? new JArray();
        }
    }

    public interface IMobileServiceTable<T>
    {
        /// <summary>GET tables/{name}/{id}: the server's row; a soft-deleted or unknown row throws (404).</summary>
        Task<T> LookupAsync(object id);

        /// <summary>
        /// POST tables/{name}/{id}: restores a soft-deleted row (its "version", when set, goes as
        /// If-Match) and writes the server's row back into the instance.
        /// </summary>
        Task UndeleteAsync(T instance);
    }

    internal sealed class MobileServiceTable<T> : IMobileServiceTable<T>
    {
        private readonly MobileServiceClient _client;

        internal MobileServiceTable(MobileServiceClient client)
        {
            _client = client;
        }

        private string Path(string id)
        {
            return "tables/" + typeof(T).Name + "/" + Uri.EscapeDataString(id);
        }

        public async Task<T> LookupAsync(object id)
        {
            var text = Convert.ToString(id, System.Globalization.CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentNullException(nameof(id));
            }

            var result = await _client.SendAsync(HttpMethod.Get, Path(text), null, null, null);
            return result == null ? default(T) : result.ToObject<T>();
        }

        public async Task UndeleteAsync(T instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            var item = JObject.FromObject(instance);
            var id = item["id"]?.ToString();
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("The item has no id.", nameof(instance));
            }

            var version = item["version"]?.Type == JTokenType.String ? item["version"].ToString() : null;
            var result = await _client.SendAsync(HttpMethod.Post, Path(id), null, null, version) as JObject;
            if (result != null)
            {
                Newtonsoft.Json.JsonConvert.PopulateObject(result.ToString(), instance);
            }
        }
    }
}
