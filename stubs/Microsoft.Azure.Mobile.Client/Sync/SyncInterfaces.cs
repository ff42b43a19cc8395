// Stand-in for Azure Mobile Apps' offline sync interfaces (Microsoft.WindowsAzure.MobileServices.Sync):
// the sync context, the sync table, the sync handler, a queued table operation and the local store.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public interface IMobileServiceSyncContext
    {
        bool IsInitialized { get; }

        /// <summary>Opens the store (creating its tables) and keeps the handler for pushes.</summary>
        Task InitializeAsync(IMobileServiceLocalStore store, IMobileServiceSyncHandler handler);

        /// <summary>
        /// Sends every pending insert, update and delete, oldest first, through the handler.
        /// Throws MobileServicePushFailedException when any failed; those stay pending.
        /// </summary>
        Task PushAsync();
    }

    public interface IMobileServiceSyncTable<T>
    {
        IMobileServiceTableQuery<T> CreateQuery();

        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        Task<List<T>> ToListAsync();

        Task<MobileServiceCollection<T, T>> ToCollectionAsync();

        /// <summary>Stores a new row locally (an empty id gets a new GUID) and queues its insert.</summary>
        Task InsertAsync(T instance);

        Task UpdateAsync(T instance);

        Task DeleteAsync(T instance);

        /// <summary>
        /// Pushes first when this table has pending operations, then reads the server's rows and
        /// keeps locally those that the query selects (removing the ones the server has deleted).
        /// A non-null queryId makes the pull incremental: only rows updated since that query's
        /// last pull are taken.
        /// </summary>
        Task PullAsync(string queryId, IMobileServiceTableQuery<T> query);

        /// <summary>
        /// Empties the local table and forgets its incremental pull points. Pending operations
        /// make it throw, unless force, which discards them.
        /// </summary>
        Task PurgeAsync(bool force = false);
    }

    public interface IMobileServiceSyncHandler
    {
        Task OnPushCompleteAsync(MobileServicePushCompletionResult result);

        /// <summary>Sends one queued operation to the server and returns the server's row.</summary>
        Task<JObject> ExecuteTableOperationAsync(IMobileServiceTableOperation operation);
    }

    public interface IMobileServiceTableOperation
    {
        /// <summary>The server table the operation belongs to.</summary>
        IMobileServiceTable Table { get; }

        /// <summary>
        /// The row as JSON: the current local row for an insert or update, the removed row with
        /// "deleted": true for a delete.
        /// </summary>
        JObject Item { get; }

        /// <summary>Sends the operation to the server as its kind asks and returns the server's row.</summary>
        Task<JObject> ExecuteAsync();
    }

    public interface IMobileServiceLocalStore : IDisposable
    {
    }

    public enum MobileServiceTableOperationKind
    {
        Insert,
        Update,
        Delete
    }

    internal sealed class MobileServiceTableOperation : IMobileServiceTableOperation
    {
        internal MobileServiceTableOperation(MobileServiceTableOperationKind kind, IMobileServiceTable table, JObject item)
        {
            Kind = kind;
            Table = table;
            Item = item;
        }

        internal MobileServiceTableOperationKind Kind { get; }

        public IMobileServiceTable Table { get; }

        public JObject Item { get; }

        public async Task<JObject> ExecuteAsync()
        {
            var table = (MobileServiceTable)Table;
            switch (Kind)
            {
                case MobileServiceTableOperationKind.Insert:
                    return await table.InsertAsync(Item) as JObject;
                case MobileServiceTableOperationKind.Delete:
                    return await table.DeleteAsync(Item) as JObject;
                default:
                    return await table.UpdateAsync(Item) as JObject;
            }
        }
    }
}
