/*
 * iOS payment backend: it offers the same calls as the Android one, resolved through "__Internal"
 * from native code linked into the app, and has no Init step. PaymentObserver.Awake creates it on
 * iPhone players.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace brameren.Payment {
  public class PaymentIOS : AbstractPayment {
    const string LIBNAME = "__Internal";

    [DllImport(LIBNAME)] private static extern void PaymentKit_setEventListenerName(string name);
    /// <summary>
    /// The length is passed beside the array because the native side cannot recover it from a
    /// pointer; productIds must be non-null.
    /// </summary>
    [DllImport(LIBNAME)] private static extern void PaymentKit_requestProductDetails(string[] productIds, int length);
    [DllImport(LIBNAME)] private static extern void PaymentKit_startPayment(string productId);
    [DllImport(LIBNAME)] private static extern void PaymentKit_resumePayment();

    public PaymentIOS() { }

    public override void SetEventListenerName(string name) {
      PaymentKit_setEventListenerName(name);
    }

    public override void RequestProductDetails(string[] productIds) {
      PaymentKit_requestProductDetails(productIds, productIds.Length);
    }

    public override void StartPayment(string productId) {
      PaymentKit_startPayment(productId);
    }

    public override void ResumePayment() {
      PaymentKit_resumePayment();
    }
  }
}
