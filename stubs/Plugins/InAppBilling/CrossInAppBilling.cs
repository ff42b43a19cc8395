// Stand-in for Plugin.InAppBilling: a store account that has paid for nothing. Nothing here makes a purchase;
// only a test's own call to CrossInAppBilling.SetPurchaseForTest puts one on the account.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

// The store answers at once, so the async methods await nothing.
#pragma warning disable CS1998

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static bool IsSupported => true;

        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();

        /// <summary>For tests only: puts a purchase on the store account, as the store would after a payment.</summary>
        public static void SetPurchaseForTest(InAppBillingPurchase purchase, ItemType itemType)
        {
            Current.Add(purchase ?? throw new ArgumentNullException(nameof(purchase)), itemType);
        }
    }

    public sealed class InAppBillingImplementation
    {
        readonly object gate = new object();
        readonly List<(InAppBillingPurchase Purchase, ItemType Type)> purchases = new List<(InAppBillingPurchase, ItemType)>();
        bool connected;

        internal void Add(InAppBillingPurchase purchase, ItemType itemType)
        {
            lock (gate)
            {
                purchases.RemoveAll(p => p.Purchase.ProductId == purchase.ProductId);
                purchases.Add((purchase, itemType));
            }
        }

        public async Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            connected = true;
            return true;
        }

        public async Task DisconnectAsync()
        {
            connected = false;
        }

        /// <summary>The store lists no products here: there is no store catalogue to read.</summary>
        public async Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            EnsureConnected();
            return Enumerable.Empty<InAppBillingProduct>();
        }

        public async Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            EnsureConnected();
            lock (gate)
                return purchases.Where(p => p.Type == itemType).Select(p => p.Purchase).ToList();
        }

        /// <summary>No one pays here: the purchase sheet is closed without paying.</summary>
        public async Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null)
        {
            EnsureConnected();
            Console.WriteLine("[InAppBilling] purchase of " + productId + " asked; not paid");
            throw new InAppBillingPurchaseException(PurchaseError.UserCancelled, "The purchase was cancelled; nothing was paid.");
        }

        /// <summary>Acknowledges the account's purchases with these transaction ids.</summary>
        public async Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier)
        {
            EnsureConnected();
            var results = new List<(string, bool)>();
            lock (gate)
            {
                foreach (var id in transactionIdentifier)
                {
                    var found = purchases.Select(p => p.Purchase).FirstOrDefault(p => p.TransactionIdentifier == id);
                    if (found != null)
                        found.IsAcknowledged = true;
                    results.Add((id, found != null));
                }
            }
            return results;
        }

        void EnsureConnected()
        {
            if (!connected)
                throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable, "Not connected to the billing service.");
        }
    }
}
