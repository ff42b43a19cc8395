// Stand-in for Azure Mobile Apps' sync context: holds the local store and the sync handler, and
// pushes the queue of pending operations to the server.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    internal sealed class MobileServiceSyncContext : IMobileServiceSyncContext
    {
        private readonly MobileServiceClient _client;
        private MobileServiceSQLiteStore _store;
        private IMobileServiceSyncHandler _handler;

        internal MobileServiceSyncContext(MobileServiceClient client)
        {
            _client = client;
        }

        public bool IsInitialized => _store != null;

        internal MobileServiceClient Client => _client;

        internal MobileServiceSQLiteStore Store
        {
            get
            {
                if (_store == null)
                {
                    throw new InvalidOperationException("SyncContext is not yet initialized.");
                }

                return _store;
            }
        }

        public Task InitializeAsync(IMobileServiceLocalStore store, IMobileServiceSyncHandler handler)
        {
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }

            var sqliteStore = store as MobileServiceSQLiteStore;
            if (sqliteStore == null)
            {
                throw new ArgumentException("Only MobileServiceSQLiteStore is supported.", nameof(store));
            }

            if (IsInitialized)
            {
                throw new InvalidOperationException("SyncContext is already initialized.");
            }

            sqliteStore.Open();
            // A null handler throws in this stub, while the library falls back to its default sync
            // handler.
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
            _store = sqliteStore;
            return Task.CompletedTask;
        }

        public async Task PushAsync()
        {
            var store = Store;
            var errors = new List<MobileServiceTableOperationError>();
            var status = MobileServicePushStatus.Complete;
            Exception networkError = null;

            foreach (var pending in store.GetOperations())
            {
                var itemType = store.TypeOf(pending.TableName);
                var kind = (MobileServiceTableOperationKind)pending.Kind;
                JObject item = null;
                if (kind != MobileServiceTableOperationKind.Delete)
                {
                    var local = store.Find(itemType, pending.ItemId);
                    item = local == null ? null : JObject.FromObject(local);
                }

                item = item ?? JObject.Parse(pending.Item);
                if (kind == MobileServiceTableOperationKind.Delete)
                {
                    // The row goes out marked as the server marks a soft-deleted row.
                    item["deleted"] = true;
                }

                var operation = new MobileServiceTableOperation(kind, new MobileServiceTable(_client, pending.TableName), item);

                try
                {
                    var result = await _handler.ExecuteTableOperationAsync(operation);
                    store.RunInTransaction(() =>
                    {
                        store.RemoveOperation(pending.Sequence);
                        if (kind != MobileServiceTableOperationKind.Delete && result != null)
                        {
                            store.Upsert(result.ToObject(itemType));
                        }
                    });
                }
                catch (MobileServiceInvalidOperationException ex)
                {
                    // A 401 reply is kept as one more failed operation here, while the library
                    // stops the push with CancelledByAuthenticationError.
                    var code = ex.Response?.StatusCode;
                    var serverItem = code == HttpStatusCode.Conflict || code == HttpStatusCode.PreconditionFailed
                        ? ex.Value as JObject
                        : null;
                    errors.Add(new MobileServiceTableOperationError(this, pending.Sequence, itemType, kind,
                        pending.TableName, item, code, serverItem));
                }
                catch (HttpRequestException ex)
                {
                    status = MobileServicePushStatus.CancelledByNetworkError;
                    networkError = ex;
                    break;
                }
            }

            var pushResult = new MobileServicePushCompletionResult(errors, status);
            await _handler.OnPushCompleteAsync(pushResult);
            if (status != MobileServicePushStatus.Complete || errors.Count > 0)
            {
                throw new MobileServicePushFailedException(pushResult, networkError);
            }
        }

        /// <summary>Closes the store file; the context must be initialized again before use.</summary>
        internal void Close()
        {
            _store?.Dispose();
            _store = null;
            _handler = null;
        }
    }
}
