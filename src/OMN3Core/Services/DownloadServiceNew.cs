/*
 * Downloads blobs from map-type-specific storage, either into memory or to a file on disk, and
 * falls back from a primary to a backup location when the first attempt yields nothing. The public
 * methods ask GetDownloadUrlAsync for a base URL, which picks a tile or file endpoint by
 * extension. They then pass that URL to a helper that joins it with the blob path and runs the
 * WebClient download under a Polly wait-and-retry policy. File downloads are wrapped in a lock
 * from ServiceSupport.FileAccessControl. A missing .vpng tile is answered with a cached blank
 * tile.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Flurl;
using Microsoft.Extensions.DependencyInjection;
using OMN3;
using OMN3.Download;
using OMN3Core.Interfaces;
using OMN3Core.Services;
using omn3Functions.Shared.Suppot.Utils;
using Polly;
using Polly.Retry;
using SkiaSharp;

namespace OMN3Core.Services;
public class DownloadServiceNew : IDownloadServiceNew
{
    #region Init        
    /// <summary>
    /// Cache for BlankTile; it stays null until the getter first builds it, and that array is then
    /// reused for every later tile 404.
    /// </summary>
    private byte[]? _blankTile;
    /// <summary>
    /// Resolved on first use in GetDownloadUrlAsync rather than injected through the constructor.
    /// </summary>
    private IMapTypeService? _mapTypeService;
    #endregion Init

    /// <summary>
    /// Builds once, then returns the same array each time: two ushort values of 1 followed by a
    /// 256x256 opaque white PNG.
    /// </summary>
    private byte[] BlankTile
    {
        get
        {
            try
            {
                if (_blankTile == null)
                {
                    byte[]? pngData;

                    using (var bitmap = new SKBitmap(256, 256, false))
                    {
                        using (var canvas = new SKCanvas(bitmap))
                        {
                            // Clear() with no colour resets the bitmap to transparent, and the
                            // full-size white rectangle below then covers it.
                            canvas.Clear();

                            var paint = new SKPaint
                            {
                                Color = new(255, 255, 255)
                            };

                            canvas.DrawRect(0, 0, bitmap.Width, bitmap.Height, paint);
                            canvas.Flush();

                            pngData = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray();
                        }
                    }

                    using (var memStream = new MemoryStream())
                    {
                        // Written twice ahead of the PNG. BinaryWriter stores each ushort as two
                        // little-endian bytes and the byte array with no length prefix, so the PNG
                        // starts at offset 4.
                        ushort tilesPerRow = 1;
                        using (var writer = new BinaryWriter(memStream))
                        {
                            writer.Seek(0, SeekOrigin.Begin);

                            writer.Write(tilesPerRow);
                            writer.Write(tilesPerRow);
                            writer.Write(pngData);
                            writer.Flush();

                            memStream.Seek(0, SeekOrigin.Begin);
                        }

                        // MemoryStream.ToArray still works here, although disposing the
                        // BinaryWriter has already closed memStream.
                        _blankTile = memStream.ToArray();
                    }
                }

                return _blankTile;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
    }

    #region Primary Interface

    /// <summary>
    /// Returns the blob bytes, or null when the blob is not found or when the backup attempt fails
    /// after cancellation. Any exception in the primary attempt (fast client, no retries) is only
    /// recorded as an event. A null result or a failure then moves on to the backup attempt, which
    /// uses the slow client with two retries 500 ms apart.
    /// </summary>
    public async Task<byte[]?> GetBlobAsBytesAsync(string blobUrl, int mapTypeId, CancellationToken cancellationToken)
    {
        #region Local Variable
        #endregion Local Variable

        try
        {
            byte[]? res = null;
            string url = "";

            try
            {
                url = await GetDownloadUrlAsync(mapTypeId, blobUrl);
                res = await GetWebClientBlobAsBytes(url, blobUrl, 0, 100, true, cancellationToken);
            }
            catch (Exception)
            {
                LoggingHelper.TrackEvent($"Failed download at first location {url}/{blobUrl}");
            }

            // res is also null after a primary 404 on a non-.vpng blob, so that case is tried
            // again at the backup location.
            if (res == null)
            {
                try
                {
                    url = await GetDownloadUrlAsync(mapTypeId, blobUrl, true);
                    res = await GetWebClientBlobAsBytes(url, blobUrl, 2, 500, false, cancellationToken);
                }
                catch (Exception ex)
                {
                    // Cancellation is reported as null rather than as an exception. Any other
                    // failure is logged with the backup URL and rethrown.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    throw LoggingHelper.LogException(ex, $"Failed download at second location {url}/{blobUrl}");
                }                
            }

            return res;
        }
        catch (Exception ex)
        {
            throw LoggingHelper.LogException(ex);
        }
    }

    /// <summary>
    /// The steps run in this order: the replace check, LockFile, the download attempts, and finally
    /// UnlockFile. UnlockFile runs only if the lock was taken and is told whether this call
    /// actually downloaded. Every exception, including a rethrown backup failure, is caught and
    /// becomes a false result.
    /// </summary>
    public async Task<bool> GetBlobAsFileAsync(string blobUrl, string fileName, int mapTypeId, bool forceDownload,
    FileDownloadProgress? fileDownloadProgress = null, CancellationToken cancellationToken = default)
    {
        #region Local Variables
        (bool success, bool downloaded) ret = (false, false);
        bool downloaded = false;
        #endregion Local Variables

        try
        {
            // File is missing or should be replaced, but is in use by another service instance
            if (forceDownload && !ServiceSupport.FileAccessControl.ReplacingFile(fileName))
            {
                return false;
            }

            // ret keeps its (false, false) default until this call succeeds, so the finally block
            // never releases a lock it did not take.
            ret = ServiceSupport.FileAccessControl.LockFile(fileName);

            if (!ret.success)
            {
                return false;
            }

            // File is in use, but has the correct date so we can stop here
            if (ret.downloaded)
            {
                return true;
            }

            var downloadFolder = Path.GetDirectoryName(fileName);

            // GetDirectoryName returns null for a root path, and in that case no download is
            // attempted.
            if (downloadFolder == null)
            {
                return false;
            }

            if (!Directory.Exists(downloadFolder))
            {
                Directory.CreateDirectory(downloadFolder);
            }

            // The primary attempt gets two retries 100 ms apart, and any exception is swallowed so
            // the backup still runs. A 404 returns false without an exception and also falls
            // through to the backup.
            try
            {
                string url = await GetDownloadUrlAsync(mapTypeId, blobUrl);
                downloaded = await GetWebClientBlobAsFile(url, blobUrl, fileName, fileDownloadProgress, 2, 100, cancellationToken);
            }
            catch (Exception)
            {
            }

            if (!downloaded)
            {
                try
                {
                    string url = await GetDownloadUrlAsync(mapTypeId, blobUrl, true);
                    downloaded = await GetWebClientBlobAsFile(url, blobUrl, fileName, fileDownloadProgress, 2, 500, cancellationToken);
                }
                catch (Exception ex)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    // This rethrow is caught by the outer catch below, so callers see false rather
                    // than an exception.
                    throw LoggingHelper.LogException(ex);
                }
            }
        }
        catch (Exception)
        {
            downloaded = false;
        }
        finally
        {
            // Another service instance is free to try the download
            if (ret.success)
            {
                ServiceSupport.FileAccessControl.UnlockFile(fileName, downloaded);
            }            
        }        

        return downloaded;
    }

    #endregion Primary Interface

    #region Helper Methods
    /// <summary>
    /// Polly handles every exception type, so the first attempt plus up to retries more run with a
    /// fixed delay of milliseconds. For example, retries 2 and delay 500 give at most three
    /// attempts with two 500 ms waits. After the last attempt, the final exception propagates. A
    /// 404 ends the attempt without throwing and returns BlankTile for .vpng blobs and null
    /// otherwise.
    /// </summary>
    private async Task<byte[]?> GetWebClientBlobAsBytes(string url, string blobUrl, int retries, int milliseconds, bool fast, CancellationToken cancellationToken)
    {
        AsyncRetryPolicy policy;

        try
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            string uri = Url.Combine(url, blobUrl);

            policy = Policy
                .Handle<Exception>()
                .WaitAndRetryAsync(retries, retryNumber => TimeSpan.FromMilliseconds(milliseconds),
                    (exception, timeSpan, retryCount, context) => { }
            );

            byte[]? res = null;

            await policy.ExecuteAsync(async () =>
            {
                try
                {
                    if (fast)
                    {
                        using (var wc = new PatientWebClientFast())
                        {
                            res = await wc.DownloadDataTaskAsync(new Uri(uri));
                            return;
                        }
                    }
                    else
                    {
                        using (var wc = new PatientWebClientSlow())
                        {
                            res = await wc.DownloadDataTaskAsync(new Uri(uri));
                            return;
                        }
                    }
                }
                catch (WebException wex)
                {
                    // These two statuses are rethrown unlogged so that the policy retries them.
                    if (wex.Status == WebExceptionStatus.ConnectionClosed || wex.Status == WebExceptionStatus.Timeout)
                    {
                        throw;
                    }

                    // Only HTTP error responses carry a Response. Other transport failures take
                    // the else branch and are logged, then retried.
                    if (wex.Response != null)
                    {
                        HttpStatusCode statusCode = ((HttpWebResponse)wex.Response).StatusCode;

                        switch (statusCode)
                        {
                            case HttpStatusCode.NotFound:
                                if (blobUrl.EndsWith(".vpng"))
                                {
                                    res = BlankTile;
                                }

                                // Returning here completes the policy without a retry and leaves
                                // res null for non-tile blobs.
                                return;

                            case HttpStatusCode.Forbidden:
                                throw LoggingHelper.LogException(wex);

                            default:
                                throw LoggingHelper.LogException(wex);
                        }
                    }
                    else
                    {
                        throw LoggingHelper.LogException(wex);
                    }
                }
                catch (Exception ex)
                {
                    throw LoggingHelper.LogException(ex);
                }
            });

            return res;
        }
        catch (Exception ex)
        {
            throw LoggingHelper.LogException(ex);
        }
    }

    /// <summary>
    /// Picks the base URL from IMapTypeService. Names ending in .vpng (compared case-insensitively)
    /// use the Tiles endpoints and all others use the Files endpoints, taking the 2 variant when
    /// useBackupLocation is set. For example, "3/1/2.VPNG" with the backup flag calls
    /// Tiles2Async(mapTypeId).
    /// </summary>
    private async Task<string> GetDownloadUrlAsync(int mapTypeId, string fileName, bool useBackupLocation = false)
    {
        #region Local Variables
        #endregion Local Variables

        try
        {
            if (_mapTypeService == null)
            {
                // Resolved from the static provider on the first call and kept in the field for
                // all later calls.
                _mapTypeService = Startup.ServiceProvider.GetService<IMapTypeService>();
            }

            var url = "";
            var extension = Path.GetExtension(fileName);

            if (string.Compare(extension, ".vpng", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                url = useBackupLocation ? await _mapTypeService!.Tiles2Async(mapTypeId) : await _mapTypeService!.Tiles1Async(mapTypeId);
            }
            else
            {
                url = useBackupLocation ? await _mapTypeService!.Files2Async(mapTypeId) : await _mapTypeService!.Files1Async(mapTypeId);
            }

            return url;
        }
        catch (Exception ex)
        {
            throw LoggingHelper.LogException(ex);
        }
    }

    /// <summary>
    /// Streams the blob to fileName in chunks of up to 1 MiB, reports progress after each chunk,
    /// and returns true once the whole body is written and flushed. Retries use the same
    /// fixed-delay policy as GetWebClientBlobAsBytes. A 404 returns false without a retry.
    /// </summary>
    private async Task<bool> GetWebClientBlobAsFile(string url, string blobUrl, string fileName, FileDownloadProgress? fileDownloadProgress, int retries, int milliseconds, CancellationToken cancellationToken)
    {
        #region Local Variables
        AsyncRetryPolicy policy;
        #endregion Local Variables

        try
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            string uri = Url.Combine(url, blobUrl);

            policy = Policy.Handle<Exception>()
                .WaitAndRetryAsync(retries, retryNumber => TimeSpan.FromMilliseconds(milliseconds));

            bool downloaded = false;

            await policy.ExecuteAsync(async () =>
            {
                try
                {
                    using (var wc = new PatientWebClientSlow())
                    {
                        int bytesRead = 0;
                        Stream webStream = wc.OpenRead(new Uri(uri));
                        await using (webStream)
                        {
                            // FileMode.Create truncates any earlier partial file, and
                            // FileShare.None keeps other handles out while the body is written.
                            FileStream fileStream = new(fileName!, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 8, FileOptions.None);

                            await using (fileStream)
                            {
                                byte[] buffer = new byte[1048576];
                                long bytesReadComplete = 0;
                                float bytesTotal = Convert.ToInt64(wc.ResponseHeaders["Content-Length"]);
                                float percentage = 0;

                                while ((bytesRead = await webStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                                {
                                    bytesReadComplete += bytesRead;
                                    await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);

                                    // Progress is a fraction, not a percentage. With a 3 MiB body,
                                    // a first read that fills the buffer reports 1048576 / 3145728
                                    // ≈ 0.33, and the last chunk reports 1.0.
                                    percentage = bytesReadComplete / bytesTotal;

                                    fileDownloadProgress?.Invoke(blobUrl, percentage);
                                }

                                // Flush(true) also pushes operating-system buffers to disk before
                                // downloaded is set.
                                fileStream.Flush(true);
                                fileStream.Close();

                                downloaded = true;
                            }
                        }

                        return;
                    }
                }
                catch (WebException wex)
                {
                    // Removes whatever was written so that no partial file stays behind.
                    // File.Delete does not throw when the file is absent.
                    File.Delete(fileName!);

                    if (wex.Response != null)
                    {
                        HttpStatusCode statusCode = ((HttpWebResponse)wex.Response).StatusCode;

                        switch (statusCode)
                        {
                            case HttpStatusCode.NotFound:
                                return;

                            default:
                                // Non-404 statuses and failures without a response are rethrown
                                // unlogged, so the policy retries them.
                                throw;
                        }
                    }

                    throw;
                }
                catch (Exception ex)
                {
                    throw LoggingHelper.LogException(ex);
                }
            });

            return downloaded;
        }
        catch (Exception ex)
        {
            throw LoggingHelper.LogException(ex);
        }
    }
    #endregion Helper Methods
}
