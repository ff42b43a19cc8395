/*
 * Helpers that check whether an Android service is running and start services with an optional
 * intent action. ProcessNextMap gets IMyMapsService from Startup.ServiceProvider and asks whether
 * map processing is still pending. It then sends ActionService a START or STOP action through
 * StartService, which picks a foreground start or a plain start by Android version.
 */
using System;
using System.Linq;
using Android.App;
using Android.App.Usage;
using Android.Content;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using OMN3Core.Interfaces;

namespace OMN3.Helpers
{
    /// <summary>
    /// class for android service helper
    /// </summary>
    public static class MapsHelper
    {
        /// <summary>
        /// tests existing service status
        /// </summary>
        /// <param name="context">context of service</param>
        /// <param name="serviceClass">type of the service</param>
        public static bool IsServiceRunning (Context context, Type serviceClass)
        {
            var manager = (ActivityManager)context.GetSystemService (Context.ActivityService);
            // With no ActivityManager the service is reported as not running instead of failing.
            if (manager == null)
            {
                return false;
            }
            // A service matches when it runs in this package's process and its class name ends
            // with the type's short name, so a longer name sharing that suffix also matches.
            return manager.GetRunningServices (int.MaxValue)
                .Any (service =>
                    service.Process == context.PackageName &&
                    service.Service.ClassName.EndsWith (serviceClass.Name));
        }

        /// <summary>
        /// Strts a service
        /// </summary>
        public static void StartService (string aAction, Type type)
        {
            // With no application context nothing is started and no error is raised.
            if(Application.Context == null)
            {
               return;
            }
            var a1 = new Intent(Application.Context, type);
            if (!string.IsNullOrEmpty(aAction))
            {
                a1.SetAction(aAction);
            }

            // From Android O a started service must be a foreground start, and Android then
            // expects the service to call StartForeground promptly.
            if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.O)
            {
                Application.Context.StartForegroundService (a1);
            }
            else
            {
                Application.Context.StartService(a1);
            }
        }

       /// <summary>
       /// Starts or stops the ActionService depending on whether map processing is pending
       /// </summary>
       public static void ProcessNextMap()
        {
            // Both branches go through StartService, so STOP reaches ActionService as an intent it
            // handles itself rather than as a stop request.
            if (Startup.ServiceProvider.GetService<IMyMapsService>().HasProcessingToDo())
            {
                StartService ("START", typeof (ActionService));
            }
            else
            {
                StartService ("STOP", typeof (ActionService));
            }
        }
    }
}
