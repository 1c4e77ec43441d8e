/*
 * Callbacks that PaymentObserver relays from the native layer: string messages pass through
 * unchanged, product and purchase results arrive as containers, and the finished flag is parsed
 * from the text "success".
 */
namespace brameren.Payment {
  public interface IPaymentListener {
    void OnSetupSucceeded(string message);
    void OnSetupFailed(string message);
    void OnQueryInventoryFailed(string message);
    void OnUpdateProductDetails(ProductContainer products);
    void OnPurchaseFailed(string message);
    void OnPurchaseCanceled(string message);
    void OnPurchaseAlreadyOwned(string message);
    void OnPurchaseSucceeded(PurchaseContainer purchase);
    void OnPurchaseDeferred(string productId);
    void OnPurchaseFinished(bool isSuccess);
  }
}
