// Stand-in for Azure Mobile Apps' untyped IMobileServiceTable: the server side of a table, reached
// over HTTP at "tables/{name}".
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

        /// <summary>GET tables/{name} with soft-deleted rows included: every row the caller may see.</summary>
        internal async Task<JArray> ReadAllAsync()
        {
            var result = await _client.SendAsync(HttpMethod.Get, "tables/" + TableName + "?__includeDeleted=true", null, null, null);
            return result as JArray ?? new JArray();
        }
    }
}
