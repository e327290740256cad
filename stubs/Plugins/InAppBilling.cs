// Stand-in for Plugin.InAppBilling: the store can't be had here, so billing answers unpaid.
// ConnectAsync is true, PurchaseAsync returns null (nothing bought) and GetPurchasesAsync returns no
// purchases, except for products that a test's own call has put in the owned list (Own is internal,
// visible to the tests alone). No start, setting or file of the program fills that list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

[assembly: InternalsVisibleTo("SolnoNix.Tests")]

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new BillingStandIn();
    }

    public class BillingStandIn : IInAppBilling
    {
        static readonly List<string> Owned = new List<string>();

        /// <summary>Test-only: the store now reports productId as bought.</summary>
        internal static void Own(string productId)
        {
            lock (Owned) Owned.Add(productId);
        }

        /// <summary>Test-only: forget every owned product.</summary>
        internal static void Reset()
        {
            lock (Owned) Owned.Clear();
        }

        static InAppBillingPurchase Purchase(string productId)
        {
            return new InAppBillingPurchase
            {
                Id = "order-" + productId,
                ProductId = productId,
                PurchaseToken = "token-" + productId,
                State = PurchaseState.Purchased
            };
        }

        public Task<bool> ConnectAsync()
        {
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            lock (Owned)
            {
                Console.WriteLine("billing: purchase " + productId + (Owned.Contains(productId) ? ": owned" : ": not paid"));
                return Task.FromResult(Owned.Contains(productId) ? Purchase(productId) : null);
            }
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (Owned)
            {
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Owned.Select(Purchase).ToList());
            }
        }
    }
}

namespace Plugin.InAppBilling.Abstractions
{
    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
    }

    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Purchased,
        Canceled,
        Refunded,
        Restored
    }

    public enum PurchaseError
    {
        AppStoreUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
        UserCancelled
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
