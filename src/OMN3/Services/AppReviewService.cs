/*
 * Decides whether the app may prompt the user for a store review. The decision rests on a usage
 * counter kept in Xamarin.Essentials Preferences, plus checks on the user id, subscriptions, WiFi
 * and GPS track recording. A positive answer resets the counter and logs a Firebase event.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;

using Xamarin.Essentials;
using Microsoft.Extensions.DependencyInjection;
using Java.Net;

using OMN3.Droid;
using OMN3.ViewModels;
using OMN3.Interfaces;
using OMN3.Util;

using OMN3Core.Interfaces;

using System;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;
using omn3Functions.Shared.Suppot.Utils;
using System.Collections.Generic;
using omn3Functions.Shared.Suppot.DataObject;

using Plugin.StoreReview;

using System.Linq;

namespace OMN3.Services
{
    public class AppReviewService : IAppReviewService
    {
        /// <summary>
        /// Threshold for AppUsageCount: with a count of 3, ShouldAskForReview returns false without
        /// evaluating any of the other conditions.
        /// </summary>
        const Int32 MIN_APP_USAGE_COUNT = 4;
        const Int32 MAX_USER_ID = 140000;

        public Int32 AppUsageCount
        {
            // Stored under the key "AppUsageCount", so the value survives app restarts; it reads 0
            // until first set.
            get { return Preferences.Get(nameof(AppUsageCount), defaultValue: 0); }
            set { Preferences.Set(nameof(AppUsageCount), value); }
        }

        public Boolean ShouldAskForReview()
        {
            Boolean resp = false;
            if (AppUsageCount >= MIN_APP_USAGE_COUNT)
            {
                // Allow app ids less than XXXXXXX - This is to allow no one time users e.g. juidges and demos
                Boolean isAllowedUser = (StaticSettings.UserId < MAX_USER_ID);
                // True only if some subscription has a name other than "Standard Maps". A null
                // anywhere in the chain yields null, which fails the == true test.
                Boolean hasOmCloudSubscription = (App.SharedApp?.SettingsVM?.Subscriptions?.Where(x => x.Name != "Standard Maps")?.Any() == true);
                Boolean hasWifi = CoreDeviceServices.ConnectivityWiFi;
                Boolean isTracking = Startup.ServiceProvider.GetService<IGPSConnectionService>().TracklogRecording;

                resp = isAllowedUser && hasOmCloudSubscription && hasWifi && !isTracking;

                // Resetting to 1 rather than 0 means another prompt needs the counter to climb
                // back up to MIN_APP_USAGE_COUNT.
                if (resp)
                    AppUsageCount = 1;

                if (resp)
                {
					var dict = new Dictionary<String, String>()
					{
						{ "userId", Util.StaticSettings.UserId.ToString() }
					};
					Startup.ServiceProvider.GetService<IFirebaseService>()?.LogEvent("should_ask_for_review", dict);
				}
            }
            return resp;
        }
    }
}
