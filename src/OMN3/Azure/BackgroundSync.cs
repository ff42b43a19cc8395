/*
 * Holds sync and subscription checks meant to run in the background.
 * SyncGpxAndStylesBackgroundAsync and CheckSubsChangeAsync report their outcome as a bool instead
 * of throwing. With the user's consent, ResetQuestion sets StaticSettings.ForceSync and shuts the
 * app down. Each method resolves IDatabaseService from Startup.ServiceProvider when called.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Utils;
using OMN2.Map;
using OMN3.Util;
using omn3Functions.Shared.Suppot.DataObject;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.Azure
{
    //Background tasks that may need an internet connection
    public static class BackgroundSync
    {
        public static async Task<bool> SyncGpxAndStylesBackgroundAsync()
        {
            try
            {
                var databaseService = Startup.ServiceProvider.GetService<IDatabaseService>();
                // Logging in comes before the GPX and style sync; a failure in either step yields
                // false, and true means both finished without an exception.
                await databaseService.LoginIfNotLoggedInAsync();

                await GPXManager.SyncDbGpxAndStyles(true);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static async Task<bool> CheckSubsChangeAsync()
        {
            try
            {
                // Takes the version list before and after syncing subscriptions and returns true
                // if they differ. For example, with [a, b] before and [a, c] after, the counts
                // match but c is not in the first list, so the result is true.
                var subsB = await GetSubsVersionsAsync();

                var databaseService = Startup.ServiceProvider.GetService<IDatabaseService>();
                await databaseService.SyncSubscriptionsAsync();

                var subsA = await GetSubsVersionsAsync();
                if (subsA.Count != subsB.Count)
                {
                    return true;
                }

                foreach (var subA in subsA)
                {
                    if (!subsB.Contains(subA))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is logged and reported as no change.
                LoggingHelper.LogException(e);
            }

            return false;
        }

        private static async Task<List<string>> GetSubsVersionsAsync()
        {
            var databaseService = Startup.ServiceProvider.GetService<IDatabaseService>();
            var subs = await databaseService.GetSubsVersionsAsync(StaticSettings.UserId);
            return subs;
        }

        public static async Task<bool> SubExpiresAsync(int aBefore, int aAfter)
        {
            var databaseService = Startup.ServiceProvider.GetService<IDatabaseService>();
            var subs = await databaseService.GetSubsAsync(StaticSettings.UserId);
            return false;
        }

        public static async Task CheckSubsAndShowMessagesAsync()
        {
            var databaseService = Startup.ServiceProvider.GetService<IDatabaseService>();
            var subs = await databaseService.GetSubscriptionsAsync(StaticSettings.UserId);
            foreach (var sub in subs)
            {
                // Null entries in the returned subscription list are skipped.
                if (sub != null)
                {
                    await ShowSubMessage(sub);
                }
            }
        }

        private static async Task ShowSubMessage(SubscriptionObject sub)
        {
        }

        public static async Task ResetQuestion()
        {
            if (await MessageBoxShared.ShowQuestionAsync("New subscription updates have been detected. OMN will need to shut down and process the subscription updates on the next start-up. The process can take a few minutes and will require an internet connection. Is now a convenient time to do this?", "Subscription Updates Available. Update now?"))
            {
                // ForceSync is set before the shutdown so the flag is already in place when the
                // app starts again.
                StaticSettings.ForceSync = true;
                Startup.ServiceProvider.GetService<IXFService>().FastShutDown();
            }
        }
    }
}
