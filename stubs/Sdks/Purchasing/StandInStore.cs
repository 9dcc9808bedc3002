// Stand-in for Unity IAP (UnityEngine.Purchasing): the store behind IStoreController, answering every purchase unpaid.
using System;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// No billing service is reached: a purchase fails as declined. Restoring finds nothing to restore.
    /// </summary>
    internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener _listener;
        private readonly ProductCollection _products;

        public StandInStore(IStoreListener listener, ProductCollection products)
        {
            _listener = listener;
            _products = products;
        }

        public ProductCollection products => _products;

        public void InitiatePurchase(Product product, string payload)
        {
            _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }

        public void ConfirmPendingPurchase(Product product)
        {
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T extension ? extension : default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            callback(true);
        }
    }
}
