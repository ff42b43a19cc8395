// Stand-in for Realm: the store behind one database path (in memory, saved to that file as JSON).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Realms.Weaving;

namespace Realms
{
    /// <summary>
    /// Objects of one database path, per class. Committed tables are what readers see; a write
    /// transaction edits copies of the tables it touches and swaps them in on commit, then saves
    /// the whole store to the file and notifies the subscriptions of the tables that changed.
    /// </summary>
    internal sealed class RealmStore
    {
        static readonly Dictionary<string, RealmStore> Stores = new Dictionary<string, RealmStore>();
        static readonly ConcurrentDictionary<Type, PropertyInfo[]> Properties = new ConcurrentDictionary<Type, PropertyInfo[]>();
        static readonly ConcurrentDictionary<Type, IRealmObjectHelper> Helpers = new ConcurrentDictionary<Type, IRealmObjectHelper>();
        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
            WriteIndented = true
        };

        internal readonly object Sync = new object();
        readonly object _writeLock = new object();
        readonly string _path;
        readonly Dictionary<string, List<RealmObject>> _tables = new Dictionary<string, List<RealmObject>>();
        readonly Dictionary<string, JsonArray> _unread = new Dictionary<string, JsonArray>();
        readonly List<Subscription> _subscriptions = new List<Subscription>();
        readonly Dictionary<string, List<RealmObject>> _working = new Dictionary<string, List<RealmObject>>();
        readonly Dictionary<RealmObject, Dictionary<string, object>> _oldValues = new Dictionary<RealmObject, Dictionary<string, object>>();
        [ThreadStatic]
        static bool _loading;

        RealmStore(string path)
        {
            _path = path;
        }

        /// <summary>The store of this path; the first call in the process reads the file.</summary>
        internal static RealmStore Open(string path)
        {
            lock (Stores)
            {
                if (!Stores.TryGetValue(path, out var store))
                {
                    store = new RealmStore(path);
                    store.ReadFile();
                    Stores[path] = store;
                }
                return store;
            }
        }

        bool InWrite => Monitor.IsEntered(_writeLock);

        internal void BeginWrite()
        {
            if (InWrite)
            {
                throw new InvalidOperationException("The realm is already in a write transaction.");
            }
            Monitor.Enter(_writeLock);
        }

