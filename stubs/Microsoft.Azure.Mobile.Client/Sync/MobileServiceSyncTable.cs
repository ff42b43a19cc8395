// Stand-in for Azure Mobile Apps' sync table: reads and writes rows of one table in the local
// store, queues the writes for the next push, and pulls the server's rows into the store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    internal sealed class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>
    {
        private readonly MobileServiceSyncContext _context;

        internal MobileServiceSyncTable(MobileServiceSyncContext context)
        {
            _context = context;
        }

        internal string TableName => typeof(T).Name;

        public IMobileServiceTableQuery<T> CreateQuery()
        {
            return new MobileServiceTableQuery<T, T>(this, rows => rows);
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            return CreateQuery().Where(predicate);
        }

        public Task<List<T>> ToListAsync()
        {
            return CreateQuery().ToListAsync();
        }

        public Task<MobileServiceCollection<T, T>> ToCollectionAsync()
        {
            return CreateQuery().ToCollectionAsync();
        }

        internal Task<List<T>> ReadLocalAsync()
        {
            return Task.FromResult(_context.Store.Read(typeof(T)).Cast<T>().ToList());
        }

        public Task InsertAsync(T instance)
        {
            var store = _context.Store;
            var item = ToJson(instance, true);
            var id = item["id"].ToString();
            store.RunInTransaction(() =>
            {
                if (store.Find(typeof(T), id) != null)
                {
                    throw new InvalidOperationException($"Table '{TableName}' already has an item with id '{id}'.");
                }

                store.Upsert(instance);
                store.Enqueue(TableName, id, MobileServiceTableOperationKind.Insert, item);
            });
            return Task.CompletedTask;
        }

        public Task UpdateAsync(T instance)
        {
            var store = _context.Store;
            var item = ToJson(instance, false);
            store.RunInTransaction(() =>
            {
                store.Upsert(instance);
                store.Enqueue(TableName, item["id"].ToString(), MobileServiceTableOperationKind.Update, item);
            });
            return Task.CompletedTask;
        }

        public Task DeleteAsync(T instance)
        {
            var store = _context.Store;
            var item = ToJson(instance, false);
            var id = item["id"].ToString();
            store.RunInTransaction(() =>
            {
                store.Delete(typeof(T), id);
                store.Enqueue(TableName, id, MobileServiceTableOperationKind.Delete, item);
            });
            return Task.CompletedTask;
        }

        public async Task PullAsync(string queryId, IMobileServiceTableQuery<T> query)
        {
            var tableQuery = query as MobileServiceTableQuery<T, T>;
            if (tableQuery == null || tableQuery.Table.TableName != TableName)
            {
                throw new ArgumentException("The query must come from this table.", nameof(query));
            }

            var store = _context.Store;
            if (store.HasOperations(TableName))
            {
                await _context.PushAsync();
            }

            var rows = await new MobileServiceTable(_context.Client, TableName).ReadAllAsync();

            var tokenKey = queryId == null ? null : "deltaToken|" + TableName + "|" + queryId;
            var since = tokenKey == null ? null : ParseTime(store.GetConfig(tokenKey));
            var candidates = new List<KeyValuePair<JObject, T>>();
            foreach (var row in rows.OfType<JObject>())
            {
                var updated = ParseTime(row["updatedAt"]?.ToString());
                // Rows stamped exactly at the saved point are skipped here, while the library asks
                // the server for updatedAt greater than or equal to it.
                if (since != null && updated != null && updated <= since)
                {
                    continue;
                }

                candidates.Add(new KeyValuePair<JObject, T>(row, row.ToObject<T>()));
            }

            // The query is applied here on the client to the fetched rows, while the library sends
            // it to the server as an OData filter.
            var selected = new HashSet<object>(tableQuery.Apply(candidates.Select(c => c.Value)).Cast<object>(),
                ReferenceEqualityComparer.Instance);
            DateTimeOffset? newest = since;
            store.RunInTransaction(() =>
            {
                foreach (var candidate in candidates.Where(c => selected.Contains(c.Value)))
                {
                    if (candidate.Key["deleted"]?.Type == JTokenType.Boolean && (bool)candidate.Key["deleted"])
                    {
                        store.Delete(typeof(T), candidate.Key["id"]?.ToString());
                    }
                    else
                    {
                        store.Upsert(candidate.Value);
                    }

                    var updated = ParseTime(candidate.Key["updatedAt"]?.ToString());
                    if (updated != null && (newest == null || updated > newest))
                    {
                        newest = updated;
                    }
                }

                if (tokenKey != null && newest != null)
                {
                    store.SetConfig(tokenKey, newest.Value.ToString("o", CultureInfo.InvariantCulture));
                }
            });
        }

        public Task PurgeAsync(bool force = false)
        {
            var store = _context.Store;
            store.RunInTransaction(() =>
            {
                if (store.HasOperations(TableName))
                {
                    if (!force)
                    {
                        throw new InvalidOperationException($"Table '{TableName}' cannot be purged: it has pending operations.");
                    }

                    store.RemoveOperations(TableName);
                }

                store.DeleteAll(typeof(T));
                store.RemoveConfig("deltaToken|" + TableName + "|");
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// The row as the server sees it. On insert an empty id is replaced by a new GUID, written
        /// back to the instance.
        /// </summary>
        private static JObject ToJson(T instance, bool assignId)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            var item = JObject.FromObject(instance);
            if (string.IsNullOrEmpty(item["id"]?.ToString()))
            {
                if (!assignId)
                {
                    throw new ArgumentException("The item has no id.", nameof(instance));
                }

                var idProperty = typeof(T).GetProperties().FirstOrDefault(p =>
                    string.Equals(p.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName ?? p.Name, "id",
                        StringComparison.OrdinalIgnoreCase) && p.CanWrite && p.PropertyType == typeof(string));
                if (idProperty == null)
                {
                    throw new ArgumentException($"{typeof(T).Name} has no string id property.", nameof(instance));
                }

                idProperty.SetValue(instance, Guid.NewGuid().ToString());
                item = JObject.FromObject(instance);
            }

            return item;
        }

        private static DateTimeOffset? ParseTime(string text)
        {
            DateTimeOffset value;
            return DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out value)
                ? value
                : (DateTimeOffset?)null;
        }
    }
}
