/*
 * Static front end for the gacct requests: each method first posts a log entry describing its
 * arguments through SendLogKit, then forwards the same arguments to the platform client held in
 * PaymentObserver.gacct. Results do not come back from these calls; they arrive later through
 * PaymentObserver, which hands the decoded responses to Listener. PaymentObserver.Awake must
 * already have run on iOS or Android, the only cases that assign gacct.
 */
using UnityEngine;
using brameren.Payment;
using brameren.SendLog;

namespace brameren.gacct {
  public static class Client {
    /// <summary>
    /// Must be set before any response arrives, because PaymentObserver calls it directly.
    /// </summary>
    public static IGacctListener Listener { set; get; }

    public static void SetUserAgent(string userAgent) {
      SendLogKit.PostLog("user_agent", userAgent, "paymentkit.gacct.csharp.SetUserAgent");
      PaymentObserver.gacct.SetUserAgent(userAgent);
    }

    public static void SendAge(string url, string token, int year, int month, int day = 1) {
      LogData log = new LogData();
      log["url"] = url;
      // Only whether a token exists is logged: null or empty becomes "", and anything else becomes
      // the fixed mask.
      log["token"] = string.IsNullOrEmpty(token) ? "" : "********";
      log["year"] = year.ToString();
      log["month"] = month.ToString();
      log["day"] = day.ToString();
      SendLogKit.PostLog(log, "paymentkit.gacct.csharp.SendAge");

      PaymentObserver.gacct.SendAge(url, token, year, month, day);
    }

    public static void SendChargeLimit(string url, string token, string currency, double[] prices) {
      LogData log = new LogData();
      log["url"] = url;
      log["token"] = string.IsNullOrEmpty(token) ? "" : "********";
      log["currency"] = currency;
      // Each price gets its own indexed key, so {1.5, 3} logs price_0 and price_1; prices must not
      // be null.
      for (int i = 0, count = prices.Length; i < count; i++) {
        log["price_" + i] = prices[i].ToString();
      }
      SendLogKit.PostLog(log, "paymentkit.gacct.csharp.SendChargeLimit");

      PaymentObserver.gacct.SendChargeLimit(url, token, currency, prices);
    }

    public static void SendVerify(string url, string token, PurchaseContainer purchase, Payment.Product[] products) {
      LogData log = new LogData();
      log["url"] = url;
      log["token"] = string.IsNullOrEmpty(token) ? "" : "********";
      // Purchase fields are logged with null replaced by "", and the product loop below reuses the
      // same index numbering under its own keys.
      for (int i = 0, count = purchase.Length; i < count; i++) {
        log["order_id_" + i] = purchase[i].orderId != null ? purchase[i].orderId : "";
        log["product_id_" + i] = purchase[i].productId != null ? purchase[i].productId : "";
        log["data_" + i] = purchase[i].data != null ? purchase[i].data : "";
        log["android_signature_" + i] = purchase[i].androidSignature != null ? purchase[i].androidSignature : "";
      }
      for (int i = 0, count = products.Length; i < count; i++) {
        log["id_" + i] = products[i].id;
        log["localized_title_" + i] = products[i].localizedTitle;
        log["localized_description_" + i] = products[i].localizedDescription;
        log["localized_price_" + i] = products[i].localizedPrice;
        log["currency_" + i] = products[i].currency;
        log["price_" + i] = products[i].price.ToString();
      }
      SendLogKit.PostLog(log, "paymentkit.gacct.csharp.SendVerify");

      PaymentObserver.gacct.SendVerify(url, token, purchase, products);
    }
  }
}
