/*
 * Adds overloads to both patient web clients that take a string address and a CancellationToken,
 * so a cancelled token aborts the transfer in progress. Failures, including cancellation, are
 * logged and rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3Core.Services;
#nullable enable

public static class WebClientExtensions
{
    public static async Task<byte[]?> DownloadDataTaskAsync(this OMN3.Download.PatientWebClientFast webClient, string address, CancellationToken cancellationToken)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Cancelling the token calls CancelAsync on the client. Disposing the registration
            // when the method exits stops later cancellations from reaching it.
            using var _ = cancellationToken.Register(webClient.CancelAsync);

            return await webClient.DownloadDataTaskAsync(address);
        }
        catch (Exception ex)
        {
            throw LoggingHelper.LogException(ex);
        }
    }

    public static async Task<byte[]?> DownloadDataTaskAsync(this OMN3.Download.PatientWebClientSlow webClient, string address, CancellationToken cancellationToken)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var _ = cancellationToken.Register(webClient.CancelAsync);

            return await webClient.DownloadDataTaskAsync(address);
        }
        catch (Exception ex)
        {
            throw LoggingHelper.LogException(ex);
        }
    }
}
