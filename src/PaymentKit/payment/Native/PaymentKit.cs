/*
 * Static entry point for purchases: each call first asks PaymentObserver.checkState, which logs an
 * error and returns false before setup, and only then reaches the platform backend. Results come
 * back later, and asynchronously, to EventListener.
 */
#pragma warning disable 0114

using UnityEngine;

namespace brameren.Payment {
  public static class PaymentKit {
    // EventListener
    public static IPaymentListener EventListener { get; set; }

    // Function
    public static void InitAndroid(string publicKey) {
      // Passing Android makes the check also reject every other platform, which guards the cast
      // below.
      if (!PaymentObserver.checkState(RuntimePlatform.Android)) return;
      ((PaymentAndroid)PaymentObserver.payment).Init(publicKey);
    }

    public static void RequestProductDetails(string[] productIds) {
      if (!PaymentObserver.checkState()) return;
      PaymentObserver.payment.RequestProductDetails(productIds);
    }

    public static void ResumePayment() {
      if (!PaymentObserver.checkState()) return;
      PaymentObserver.payment.ResumePayment();
    }

    public static void StartPayment(string productId) {
      if (!PaymentObserver.checkState()) return;
      PaymentObserver.payment.StartPayment(productId);
    }

  }
}
