// Stand-in for Unity IAP (UnityEngine.Purchasing): PurchaseEventArgs, a paid purchase handed to the listener (none is, as nothing is paid).
namespace UnityEngine.Purchasing
{
    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
    }
}
