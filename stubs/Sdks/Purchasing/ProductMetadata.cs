// Stand-in for Unity IAP (UnityEngine.Purchasing): ProductMetadata, the store's text for a product.
namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        // The stand-in store has no price list, so the price text stays null.
        public string localizedPriceString { get; internal set; }
    }
}
