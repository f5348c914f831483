// Stand-in for Unity IAP's result enums (UnityEngine.Purchasing): PurchaseFailureReason, PurchaseProcessingResult,
// InitializationFailureReason.
namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Unity IAP has more reasons, numbered differently.
    /// </summary>
    public enum PurchaseFailureReason
    {
        PaymentDeclined,
        UserCancelled,
        DuplicateTransaction
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }
}
