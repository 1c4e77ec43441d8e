/*
 * Platform-neutral purchase API; PaymentObserver picks the iOS or Android subclass, and PaymentKit
 * calls through it.
 */
using UnityEngine;

namespace brameren.Payment {
  public abstract class AbstractPayment {
    public abstract void SetEventListenerName(string name);
    public abstract void RequestProductDetails(string[] productIds);
    public abstract void StartPayment(string productId);
    public abstract void ResumePayment();
  }
}
