/*
 * Downloads a blob by URL for a map type, either into memory as bytes or onto disk as a named
 * file.
 */
namespace OMN3Core.Interfaces
{
    using OMN2.Grids.GPs;
    using OMN3Core.DataObject;
    using OMN3Core.Maps;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IDownloadServiceNew
    {
        Task<byte[]> GetBlobAsBytesAsync(string blobUrl, int mapTypeId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Reports success as a bool; progress defaults to null, and the token defaults to
        /// CancellationToken.None, which never cancels unless a token is passed.
        /// </summary>
        Task<bool> GetBlobAsFileAsync(string blobUrl, string fileName, int mapTypeId, bool forceDownload, FileDownloadProgress fileDownloadProgress = null, CancellationToken cancellationToken = default);
    }
}
