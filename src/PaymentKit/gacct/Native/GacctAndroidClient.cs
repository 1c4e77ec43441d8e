/*
 * Android binding of the gacct client: each override passes its arguments straight to an export of
 * the native UnityPaymentKit library and adds the element counts that raw arrays lose when
 * marshaled. PaymentObserver.Awake creates it with the same PaymentAndroid that it installs as the
 * payment backend.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using brameren.Payment;

namespace brameren.gacct {
  public class GacctAndroidClient : AbstractGacctClient {
    const string LIBNAME = "UnityPaymentKit";

    [DllImport(LIBNAME)] private static extern void GACCT_setUserAgent(string userAgent);
    [DllImport(LIBNAME)] private static extern void GACCT_sendAge(string url, string token, int year, int month, int day);
    /// <summary>
    /// The native side receives prices as a bare double pointer, so count tells it how many values
    /// to read.
    /// </summary>
    [DllImport(LIBNAME)] private static extern void GACCT_sendChargeLimit(string url, string token, string currency, double[] prices, int count);
    [DllImport(LIBNAME)] private static extern void GACCT_sendVerify(string url, string token,
                                                                     MetaPurchase[] meta,
                                                                     brameren.Payment.Purchase[] purchases, int purchaseCount,
                                                                     brameren.Payment.Product[] products, int productCount);

    PaymentAndroid payment = null;


    // Constructor
    public GacctAndroidClient(PaymentAndroid payment) {
      this.payment = payment;
    }

    public override void SetUserAgent(string userAgent) {
      GACCT_setUserAgent(userAgent);
    }

    public override void SendAge(string url, string token, int year, int month, int day) {
      GACCT_sendAge(url, token, year, month, day);
    }

    public override void SendChargeLimit(string url, string token, string currency, double[] prices) {
      GACCT_sendChargeLimit(url, token, currency, prices, prices.Length);
    }

    public override void SendVerify(string url, string token, PurchaseContainer purchase, Payment.Product[] products) {
      // The purchase meta is wrapped in a one-element array to fit the array parameter, and the
      // purchase and product arrays are sent with their lengths, so both must be non-null.
      GACCT_sendVerify(url, token,
                       new MetaPurchase[] { purchase.Meta },
                       purchase.Contents, purchase.Contents.Length,
                       products, products.Length);
    }
  }
}
