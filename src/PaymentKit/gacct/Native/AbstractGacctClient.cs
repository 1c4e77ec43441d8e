/*
 * Platform-neutral gacct request API; PaymentObserver.Awake creates the iOS or Android subclass,
 * and Client forwards every call to it.
 */
using UnityEngine;
using brameren.Payment;

namespace brameren.gacct {
  public abstract class AbstractGacctClient {
    public abstract void SetUserAgent(string userAgent);
    public abstract void SendAge(string url, string token, int year, int month, int day);
    public abstract void SendChargeLimit(string url, string token, string currency, double[] prices);
    public abstract void SendVerify(string url, string token, PurchaseContainer purchase, Payment.Product[] products);
  }
}
