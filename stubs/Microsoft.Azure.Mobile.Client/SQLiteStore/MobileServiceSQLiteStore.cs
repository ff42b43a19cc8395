// Stand-in for Azure Mobile Apps' MobileServiceSQLiteStore: the local store of the offline sync
// tables, a SQLite file at the given path. Each defined type gets a table named as the class, with
// one column per property (as sqlite-net maps it, "Id" the key), so the app's own sqlite-net reads
// of the same file see the rows. The queue of pending operations and the pull points live in the
// tables "__operations" and "__config".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    public class MobileServiceSQLiteStore : IMobileServiceLocalStore
    {
        private readonly object _gate = new object();
        private readonly Dictionary<string, Type> _tables = new Dictionary<string, Type>();
        private SQLiteConnection _connection;

        public MobileServiceSQLiteStore(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            FileName = fileName;
        }

        internal string FileName { get; }

        /// <summary>Declares a table; call before the sync context is initialized with this store.</summary>
        public void DefineTable<T>()
        {
            lock (_gate)
            {
                if (_connection != null)
                {
                    throw new InvalidOperationException("Tables must be defined before the store is initialized.");
                }

                _tables[typeof(T).Name] = typeof(T);
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                _connection?.Close();
                _connection?.Dispose();
                _connection = null;
            }
        }

        internal void Open()
        {
            lock (_gate)
            {
                if (_connection != null)
                {
                    return;
                }

                var folder = Path.GetDirectoryName(Path.GetFullPath(FileName));
                Directory.CreateDirectory(folder);
                var connection = new SQLiteConnection(FileName,
                    SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true);
                foreach (var type in _tables.Values)
                {
                    // Columns follow sqlite-net's mapping of the class here, while the library's
                    // store names its columns after the item's JSON properties.
                    connection.CreateTable(type, CreateFlags.ImplicitPK);
                }

                connection.CreateTable<OperationRow>();
                connection.CreateTable<ConfigRow>();
                _connection = connection;
            }
        }

        internal Type TypeOf(string tableName)
        {
            Type type;
            if (!_tables.TryGetValue(tableName, out type))
            {
                throw new InvalidOperationException($"Table '{tableName}' is not defined in the local store.");
            }

            return type;
        }

        internal void RunInTransaction(Action action)
        {
            lock (_gate)
            {
                var connection = Connection;
                if (connection.IsInTransaction)
                {
                    action();
                }
                else
                {
                    connection.RunInTransaction(action);
                }
            }
        }

        internal List<object> Read(Type type)
        {
            lock (_gate)
            {
                var map = Mapping(type);
                return Connection.Query(map, "select * from \"" + map.TableName + "\"");
            }
        }

        internal object Find(Type type, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            lock (_gate)
            {
                return Connection.Find(id, Mapping(type));
            }
        }

        internal void Upsert(object item)
        {
            lock (_gate)
            {
                Mapping(item.GetType());
                Connection.InsertOrReplace(item, item.GetType());
            }
        }

        internal void Delete(Type type, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            lock (_gate)
            {
                Connection.Delete(id, Mapping(type));
            }
        }

        internal void DeleteAll(Type type)
        {
            lock (_gate)
            {
                Connection.DeleteAll(Mapping(type));
            }
        }

        internal List<OperationRow> GetOperations()
        {
            lock (_gate)
            {
                return Connection.Table<OperationRow>().OrderBy(o => o.Sequence).ToList();
            }
        }

        internal bool HasOperations(string tableName)
        {
            lock (_gate)
            {
                return Connection.Table<OperationRow>().Where(o => o.TableName == tableName).Count() > 0;
            }
        }

        /// <summary>
        /// Queues an operation, folding it into one already queued for the same row: an insert
        /// then updates stays an insert, an insert then a delete cancels out, an update then a
        /// delete becomes the delete, a delete then an insert becomes an update.
        /// </summary>
        internal void Enqueue(string tableName, string itemId, MobileServiceTableOperationKind kind, JObject item)
        {
            lock (_gate)
            {
                var json = item.ToString(Formatting.None);
                var queued = Connection.Table<OperationRow>()
                    .Where(o => o.TableName == tableName && o.ItemId == itemId).FirstOrDefault();
                if (queued == null)
                {
                    Connection.Insert(new OperationRow { TableName = tableName, ItemId = itemId, Kind = (int)kind, Item = json });
                    return;
                }

                var before = (MobileServiceTableOperationKind)queued.Kind;
                if (before == MobileServiceTableOperationKind.Insert && kind == MobileServiceTableOperationKind.Delete)
                {
                    Connection.Delete<OperationRow>(queued.Sequence);
                    return;
                }

                if (kind == MobileServiceTableOperationKind.Insert && before != MobileServiceTableOperationKind.Delete)
                {
                    throw new InvalidOperationException($"An operation on item '{itemId}' of table '{tableName}' is already queued.");
                }

                // Once a delete is queued, a later update or insert becomes an update here and a
                // second delete stays a delete; the library throws for any operation on an item
                // whose delete is queued.
                if (before == MobileServiceTableOperationKind.Insert)
                {
                    kind = MobileServiceTableOperationKind.Insert;
                }
                else if (kind != MobileServiceTableOperationKind.Delete)
                {
                    kind = MobileServiceTableOperationKind.Update;
                }

                queued.Kind = (int)kind;
                queued.Item = json;
                Connection.Update(queued);
            }
        }

        internal void RemoveOperation(long sequence)
        {
            lock (_gate)
            {
                Connection.Delete<OperationRow>(sequence);
            }
        }

        internal void RemoveOperations(string tableName)
        {
            lock (_gate)
            {
                Connection.Execute("delete from \"__operations\" where \"TableName\" = ?", tableName);
            }
        }

        internal string GetConfig(string key)
        {
            lock (_gate)
            {
                return Connection.Find<ConfigRow>(key)?.Value;
            }
        }

        internal void SetConfig(string key, string value)
        {
            lock (_gate)
            {
                Connection.InsertOrReplace(new ConfigRow { Key = key, Value = value });
            }
        }

        /// <summary>Removes every setting whose key starts with the prefix.</summary>
        internal void RemoveConfig(string keyPrefix)
        {
            lock (_gate)
            {
                Connection.Execute("delete from \"__config\" where substr(\"Key\", 1, ?) = ?", keyPrefix.Length, keyPrefix);
            }
        }

        private SQLiteConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    throw new InvalidOperationException("The local store is not open.");
                }

                return _connection;
            }
        }

        private TableMapping Mapping(Type type)
        {
            if (!_tables.ContainsKey(type.Name) || _tables[type.Name] != type)
            {
                throw new InvalidOperationException($"Table '{type.Name}' is not defined in the local store.");
            }

            return Connection.GetMapping(type, CreateFlags.ImplicitPK);
        }

        [Table("__operations")]
        internal class OperationRow
        {
            [PrimaryKey, AutoIncrement]
            public long Sequence { get; set; }

            public string TableName { get; set; }

            public string ItemId { get; set; }

            public int Kind { get; set; }

            public string Item { get; set; }
        }

        [Table("__config")]
        internal class ConfigRow
        {
            [PrimaryKey]
            public string Key { get; set; }

            public string Value { get; set; }
        }
    }
}
