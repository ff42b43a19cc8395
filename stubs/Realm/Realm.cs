// Stand-in for Realm: the Realm instance (open, query, write, close).
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Realms
{
    /// <summary>
    /// An open database. Every instance of one path shares that path's store; changes are made in
    /// Write, which commits them, saves the file and notifies subscribers.
    /// </summary>
    public sealed class Realm : IDisposable
    {
        readonly RealmStore _store;
        bool _closed;

        Realm(RealmConfiguration config)
        {
            _store = RealmStore.Open(config.DatabasePath);
        }

        public static Realm GetInstance(RealmConfiguration config)
        {
            return new Realm(config ?? new RealmConfiguration());
        }

        public static Task<Realm> GetInstanceAsync(RealmConfiguration config)
        {
            return Task.FromResult(GetInstance(config));
        }

        public IQueryable<T> All<T>() where T : RealmObject
        {
            return new RealmResults<T>(this);
        }

        public T Find<T>(long? primaryKey) where T : RealmObject
        {
            return (T)Store.Find(typeof(T), primaryKey);
        }

        public void Add<T>(T obj, bool update = false) where T : RealmObject
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            Store.Add(obj, update);
        }

        public void RemoveAll<T>() where T : RealmObject
        {
            Store.RemoveAll(typeof(T));
        }

        /// <summary>Runs action in a write transaction: committed if it returns, rolled back if it throws.</summary>
        public void Write(Action action)
        {
            var store = Store;
            store.BeginWrite();
            try
            {
                action();
            }
            catch
            {
                store.Rollback();
                throw;
            }
            store.Commit();
        }

        public void Dispose()
        {
            if (!_closed)
            {
                _closed = true;
                _store.UnsubscribeAll(this);
            }
        }

        internal RealmStore Store
        {
            get
            {
                if (_closed)
                {
                    throw new ObjectDisposedException(nameof(Realm), "The realm has been closed.");
                }
                return _store;
            }
        }
    }
}
