// Stand-in for the app store's billing service. No store can be reached here: the service is
// ready and takes any product id, but it never reports a purchase as paid on its own. It lists no
// product (the store's catalogue can't be fetched), and a purchase it starts waits for the store's
// answer (FinishPurchase), which only the one standing in for the store gives.
using System;
using System.Collections.Generic;

namespace Billing
{
    /// <summary>
    /// How a purchase in the store ended.
    /// </summary>
    public enum PurchaseResult
    {
        Paid,
        Failed,
        Canceled,
    }

    /// <summary>
    /// A product as the store lists it: its price in the player's currency.
    /// </summary>
    public sealed class ProductInfo
    {
        public string priceString;
    }

    /// <summary>
    /// The billing service as the game asks it for products and purchases.
    /// </summary>
    public static class BillingService
    {
        private static readonly Dictionary<string, Action<PurchaseResult>> sPending = new Dictionary<string, Action<PurchaseResult>>();

        /// <summary>
        /// A purchase can start for any named product.
        /// </summary>
        public static bool CanStartPurchase(string productId)
        {
            return !string.IsNullOrEmpty(productId);
        }

        /// <summary>
        /// The product as the store lists it: none, as the store's catalogue can't be fetched here.
        /// </summary>
        public static ProductInfo GetProductInfo(string productId)
        {
            return null;
        }

        /// <summary>
        /// Starts buying the product; finished gets the store's answer. False (and no answer)
        /// when the purchase can't start or one for the product is already waiting.
        /// </summary>
        public static bool StartPurchase(string productId, Action<PurchaseResult> finished)
        {
            if (!CanStartPurchase(productId) || sPending.ContainsKey(productId))
            {
                return false;
            }

            sPending[productId] = finished;
            return true;
        }

        /// <summary>
        /// The store's answer to a waiting purchase of the product; false when none waits.
        /// </summary>
        public static bool FinishPurchase(string productId, PurchaseResult result)
        {
            Action<PurchaseResult> finished;
            if (productId == null || !sPending.TryGetValue(productId, out finished))
            {
                return false;
            }

            sPending.Remove(productId);
            if (finished != null)
            {
                finished(result);
            }
            return true;
        }
    }
}
