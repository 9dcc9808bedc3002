// Stand-in for Unity IAP (UnityEngine.Purchasing): UnityPurchasing, which starts the billing stand-in.
namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        /// <summary>
        /// For tests only: when true, the store answers a purchase as paid (ProcessPurchase with a
        /// test receipt) instead of unpaid (OnPurchaseFailed). Default false: nothing is ever paid.
        /// </summary>
        public static bool TestPurchasesPaid { get; set; }

        /// <summary>
        /// Initializes at once with the products the builder holds.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, new ProductCollection(builder.Products));
            listener.OnInitialized(store, store);
        }
    }
}
