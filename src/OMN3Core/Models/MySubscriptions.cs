/*
 * Holds the current user's subscriptions in one shared observable collection and reloads it from
 * the database service on demand. RefreshAsync empties the collection, then awaits the
 * subscription list for StaticSettings.UserId and adds each item. Any exception during the load is
 * logged and not rethrown, so callers never see a failure.
 */
using System;
using omn3Functions.Shared.Suppot.DataObject;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using XLabs.Ioc;
using OMN3Core.Interfaces;
using OMN3.Util;
using omn3Functions.Shared.Suppot.Utils;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace OMN3Core.Models
{
    public static class MySubscriptions
    {
        public static async Task RefreshAsync()
        {
            try
            {
                // Clearing happens before the await, so bound views show an empty list while
                // loading and stay empty or partly filled if the load fails.
                Subscriptions.Clear();

                var list = await OMN3.Startup.ServiceProvider?.GetService<IDatabaseService>()?
                    .GetSubscriptionsAsync(StaticSettings.UserId);

                // The same collection is refilled, so anything bound to it sees the new items.
                foreach (var item in list)
                    Subscriptions.Add(item);
            }
            catch (Exception ex)
            {                
                ex.LogException();
            }
        }

        public static ObservableCollection<SubscriptionObject> Subscriptions { get; private set; }
            = new ObservableCollection<SubscriptionObject>();
    }
}
