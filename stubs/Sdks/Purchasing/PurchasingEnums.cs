// Stand-in for Unity IAP (UnityEngine.Purchasing): the enums the client names.
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum InitializationFailureReason
    {
        // Never reported here: the stand-in's initialization always succeeds.
        PurchasingUnavailable
    }

    public enum PurchaseProcessingResult
    {
        Pending
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }
}