        internal void Commit()
        {
            var deliveries = new List<(Subscription, ChangeSet)>();
            try
            {
                lock (Sync)
                {
                    var changed = new Dictionary<string, ChangeSet>();
                    var keys = _working.Keys.Concat(_oldValues.Keys.Select(o => o.GetType().FullName)).Distinct().ToList();
                    foreach (var key in keys)
                    {
                        var before = _tables.TryGetValue(key, out var committed) ? committed : new List<RealmObject>();
                        var after = _working.TryGetValue(key, out var working) ? working : before;
                        var afterSet = new HashSet<RealmObject>(after);
                        var beforeSet = new HashSet<RealmObject>(before);
                        var changes = new ChangeSet(
                            Enumerable.Range(0, after.Count).Where(i => !beforeSet.Contains(after[i])).ToArray(),
                            Enumerable.Range(0, before.Count).Where(i => !afterSet.Contains(before[i])).ToArray(),
                            Enumerable.Range(0, before.Count).Where(i => afterSet.Contains(before[i]) && _oldValues.ContainsKey(before[i])).ToArray());
                        foreach (var removed in before.Where(o => !afterSet.Contains(o)))
                        {
                            removed.Store = null;
                        }
                        _tables[key] = after;
                        if (changes.InsertedIndices.Length + changes.DeletedIndices.Length + changes.ModifiedIndices.Length > 0)
                        {
                            changed[key] = changes;
                        }
                    }
                    _working.Clear();
                    _oldValues.Clear();
                    if (changed.Count > 0)
                    {
                        WriteFile();
                    }
                    foreach (var subscription in _subscriptions)
                    {
                        if (changed.TryGetValue(subscription.Key, out var changes))
                        {
                            deliveries.Add((subscription, changes));
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(_writeLock);
            }
            foreach (var (subscription, changes) in deliveries)
            {
                subscription.Deliver(changes);
            }
        }

        internal void Rollback()
        {
            try
            {
                lock (Sync)
                {
                    foreach (var pair in _working)
                    {
                        var committed = _tables.TryGetValue(pair.Key, out var list) ? list : new List<RealmObject>();
                        foreach (var added in pair.Value.Except(committed))
                        {
                            added.Store = null;
                        }
                    }
                    foreach (var pair in _oldValues)
                    {
                        pair.Key.RestoreValues(pair.Value);
                    }
                    _working.Clear();
                    _oldValues.Clear();
                }
            }
            finally
            {
                Monitor.Exit(_writeLock);
            }
        }

        /// <summary>Called before a managed object's value changes: only inside a write transaction.</summary>
        internal void BeforeChange(RealmObject obj)
        {
            if (_loading)
            {
                return;
            }
            if (!InWrite)
            {
                // Changing a managed object outside a write fails here with
                // InvalidOperationException, while Realm throws RealmInvalidTransactionException.
                throw new InvalidOperationException("Managed objects can only be changed inside a write transaction.");
            }
            lock (Sync)
            {
                if (!_oldValues.ContainsKey(obj))
                {
                    _oldValues[obj] = obj.CopyValues();
                }
            }
        }

        /// <summary>A copy of the rows of a class as this thread sees them.</summary>
        internal List<RealmObject> Read(Type type)
        {
            lock (Sync)
            {
                if (InWrite && _working.TryGetValue(type.FullName, out var working))
                {
                    return working.ToList();
                }
                return Committed(type).ToList();
            }
        }

        internal void Add(RealmObject obj, bool update)
        {
            if (obj.Store == this)
            {
                return;
            }
            if (obj.Store != null)
            {
                throw new InvalidOperationException("The object is already managed by another realm.");
            }
            var type = obj.GetType();
            var table = Edit(type);
            var helper = HelperOf(type);
            if (TryGetKey(obj, out var key))
            {
                RealmObject existing;
                lock (Sync)
                {
                    existing = table.FirstOrDefault(o => TryGetKey(o, out var k) && Equals(k, key));
                }
                if (existing != null)
                {
                    if (!update)
                    {
                        // A duplicate primary key fails here with InvalidOperationException, while
                        // Realm throws RealmDuplicatePrimaryKeyValueException.
                        throw new InvalidOperationException($"An object of {type.Name} with primary key {key} already exists.");
                    }
                    // The row keeps its identity and takes the new values.
                    BeforeChange(existing);
                    foreach (var property in PropertiesOf(type))
                    {
                        property.SetValue(existing, property.GetValue(obj));
                    }
                    return;
                }
            }
            obj.Store = this;
            lock (Sync)
            {
                table.Add(obj);
            }
            helper?.CopyToRealm(obj, update, true);
        }

        internal void RemoveAll(Type type)
        {
            var table = Edit(type);
            lock (Sync)
            {
                table.Clear();
            }
        }

        internal RealmObject Find(Type type, object primaryKey)
        {
            var key = Normalize(primaryKey);
            // For a class without a primary key, TryGetKey is false for every row, so this stub
            // returns null, while Realm's Find throws.
            return Read(type).FirstOrDefault(o => TryGetKey(o, out var k) && Equals(k, key));
        }

        internal Subscription Subscribe(Type type, Realm realm, Action<ChangeSet> deliver)
        {
            var subscription = new Subscription(this, type.FullName, realm, deliver);
            lock (Sync)
            {
                _subscriptions.Add(subscription);
            }
            return subscription;
        }

        internal void Unsubscribe(Subscription subscription)
        {
            lock (Sync)
            {
                _subscriptions.Remove(subscription);
            }
        }

        internal void UnsubscribeAll(Realm realm)
        {
            lock (Sync)
            {
                _subscriptions.RemoveAll(s => s.Realm == realm);
            }
        }

        List<RealmObject> Edit(Type type)
        {
            if (!InWrite)
            {
                // Adding or removing outside a write fails here with InvalidOperationException,
                // while Realm throws RealmInvalidTransactionException.
                throw new InvalidOperationException("Changing a realm requires a write transaction (Realm.Write).");
            }
            lock (Sync)
            {
                if (!_working.TryGetValue(type.FullName, out var working))
                {
                    working = Committed(type).ToList();
                    _working[type.FullName] = working;
                }
                return working;
            }
        }

        /// <summary>The committed rows of a class; rows read from the file become objects on first use.</summary>
        List<RealmObject> Committed(Type type)
        {
            if (_tables.TryGetValue(type.FullName, out var table))
            {
                return table;
            }
            table = new List<RealmObject>();
            if (_unread.Remove(type.FullName, out var rows))
            {
                _loading = true;
                try
                {
                    var properties = PropertiesOf(type);
                    foreach (var row in rows.OfType<JsonObject>())
                    {
                        var obj = (RealmObject)Activator.CreateInstance(type, true);
                        obj.Store = this;
                        foreach (var property in properties)
                        {
                            if (row.TryGetPropertyValue(property.Name, out var node))
                            {
                                property.SetValue(obj, node.Deserialize(property.PropertyType, JsonOptions));
                            }
                        }
                        table.Add(obj);
                    }
                }
                finally
                {
                    _loading = false;
                }
            }
            _tables[type.FullName] = table;
            return table;
        }

        void ReadFile()
        {
            if (!File.Exists(_path))
            {
                return;
            }
            if (JsonNode.Parse(File.ReadAllText(_path)) is JsonObject root)
            {
                foreach (var pair in root)
                {
                    if (pair.Value is JsonArray rows)
                    {
                        _unread[pair.Key] = rows;
                    }
                }
            }
        }

        void WriteFile()
        {
            var root = new JsonObject();
            foreach (var pair in _unread)
            {
                root[pair.Key] = pair.Value.DeepClone();
            }
            foreach (var pair in _tables)
            {
                var rows = new JsonArray();
                foreach (var obj in pair.Value)
                {
                    var row = new JsonObject();
                    foreach (var property in PropertiesOf(obj.GetType()))
                    {
                        row[property.Name] = JsonSerializer.SerializeToNode(property.GetValue(obj), property.PropertyType, JsonOptions);
                    }
                    rows.Add(row);
                }
                root[pair.Key] = rows;
            }
            var directory = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            var temp = _path + ".tmp";
            File.WriteAllText(temp, root.ToJsonString(JsonOptions));
            File.Move(temp, _path, true);
        }

        /// <summary>The stored properties: public, readable and writable, declared below RealmObject.</summary>
        static PropertyInfo[] PropertiesOf(Type type)
        {
            return Properties.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                    && p.DeclaringType != typeof(RealmObject) && typeof(RealmObject).IsAssignableFrom(p.DeclaringType))
                .ToArray());
        }

        static IRealmObjectHelper HelperOf(Type type)
        {
            return Helpers.GetOrAdd(type, t =>
            {
                var woven = t.GetCustomAttribute<WovenAttribute>();
                return woven == null ? null : (IRealmObjectHelper)Activator.CreateInstance(woven.HelperType, true);
            });
        }

        static bool TryGetKey(RealmObject obj, out object key)
        {
            var type = obj.GetType();
            var helper = HelperOf(type);
            if (helper != null)
            {
                var found = helper.TryGetPrimaryKeyValue(obj, out var value);
                key = Normalize(value);
                return found;
            }
            var property = PropertiesOf(type).FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute)));
            key = property == null ? null : Normalize(property.GetValue(obj));
            return property != null;
        }

        static object Normalize(object value)
        {
            switch (value)
            {
                case null:
                case string _:
                    return value;
                case byte _:
                case short _:
                case int _:
                case long _:
                case char _:
                    return Convert.ToInt64(value);
                default:
                    return value;
            }
        }

        /// <summary>A notification callback; it is called on the subscriber's synchronization context if it had one.</summary>
        internal sealed class Subscription : IDisposable
        {
            readonly RealmStore _store;
            readonly Action<ChangeSet> _deliver;
            readonly SynchronizationContext _context = SynchronizationContext.Current;
            volatile bool _disposed;

            internal Subscription(RealmStore store, string key, Realm realm, Action<ChangeSet> deliver)
            {
                _store = store;
                Key = key;
                Realm = realm;
                _deliver = deliver;
            }

            internal string Key { get; }

            internal Realm Realm { get; }

            internal void Deliver(ChangeSet changes)
            {
                void Call(object state)
                {
                    if (!_disposed)
                    {
                        _deliver(changes);
                    }
                }
                if (_context != null)
                {
                    _context.Post(Call, null);
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(Call);
                }
            }

            public void Dispose()
            {
                _disposed = true;
                _store.Unsubscribe(this);
            }
        }
    }
}
