using System;
using UnityEngine;
using UnityEngine.Purchasing;
using Heroes.Common.Balance;
using Heroes.Client.NetworkClient;
using Heroes.Common.Operations;
using System.Collections.Generic;
using Heroes.Common.NetworkFramework;

#if UNITY_IOS && !UNITY_EDITOR
#endif

public class PurchaseManager : MonoBehaviour, IStoreListener
{
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    private Action<bool> _onFinished;
    
    private List<Action> _requests = new List<Action>();
    
    public void Register()
    {
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }
    
    public void InitializePurchasing()
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            return;
        }

        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.useCloudCatalog = false;
        
		foreach (ShopData shopData in Balance.ShopBalance.Data) 
        {
            if (shopData.IsInAppPurchase)
            {
                var id = shopData.AndroidProductId;

                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    id = shopData.IosProductId;
                }

                builder.AddProduct(id, ProductType.Consumable);          
            }
        }

        UnityPurchasing.Initialize(this, builder);
    }

    public void GetProductPrice(ShopData shopData, Action<string> onResult)
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            onResult(shopData.InAppPurchaseVirtualPrice + "$!");
            return;
        }

        _requests.Add(() =>
        {
            var id = shopData.AndroidProductId;

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                id = shopData.IosProductId;
            }

            var product = m_StoreController.products.WithID(id);

            if(product != null && product.metadata != null && product.metadata.localizedPriceString != null)
            {
                onResult(product.metadata.localizedPriceString);
            }
            else
            {
                onResult("???");
            }
        });

        ReplyRequests();
    }

    private void ReplyRequests()
    {
        if (IsInitialized())
        {
            foreach (Action request in _requests)
            {
                request();
            }

            _requests.Clear();
        }
    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }
    
    public void Purchase(ShopData shopData, Action<bool> onFinished)
    {
        var id = shopData.AndroidProductId;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            id = shopData.IosProductId;
        }

        try
        {
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(id);

                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                    _onFinished = onFinished;

                    GameManager.Instance.SetUpdateStopTime(Heroes.Common.NetworkFramework.Time.FromSeconds(Environment.TickCount / 1000) + Heroes.Common.NetworkFramework.Time.FromSeconds(120));

                    m_StoreController.InitiatePurchase(product, Heroes.Common.Balance.Balance.CommonBalance.Payload);
                    return;
                }
                else
                {
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            else
            {
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }
        catch (Exception e)
        {
            Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
        }

        onFinished(false);
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result +
                    ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        ReplyRequests();
    }
    
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }
    
    
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.Log(string.Format("ProcessPurchase. Product: '{0}'", args.purchasedProduct.definition.id));
		OnProductPurchased( args );
        return PurchaseProcessingResult.Pending;
    }
    
    
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));

        if (_onFinished != null)
        {
            _onFinished(false);
            _onFinished = null;
        }
    }

    private void OnProductPurchased(PurchaseEventArgs purchase)
    {
        var operation = new InAppPurchaseRequest();
        operation.Receipt = purchase.purchasedProduct.receipt;

        GameManager.NetworkConnection.Protocol.SendBsonOperation(operation, (OperationResponse response) =>
        {
            var purchaseResponse = response.Extract<InAppPurchaseResponse>();
            var shopData = Balance.ShopBalance.GetData(purchaseResponse.ShopItemId);

            if (purchaseResponse.Result == InAppPurchaseResponse.State.Purchased)
            {
                if (shopData != null)
                {
                    shopData.Apply(GameManager.NetworkConnection.PrivateProfile, false);
                }

                m_StoreController.ConfirmPendingPurchase(purchase.purchasedProduct);                
            }
            else if (purchaseResponse.Result == InAppPurchaseResponse.State.InvalidReceipt)
            {
                m_StoreController.ConfirmPendingPurchase(purchase.purchasedProduct);
            }

            if (_onFinished != null)
            {
                _onFinished(true);
                _onFinished = null;
            }
        });
    }
}
