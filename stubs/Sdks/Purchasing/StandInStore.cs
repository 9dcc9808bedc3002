// Stand-in for Unity IAP (UnityEngine.Purchasing): the store behind IStoreController, answering every purchase unpaid.
using System;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// No billing service is reached: a purchase fails as declined, unless a test has switched
    /// UnityPurchasing.TestPurchasesPaid on. Restoring finds nothing to restore.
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
            if (!UnityPurchasing.TestPurchasesPaid)
            {
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }

            // Unity IAP's receipt shape (Store, TransactionID, Payload); the store name says it is a test.
            product.receipt = JsonSerializer.Serialize(new
            {
                Store = "TestStore",
                TransactionID = Guid.NewGuid().ToString("N"),
                ProductId = product.definition.id,
                Payload = payload
            });
            _listener.ProcessPurchase(new PurchaseEventArgs(product));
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
