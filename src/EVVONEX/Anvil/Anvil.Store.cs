using Billing;

namespace EVVONEX.Anvil
{
    /// <summary>
    /// Real-money purchases, through the store's billing service.
    /// </summary>
    public static partial class Anvil
    {
        /// <summary>
        /// Whether the store can start buying the given product now.
        /// </summary>
        public static bool CanStartInAppPurchase(string productId)
        {
            return BillingService.CanStartPurchase(productId);
        }
    }
}
