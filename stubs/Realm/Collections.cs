// Stand-in for Realm: query results, change notifications and their change sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Realms
{
    public delegate void NotificationCallbackDelegate<in T>(IRealmCollection<T> sender, ChangeSet changes, Exception error);

    /// <summary>Live results: each read sees the rows as they are at that moment.</summary>
    public interface IRealmCollection<out T> : IReadOnlyList<T>
    {
    }

    /// <summary>What one commit changed in a class: indices in the new rows (inserted) and in the old rows (deleted, modified).</summary>
    public class ChangeSet
    {
        internal ChangeSet(int[] insertedIndices, int[] deletedIndices, int[] modifiedIndices)
        {
            InsertedIndices = insertedIndices;
            DeletedIndices = deletedIndices;
            ModifiedIndices = modifiedIndices;
        }

        public int[] InsertedIndices { get; }

        public int[] DeletedIndices { get; }

        public int[] ModifiedIndices { get; }
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// Calls callback once with no changes, then after every commit that changes the class, until the
        /// returned token or the realm is disposed.
        /// </summary>
        public static IDisposable SubscribeForNotifications<T>(this IQueryable<T> results, NotificationCallbackDelegate<T> callback) where T : RealmObject
        {
            if (!(results is RealmResults<T> realmResults))
            {
                throw new ArgumentException("Notifications are only available on the results of Realm.All.", nameof(results));
            }
            var subscription = realmResults.Realm.Store.Subscribe(typeof(T), realmResults.Realm, changes => callback(realmResults, changes, null));
            subscription.Deliver(null);
            return subscription;
        }
    }

    internal sealed class RealmResults<T> : IQueryable<T>, IRealmCollection<T> where T : RealmObject
    {
        readonly IQueryable<T> _query;

        internal RealmResults(Realm realm)
        {
            Realm = realm;
            _query = new EnumerableQuery<T>(new Rows(this));
        }

        internal Realm Realm { get; }

        public Type ElementType => typeof(T);

        public Expression Expression => _query.Expression;

        public IQueryProvider Provider => _query.Provider;

        public int Count => Snapshot().Count;

        public T this[int index] => Snapshot()[index];

        public IEnumerator<T> GetEnumerator() => Snapshot().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        List<T> Snapshot() => Realm.Store.Read(typeof(T)).Cast<T>().ToList();

        sealed class Rows : IEnumerable<T>
        {
            readonly RealmResults<T> _results;

            internal Rows(RealmResults<T> results)
            {
                _results = results;
            }

            public IEnumerator<T> GetEnumerator() => _results.Snapshot().GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
