/*
 * Core contracts: load status values, a per-URL download progress callback, a start/stop action
 * service with message updates, and a review-prompt check with a usage count.
 */
using System.Threading.Tasks;

namespace OMN3Core.Interfaces
{
    public enum EnumStatus
    {
        Looking,
        NoAccess,
        White,
        Queued,
        Loading,
        DownLoading,
        NoInternet,
        StreamingDisabled,
        Loaded
    }

    public delegate Task FileDownloadProgress(string bloburl, float pct);

    public interface IActionService
    {
        Task Start();

        void Stop();

        Task Action();

        void UpdateMessage(string title, string text);

        /// <summary>
        /// force defaults to false, so callers that omit it get the normal check.
        /// </summary>
        void NothingQueuedOrDownloading(bool force = false);
    }

    public interface IAppReviewService
    {
        bool ShouldAskForReview();

        int AppUsageCount { get; set; }
    }
}
