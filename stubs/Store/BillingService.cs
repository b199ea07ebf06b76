// Stand-in for the app store's billing service. No store can be reached here: the service is
// ready and takes any product id, but it never reports a purchase as paid on its own.
namespace Billing
{
    /// <summary>
    /// The billing service as the game asks it whether a real-money purchase can start.
    /// </summary>
    public static class BillingService
    {
        /// <summary>
        /// A purchase can start for any named product.
        /// </summary>
        public static bool CanStartPurchase(string productId)
        {
            return !string.IsNullOrEmpty(productId);
        }
    }
}
