// Stand-in for Azure Mobile Apps' push outcome types: MobileServicePushFailedException, the
// completion result it carries and one error per failed operation, which the app settles with
// CancelAndUpdateItemAsync or CancelAndDiscardItemAsync.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    internal enum MobileServicePushStatus
    {
        Complete,
        CancelledByNetworkError
    }

    public class MobileServicePushCompletionResult
    {
        internal MobileServicePushCompletionResult(IList<MobileServiceTableOperationError> errors, MobileServicePushStatus status)
        {
            Errors = new ReadOnlyCollection<MobileServiceTableOperationError>(errors);
            Status = status;
        }

        public ReadOnlyCollection<MobileServiceTableOperationError> Errors { get; }

        internal MobileServicePushStatus Status { get; }
    }

    public class MobileServicePushFailedException : InvalidOperationException
    {
        internal MobileServicePushFailedException(MobileServicePushCompletionResult pushResult, Exception innerException)
            : base(Describe(pushResult), innerException)
        {
            PushResult = pushResult;
        }

        public MobileServicePushCompletionResult PushResult { get; }

        private static string Describe(MobileServicePushCompletionResult result)
        {
            return result.Status == MobileServicePushStatus.CancelledByNetworkError
                ? "Push was cancelled by a network error."
                : $"Push failed for {result.Errors.Count} operation(s). See PushResult.Errors.";
        }
    }

    public class MobileServiceTableOperationError
    {
        private readonly MobileServiceSyncContext _context;
        private readonly long _sequence;
        private readonly Type _itemType;

        internal MobileServiceTableOperationError(MobileServiceSyncContext context, long sequence, Type itemType,
            MobileServiceTableOperationKind kind, string tableName, JObject item, HttpStatusCode? status, JObject result)
        {
            _context = context;
            _sequence = sequence;
            _itemType = itemType;
            OperationKind = kind;
            TableName = tableName;
            Item = item;
            Status = status;
            Result = result;
        }

        public MobileServiceTableOperationKind OperationKind { get; }

        internal string TableName { get; }

        internal JObject Item { get; }

        internal HttpStatusCode? Status { get; }

        /// <summary>The server's copy of the row, when the server sent one back (409, 412).</summary>
        public JObject Result { get; }

        /// <summary>Drops the pending operation and stores the given row locally instead.</summary>
        public Task CancelAndUpdateItemAsync(JObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var store = _context.Store;
            store.RunInTransaction(() =>
            {
                store.RemoveOperation(_sequence);
                store.Upsert(item.ToObject(_itemType));
            });
            return Task.CompletedTask;
        }

        /// <summary>Drops the pending operation and removes the row from the local store.</summary>
        public Task CancelAndDiscardItemAsync()
        {
            var store = _context.Store;
            store.RunInTransaction(() =>
            {
                store.RemoveOperation(_sequence);
                store.Delete(_itemType, Item["id"]?.ToString());
            });
            return Task.CompletedTask;
        }
    }
}
