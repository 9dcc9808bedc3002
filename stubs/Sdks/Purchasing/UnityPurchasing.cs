// Stand-in for Unity IAP (UnityEngine.Purchasing): UnityPurchasing, which starts the billing stand-in.
namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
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
