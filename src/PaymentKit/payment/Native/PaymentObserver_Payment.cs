/*
 * Payment callbacks from the native layer: text messages go straight to PaymentKit.EventListener.
 * Product and purchase results arrive as hex pointers, are decoded into containers, are logged
 * field by field with an index suffix, and are then handed on. EventListener must be set before
 * any callback fires.
 */
using brameren.SendLog;

namespace brameren.Payment {
  public partial class PaymentObserver {
    // EventListener
    protected void __PaymentKit__OnSetupSucceeded(string message) {
      PaymentKit.EventListener.OnSetupSucceeded(message);
    }

    protected void __PaymentKit__OnSetupFailed(string message) {
      PaymentKit.EventListener.OnSetupFailed(message);
    }

    protected void __PaymentKit__OnQueryInventoryFailed(string message) {
      PaymentKit.EventListener.OnQueryInventoryFailed(message);
    }

    protected void __PaymentKit__OnUpdateProductDetails(string message) {
      // Decoding frees the native buffer, so the pointer in message can be used only once.
      ProductContainer products = new ProductContainer(getIntPtr(message));

      LogData log = new LogData();
      for (int i = 0, count = products.Length; i < count; i++) {
        Product p = products[i];
        // Keys carry the product index, so the second product's id is logged under id_1.
        log["id_" + i] = p.id;
        log["localized_title_" + i] = p.localizedTitle;
        log["localized_description_" + i] = p.localizedDescription;
        log["localized_price_" + i] = p.localizedPrice;
        log["currency_" + i] = p.currency;
        log["price_" + i] = p.price.ToString();
      }
      SendLogKit.PostLog(log, "paymentkit.payment.csharp.onupdateproductdetails");

      PaymentKit.EventListener.OnUpdateProductDetails(products);
    }

    protected void __PaymentKit__OnPurchaseFailed(string message) {
      PaymentKit.EventListener.OnPurchaseFailed(message);
    }

    protected void __PaymentKit__OnPurchaseCanceled(string message) {
      PaymentKit.EventListener.OnPurchaseCanceled(message);
    }

    protected void __PaymentKit__OnPurchaseAlreadyOwned(string message) {
      PaymentKit.EventListener.OnPurchaseAlreadyOwned(message);
    }

    /// <summary>
    /// Unlike the other handlers, this one receives a product id rather than a message.
    /// </summary>
    protected void __PaymentKit__OnPurchaseDeferred(string productId) {
      PaymentKit.EventListener.OnPurchaseDeferred(productId);
    }

    protected void __PaymentKit__OnPurchaseFinished(string isSuccess) {
      // Only the exact, case-sensitive text "success" counts as true; anything else, including
      // null, gives false.
      PaymentKit.EventListener.OnPurchaseFinished(isSuccess == "success");
    }

    protected void __PaymentKit__OnPurchaseSucceeded(string message) {
      PurchaseContainer purchases = new PurchaseContainer(getIntPtr(message));

      LogData log = new LogData();
      for (int i = 0, count = purchases.Length; i < count; i++) {
        Purchase pu = purchases[i];
        // Null purchase fields become "" in the log only, and the container itself is passed on
        // unchanged.
        log["order_id_" + i] = pu.orderId != null ? pu.orderId : "";
        log["product_id_" + i] = pu.productId != null ? pu.productId : "";
        log["data_" + i] = pu.data != null ? pu.data : "";
        log["android_signature_" + i] = pu.androidSignature != null ? pu.androidSignature : "";
      }
      SendLogKit.PostLog(log, "paymentkit.payment.csharp.onpurchasesucceeded");

      PaymentKit.EventListener.OnPurchaseSucceeded(purchases);
    }
  }
}
