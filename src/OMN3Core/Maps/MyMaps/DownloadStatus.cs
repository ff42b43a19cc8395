// Ignore Spelling: Verifying

namespace OMN3Core.Maps.MyMaps
{
    /// <summary>
    /// Values are implicit from 0, so NoAction is the default and inserting or reordering shifts
    /// every later number.
    /// </summary>
    public enum DownloadStatus
    {
        NoAction,
        Downloading,
        Updating,
        Verifying,
        Removing,
        PendingDownload,
        PendingUpdate,
        PendingVerify,
        PendingRemove,
        Cancelling
    }

    /// <summary>
    /// Downloadable is 0 and therefore the default value, not UnKnown.
    /// </summary>
    public enum MapStatus
    {
        Downloadable,
        Installed,
        Partial,
        UnKnown
    }
}
