// Stand-in for Plugin.InAppBilling: products, purchases, their states and the purchase error.
using System;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        /// <summary>
        /// Only subscriptions exist here; the plugin also has in-app purchase item types.
        /// </summary>
        Subscription
    }

    public enum PurchaseState
    {
        Purchased,
        PaymentPending,
        Deferred
    }

    public enum PurchaseError
    {
        AppStoreUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
        UserCancelled
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }

        public string TransactionIdentifier { get; set; }

        public string PurchaseToken { get; set; }

        public PurchaseState State { get; set; }

        public bool? IsAcknowledged { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
