/*
 * A base class for view models that raises property-change notifications, runs shared
 * initialization once across threads, and tracks store subscriptions. Subscription state lives in
 * device preferences as boolean flags and purchase tokens. OnRestore asks the billing plugin about
 * each product through WasItemPurchased, which may acknowledge a purchase via PurchaseComplete.
 * PurchaseComplete records the token, then polls a server function until the subscription is
 * registered. On success it calls RunSyncWithRecovery to sync and return to the root page.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using omn3Functions.Shared.Suppot.Utils;
using Flurl;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.Extensions.DependencyInjection;
using Plugin.InAppBilling;
using OMN3Core.Models;
using OMN3Core.Services;
using System.Linq;
using TelreTra.Services;

namespace OMN3.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private CustomError customError;
        protected MessagesService messagesService;
        /// <summary>
        /// Starts unsignaled; InitializeOnceOrWait sets it once the first initializer finishes, and
        /// nothing shown resets it.
        /// </summary>
        private readonly ManualResetEvent dataLoadedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Holds 0 until the first InitializeOnceOrWait call swaps it to 1 atomically; it is never
        /// set back to 0 here.
        /// </summary>
        private int busyLoading;
        public IServiceProvider serviceLocator;

        private string subscriptionStatus;
        private bool isProcessingSubscriptions;
        /// <summary>
        /// These keys hold the purchase token for each subscription tier; PurchaseComplete writes
        /// them.
        /// </summary>
        public static readonly string KEY_SUB_TOK_OSPREMIUM = "com.melvatra.omn.KEY_SUB_TOK_OSPREMIUM";
        public static readonly string KEY_SUB_TOK_OSPREMIUM_PLUS = "com.melvatra.omn.KEY_SUB_TOK_OSPREMIUM_PLUS";
        public static readonly string KEY_SUB_TOK_OSPREMIUM_PLUS_OSVMLC = "com.melvatra.omn.KEY_SUB_TOK_OSPREMIUM_PLUS_OSVMLC";

        /// <summary>
        /// Each tier has an older product id and a current one, and OnRestore and PurchaseComplete
        /// treat both as the same tier; the OSVMLC tier has a single id.
        /// </summary>
        protected readonly string subsOSPremium_oldPrice = "os_premium_4";
        protected readonly string subsOSPremiumPlus_oldPrice = "os_premium_plus_5";
        protected readonly string subsOSPremium = "os_premium2_4";
        protected readonly string subsOSPremiumPlus = "os_premium_plus2_5";
        protected readonly string subsOSPremiumPlusOSVMLC = "os_premium_plus_osvmlc_10";


       /// <summary>
       /// These keys hold the boolean ownership flags that HasPremium reads.
       /// </summary>
       public readonly string KEY_HAS_OS_PREMIUM = "com.melvatra.omn.KEY_HAS_OS_PREMIUM";
        public readonly string KEY_HAS_OS_PREMIUM_PLUS = "com.melvatra.omn.KEY_HAS_OS_PREMIUM_PLUS";
        public readonly string KEY_HAS_OS_PREMIUM_PLUS_OSVMLC = "com.melvatra.omn.KEY_HAS_OS_PREMIUM_PLUS_OSVMLC";

        /// <summary>
        /// Leaves messagesService null, so derived classes using this constructor must not rely on
        /// it.
        /// </summary>
        public BaseViewModel()
        {
        }

        public BaseViewModel(IServiceProvider serviceLocator)
        {
            try
            {
                // The null-conditional call means a null provider also leaves messagesService null
                // instead of throwing; any exception from the lookup is logged and rethrown.
                this.messagesService = serviceLocator?.GetService<MessagesService>();

            }
            catch (Exception x)
            {
                throw LoggingHelper.LogException(x);
            }
        }
        protected bool SetProperty<T>(ref T field, T value,
             [CallerMemberName] string propertyName = "")
        {
            // Uses object.Equals, so equal values and two nulls both skip the assignment and the
            // notification, and the method returns false.
            if (Equals(field, value))
            {
                return false;
            }
            field = value;

            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Unlike SetProperty, this stores nothing: the caller keeps the value and only wants the
        /// notification when old and new differ.
        /// </summary>
        protected bool RaiseProperty<T>(T field, T value,
    [CallerMemberName] string propertyName = "")
        {
            try
            {
                if (Equals(field, value))
                {
                    return false;
                }

                RaisePropertyChanged(propertyName);
                return true;
            }
            catch (Exception x)
            {
                throw LoggingHelper.LogException(x);
            }
        }


        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="propertyName">Property name changed, use the nameof keyword</param>
        protected void RaisePropertyChanged([CallerMemberName]string propertyName = "")
        {

            try
            {
                // The handler is copied to a local first so a subscriber leaving between the null
                // check and the call cannot cause a null invocation.
                var handle = PropertyChanged;
                if (handle != null)
                {
                    handle(this, new PropertyChangedEventArgs(propertyName));
                }

            }
            catch (Exception x)
            {
                throw LoggingHelper.LogException(x);
            }
        }

        /// <summary>
        /// Behaves like RaisePropertyChanged; with no argument, CallerMemberName supplies the
        /// calling property's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            }
            catch (Exception x)
            {
                throw LoggingHelper.LogException(x);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Replacement for RaisePropertyChanged from XLabs. Use to provide backward capatibility with XLabs Viewmodel without issues
        /// related to setting notify to ignore on non-UI threads.
        /// </summary>
        /// <param name="propName"></param>
        public void NotifyPropertyChanged(string propName)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));

            }
            catch (Exception x)
            {
                throw LoggingHelper.LogException(x);
            }
        }

        protected void InitializeOnceOrWait(Action action)
        {
            try
            {
                // Only the first caller sees 0 here and runs the action, and every other caller
                // sees 1. For example, if two threads call at once, one runs the action and the
                // other blocks on the event until it finishes.
                var busy = Interlocked.CompareExchange(ref busyLoading, 1, 0);

                if (busy == 1)
                {
                    // If the first caller has already finished, the event is still set and this
                    // returns at once, so the action never runs a second time.
                    dataLoadedEvent.WaitOne();
                }
                else
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        // Set in finally so that waiting threads are released even if the action
                        // throws; the exception reaches only the first caller, and waiters go on
                        // as if loading had succeeded.
                        dataLoadedEvent.Set();
                    }
                }
            }
            catch (Exception x)
            {
                throw LoggingHelper.LogException(x);
            }
        }

        public CustomError Error
        {
            get { return customError; }
            set { SetProperty(ref customError, value); }
        }

        public string SubscriptionStatus
        {
            get
            {
                return subscriptionStatus;
            }
            set
            {
                SetProperty(ref subscriptionStatus, value);
            }
        }

        public bool IsProcesssingSubscriptions
        {
            get
            {
                return isProcessingSubscriptions;
            }
            set
            {
                SetProperty(ref isProcessingSubscriptions, value);
            }
        }

        /// <summary>
        /// Has no backing field and is read fresh from preferences on each get, so code that
        /// changes the flags must raise "HasPremium" by hand, as OnRestore and PurchaseComplete do.
        /// </summary>
        public bool HasPremium
        {
            get
            {
                return Preferences.Get(KEY_HAS_OS_PREMIUM, false) || Preferences.Get(KEY_HAS_OS_PREMIUM_PLUS, false) ||
                    Preferences.Get(KEY_HAS_OS_PREMIUM_PLUS_OSVMLC, false);
            }
        }



        /// <summary>
        /// For each tier the older product id is checked first, and the current id only when the
        /// older one is not found; either match counts. Each check reconnects to billing, so a
        /// restore makes up to five store round trips.
        /// </summary>
        protected async Task OnRestore()
        {
            // When restoring, try to get hold of those non-consumables
            bool hasSubscriptions = await WasItemPurchased(subsOSPremium_oldPrice, ItemType.Subscription);
            // The flag is written after every check, so one that was true is overwritten with
            // false when no purchase is found now.
            Preferences.Set(KEY_HAS_OS_PREMIUM, hasSubscriptions);
            if (!hasSubscriptions)
            {
                hasSubscriptions = await WasItemPurchased(subsOSPremium, ItemType.Subscription);
                Preferences.Set(KEY_HAS_OS_PREMIUM, hasSubscriptions);
            }
            hasSubscriptions = await WasItemPurchased(subsOSPremiumPlus_oldPrice, ItemType.Subscription);
            Preferences.Set(KEY_HAS_OS_PREMIUM_PLUS, hasSubscriptions);
            if (!hasSubscriptions)
            {
                hasSubscriptions = await WasItemPurchased(subsOSPremiumPlus, ItemType.Subscription);
                Preferences.Set(KEY_HAS_OS_PREMIUM_PLUS, hasSubscriptions);
            }
            hasSubscriptions = await WasItemPurchased(subsOSPremiumPlusOSVMLC, ItemType.Subscription);
            Preferences.Set(KEY_HAS_OS_PREMIUM_PLUS_OSVMLC, hasSubscriptions);


            RaisePropertyChanged("HasPremium");
        }

        // Buy / restore

        protected async Task<bool> WasItemPurchased(string productId, ItemType itemType /* Product or Subscription */)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    //we are offline or can't connect, don't try to purchase
                    return false;
                }
                //check purchases

                var purchases = await billing.GetPurchasesAsync(itemType);

                //determine if the product has been purchased
                if (purchases?.Count() > 0)
                {
                    // Only the first purchase with a matching product id is looked at, even when
                    // more than one is returned.
                    var transaction = purchases.Where(x => x.ProductId == productId).FirstOrDefault();

                    if (transaction != null)
                    {

                        if (transaction.State == PurchaseState.Purchased)
                        {
                            // is it acknowledged? if not acknowledge it
                            if ((bool)!transaction.IsAcknowledged)
                            {
                                // Acknowledging goes through PurchaseComplete, so a restore can
                                // also write the token, contact the server and start a sync for
                                // this product.
                                await PurchaseComplete(transaction, productId);
                            }

                            return true;
                        }
                        else if (transaction.State == PurchaseState.PaymentPending)
                        {
                            // A pending payment shows an alert but still returns false below, so
                            // the tier's flag is stored as false until the payment clears.
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Payment Pending",
                                "You will have access to the product when the payment completes", "Ok");
                        }
                    }
                    //purchase does not have a valid transaction
                    return false;
                }
                else
                {
                    //no purchases available
                    return false;
                }

            }
            catch (InAppBillingPurchaseException)
            {
                //An Error occured during processing
            }
            catch (Exception)
            {
                //Something has gone wrong
            }
            finally
            {

                // Runs on every path, including the early returns inside the try, so each call
                // pairs its connect with a disconnect.
                await billing.DisconnectAsync();

            }
            return false;
        }
        protected async Task PurchaseComplete(InAppBillingPurchase purchase, string id)//id = product id)
        {      
            // The purchase is finalized with the store before any local state changes.
            var purch = await CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.TransactionIdentifier);
            bool showConfirmation = false;
            // Maps the product id to its tier's token and flag keys. An id that matches none of
            // these changes no preferences and skips the server registration below, though
            // HasPremium is still raised.
            if (id == subsOSPremium_oldPrice)
            {
                Preferences.Set(KEY_SUB_TOK_OSPREMIUM, purchase.PurchaseToken);
                Preferences.Set(KEY_HAS_OS_PREMIUM, true);
                showConfirmation = true;
            }
            else if (id == subsOSPremium)
            {
                Preferences.Set(KEY_SUB_TOK_OSPREMIUM, purchase.PurchaseToken);
                Preferences.Set(KEY_HAS_OS_PREMIUM, true);
                showConfirmation = true;
            }
            else if (id == subsOSPremiumPlus_oldPrice)
            {
                Preferences.Set(KEY_SUB_TOK_OSPREMIUM_PLUS, purchase.PurchaseToken);
                Preferences.Set(KEY_HAS_OS_PREMIUM_PLUS, true);
                showConfirmation = true;
            }
            else if (id == subsOSPremiumPlus)
            {
                Preferences.Set(KEY_SUB_TOK_OSPREMIUM_PLUS, purchase.PurchaseToken);
                Preferences.Set(KEY_HAS_OS_PREMIUM_PLUS, true);
                showConfirmation = true;
            }
            else if (id == subsOSPremiumPlusOSVMLC)
            {
                Preferences.Set(KEY_SUB_TOK_OSPREMIUM_PLUS_OSVMLC, purchase.PurchaseToken);
                Preferences.Set(KEY_HAS_OS_PREMIUM_PLUS_OSVMLC, true);
                showConfirmation = true;
            }

          
            RaisePropertyChanged("HasPremium");

            if (showConfirmation)
            {
                SubscriptionStatus = "Adding subscriptions to your account.";
                try
                {
                    bool subscriptionAdded = false;
                    // The purchase token goes to the server as the TOK query parameter, and the
                    // server result is read as a bool.
                    var url = FlurlHelper.Url("IAP_Play_CheckTok", "<function-key>").SetQueryParam("TOK", purchase.PurchaseToken);
                    int tries = 0;
                    // Polls about once a second. The patience message appears after the 16th
                    // failed attempt, when tries reaches 16. The loop gives up on the 62nd
                    // failure, when tries is 61 and passes the check, after roughly a minute of
                    // delays.
                    while (!subscriptionAdded)
                    {
                        subscriptionAdded = await FlurlHelper.Run<bool>(url);
                        if (subscriptionAdded)
                        {
                            SubscriptionStatus = "Subscriptions added to your account.";
                            break;
                        }
                        else
                        {
                            await Task.Delay(1000);
                            if (tries > 60)
                            {
                                SubscriptionStatus = "Adding subscription to your account failed. Please contact sales on sales@maps-shop.example";
                                break;
                            }
                            else
                            {
                                tries++;
                                if(tries > 15)
                                {
                                    SubscriptionStatus = "Sorry, this is taking longer than normal. Please be patient";
                                }
                            }
                        }
                    }
                    if (subscriptionAdded)
                    {
                        // Passing false makes the final dialog use the "Subscription Added"
                        // wording instead of the restore wording.
                        await RunSyncWithRecovery(false);
                    }
                }
                catch (Exception)
                {
                    // Any exception while polling or syncing ends here, with the same failure text
                    // as a timeout.
                    SubscriptionStatus = "Adding subscription to your account failed. Please contact sales on sales@maps-shop.example"; ;
                }
            }
        }

        protected async Task RunSyncWithRecovery(bool isRestore = true)
        {
            // The busy flag covers only the sync call, and is cleared before the dialog is shown.
            IsProcesssingSubscriptions = true;
            SubscriptionStatus = "Starting Sync, please wait...";

            // The sync result doubles as the dialog text: a message with the store prefix checked
            // below is shown as is, and any other text is swapped for a fixed message.
            string message = await App.SharedApp?.SettingsVM?.SubsSyncAsync(true);
            IsProcesssingSubscriptions = false;
            string title = isRestore ? "Subscription Restore" : "Subscription Added"; ;
            string msg = "";


            if (message.StartsWith("Your Google"))
            {
                msg = message;

            }
            else
            {
                msg = isRestore ? "Subscriptions are now in sync between Melvatra and Google Play. You can check your Subscriptions in Menu->Settings->My Subscriptions Please press OK to go to the map screen." :
                    "The subscription has been added to your account. Please press OK to go the map screen.";

            }

            // Navigation back to the root page waits until the user dismisses this alert.
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, msg, "OK");
            await App.SharedApp.MainPage.Navigation.PopToRootAsync();



        }

    }
}
