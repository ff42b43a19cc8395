using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json.Linq;
using OMN3Core.DataObject;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3Core.Services.Utils
{
    /// <summary>
    /// Implements the default IMobileServiceActualSyncHandler.
    /// developer.xamarin.com/recipes/cross-platform/xforms/azure-table/?q=sync
    /// </summary>
    internal class SyncHandler : IMobileServiceSyncHandler
    {
        /// <summary>
        /// Called when push completes for a table. Nothing is being done here. (This is just an example
        /// of what can be done with this method.)
        /// </summary>
        /// <param name="result">
        /// Specifies result of push operation.
        /// </param>
        /// <returns>
        /// A Task that completes when the push result handling is complete.
        /// </returns>
        public Task OnPushCompleteAsync(MobileServicePushCompletionResult result)
        {
            // Nothing to do after a push, so an already completed task is returned.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Core updates happen here.
        /// </summary>
        /// <param name="operation">
        /// The <see cref="IMobileServiceTableOperation"/> to be executed..
        /// </param>
        /// <returns>
        /// Task object for the respective action.
        /// </returns>
        public async Task<JObject> ExecuteTableOperationAsync(IMobileServiceTableOperation operation)
        {
            // The operation is executed according to its kind and the server response is
            // returned as a JObject.
            return await operation.ExecuteAsync();
        }
    }
}
