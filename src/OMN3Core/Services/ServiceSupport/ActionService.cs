using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.Extensions.DependencyInjection;
using OMN3.Helpers;
using OMN3Core.Interfaces;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3
{
    /// <summary>
    /// The Android service that runs the map actions of Manage Maps in the background. "START"
    /// processes the next map waiting, then starts the service again while maps are waiting, or
    /// sends "STOP"; "STOP" ends it.
    /// </summary>
    [Service(Name = "com.melvatra.omn3.actionservice", Exported = false)]
    public class ActionService : Service
    {
        /// <summary>
        /// One map is processed at a time, however many starts arrive.
        /// </summary>
        private static readonly SemaphoreSlim _processing = new SemaphoreSlim(1, 1);

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                var actionService = Startup.ServiceProvider.GetService<IActionService>();
                if (intent?.Action == "STOP")
                {
                    actionService.Stop();
                    StopSelf();
                    return StartCommandResult.NotSticky;
                }

                _ = Task.Run(async () =>
                {
                    if (!await _processing.WaitAsync(0)) return;
                    try
                    {
                        await actionService.Start();
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(ex);
                    }
                    finally
                    {
                        _processing.Release();
                    }

                    MapsHelper.ProcessNextMap();
                });
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(ex);
            }

            return StartCommandResult.NotSticky;
        }
    }
}
