/*
 * Tests PaymentKit and the gacct Client end to end against the native UnityPaymentKit library.
 * Start sets the platform, opens the library's test store and creates the observer object, with
 * this class registered as both listeners. It also redirects Console so that Debug output can be
 * searched. Each listener method records the callback as a string in events and keeps its latest
 * container, and the asserts compare those. Dispose puts the original console writers back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;
using brameren.Payment;
using brameren.gacct;

// PaymentObserver and the native stand-in hold static state
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace brameren.Tests {
  public class PaymentKitTests : IPaymentListener, IGacctListener, IDisposable {
    // Tests only: a store of the test's own, paid or not
    [DllImport("UnityPaymentKit")] static extern void PaymentKitTest_openStore(int paid);
    /// <summary>
    /// dup, dup2 and close come from libc and let NativeErrors redirect file descriptor 2 itself.
    /// </summary>
    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int fd2);
    [DllImport("libc")] static extern int close(int fd);
    const string Url = "https://gacct.test/api";

    /// <summary>
    /// One entry per callback, in arrival order. Start does not clear it; the tests call Clear
    /// between phases.
    /// </summary>
    readonly List<string> events = new List<string>();
    readonly StringWriter output = new StringWriter(), errors = new StringWriter();
    /// <summary>
    /// Captured at construction so that Dispose can restore them after Start redirects Console.
    /// </summary>
    readonly TextWriter stdout = Console.Out, stderr = Console.Error;
    ProductContainer products;
    PurchaseContainer purchase;
    ChargeLimitResponse limits;
    VerifyResponse verified;

    // The host's start: a game object with PaymentObserver on the given platform
    void Start(RuntimePlatform platform, bool paid = false, string name = "PaymentObserver") {
      // Debug.Log and Debug.LogError write to Console.Out and Console.Error, so the SendLog lines
      // and the setup errors land in these writers.
      Console.SetOut(output);
      Console.SetError(errors);
      Application.platform = platform;
      PaymentKit.EventListener = this;
      Client.Listener = this;
      // The store is opened before the observer is created, for paid 1 or 0. A store without
      // payment turns purchases into cancellations.
      PaymentKitTest_openStore(paid ? 1 : 0);
      // The GameObject constructor registers the object under its name, and AddComponent runs
      // Awake.
      new GameObject(name).AddComponent<PaymentObserver>();
    }

    // What the native stand-in writes to standard error during the call
    static string NativeErrors(Action call) {
      // Native writes to standard error bypass Console.Error, so the descriptor is swapped at the
      // OS level. dup saves descriptor 2, dup2 points it at a temp file for the call, and the
      // saved copy is restored and closed.
      string path = Path.GetTempFileName();
      using (FileStream file = File.OpenWrite(path)) {
        int saved = dup(2);
        dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
        call();
        // Restored inside the using block, while the file's descriptor is still open.
        dup2(saved, 2);
        close(saved);
      }
      // Read only after the FileStream is disposed, so that everything written is on disk.
      string text = File.ReadAllText(path);
      File.Delete(path);
      return text;
    }

    public void Dispose() {
      Console.SetOut(stdout);
      Console.SetError(stderr);
    }

    [Theory]
    [InlineData(RuntimePlatform.Android, typeof(PaymentAndroid), typeof(GacctAndroidClient))]
    [InlineData(RuntimePlatform.IPhonePlayer, typeof(PaymentIOS), typeof(GacctIOSClient))]
    public void StartPicksPlatformAndRegistersName(RuntimePlatform platform, Type payment, Type gacct) {
      // The object gets a name other than PaymentObserver, yet the request's callback still
      // arrives.
      Start(platform, name: "Shop");
      Assert.IsType(payment, PaymentObserver.payment);
      Assert.IsType(gacct, PaymentObserver.gacct);
      PaymentKit.RequestProductDetails(new[] { "coin100" });
      Assert.Equal(new[] { "OnUpdateProductDetails" }, events);
    }

    [Fact]
    public void DesktopReachesNoPlugin() {
      // payment is static and survives earlier tests, so it is reset through reflection before
      // starting on LinuxPlayer. After that, calls produce no events, only a setup error.
      typeof(PaymentObserver).GetProperty("payment").SetValue(null, null);
      Start(RuntimePlatform.LinuxPlayer);
      PaymentKit.InitAndroid("KEY");
      PaymentKit.StartPayment("coin100");
      Assert.Empty(events);
      Assert.Contains("PaymentKit: Still not be set up", errors.ToString());
    }

    [Fact]
    public void Setup() {
      Start(RuntimePlatform.Android);
      PaymentKit.InitAndroid("KEY");
      // An empty key makes setup fail, so one success and one failure are expected in order.
      PaymentKit.InitAndroid("");
      Assert.Equal(new[] { "OnSetupSucceeded", "OnSetupFailed" }, events);

      Start(RuntimePlatform.IPhonePlayer);
      // Clears the events of the first Start, so that only the iPhone phase is checked. There,
      // InitAndroid raises nothing and logs an error.
      events.Clear();
      PaymentKit.InitAndroid("KEY");
      Assert.Empty(events);
      Assert.Contains("PaymentKit: Invalid Runtime Player (Expect Android)", errors.ToString());
    }

    [Fact]
    public void ProductDetails() {
      Start(RuntimePlatform.Android);
      PaymentKit.RequestProductDetails(new[] { "coin500", "coin100" });
      // Products come back in the order requested, not sorted.
      Assert.Equal(new[] { "coin500", "coin100" }, Array.ConvertAll(products.Contents, p => p.id));
      Product p0 = products[0];
      Assert.Equal(new object[] { "500 Coins", "A chest of 500 coins", "JPY 480", "JPY", 480.0 },
                   new object[] { p0.localizedTitle, p0.localizedDescription, p0.localizedPrice, p0.currency, p0.price });
      // The SendLog line suffixes each key with the product's index: id_0, localized_title_0, and
      // price_1 for the second product.
      Assert.Contains("paymentkit.payment.csharp.onupdateproductdetails id_0=coin500 localized_title_0=500 Coins", output.ToString());
      Assert.Contains("price_1=120", output.ToString());

      PaymentKit.RequestProductDetails(new[] { "coin100", "gem" });
      // events was not cleared. The first entry is from the earlier request; the request with an
      // unknown id adds only the failure.
      Assert.Equal(new[] { "OnUpdateProductDetails", "OnQueryInventoryFailed unknown product: gem" }, events);
    }

    [Fact]
    public void Purchase() {
      Start(RuntimePlatform.Android);
      PaymentKit.StartPayment("coin100");
      // In an unpaid store the purchase is canceled, and every purchase attempt ends with
      // OnPurchaseFinished.
      Assert.Equal(new[] { "OnPurchaseCanceled coin100", "OnPurchaseFinished False" }, events);

      Start(RuntimePlatform.Android, paid: true);
      events.Clear();
      PaymentKit.StartPayment("coin100");
      Assert.Equal(new[] { "OnPurchaseSucceeded", "OnPurchaseFinished True" }, events);
      Assert.Equal("coin100", purchase[0].productId);
      Assert.Contains("paymentkit.payment.csharp.onpurchasesucceeded order_id_0=" + purchase[0].orderId + " product_id_0=coin100", output.ToString());

      events.Clear();
      PaymentKit.StartPayment("coin100");
      PaymentKit.StartPayment("gem");
      // Buying an owned product again gives AlreadyOwned, and an unknown id gives Failed. Each
      // still ends with OnPurchaseFinished False.
      Assert.Equal(new[] { "OnPurchaseAlreadyOwned coin100", "OnPurchaseFinished False",
                           "OnPurchaseFailed unknown product", "OnPurchaseFinished False" }, events);
    }

    [Fact]
    public void ResumeOnIPhone() {
      Start(RuntimePlatform.IPhonePlayer, paid: true);
      // Resuming with no purchases yet raises no callback.
      PaymentKit.ResumePayment();
      Assert.Empty(events);
      PaymentKit.StartPayment("coin100");
      string first = purchase[0].orderId;
      PaymentKit.StartPayment("coin1200");
      // Cleared after both purchases, so that only the resume's callbacks are compared.
      events.Clear();
      PaymentKit.ResumePayment();
      Assert.Equal(new[] { "OnPurchaseSucceeded", "OnPurchaseFinished True" }, events);
      // Resume returns both open purchases in the order bought. The first keeps the order id it
      // had after its own purchase.
      Assert.Equal(new[] { first, purchase[1].orderId }, Array.ConvertAll(purchase.Contents, p => p.orderId));
      Assert.Equal(new[] { "coin100", "coin1200" }, Array.ConvertAll(purchase.Contents, p => p.productId));
    }

    [Fact]
    public void UserAgent() {
      Start(RuntimePlatform.Android);
      Client.SetUserAgent("Game/2.0 (Android 14)");
      // The request line the native side writes to standard error ends in "\n" and carries the
      // agent set earlier.
      string request = NativeErrors(() => Client.SendAge(Url, "ua-token", 2000, 1));
      Assert.Contains("paymentkit.gacct.csharp.SetUserAgent user_agent=Game/2.0 (Android 14)", output.ToString());
      Assert.Equal("GACCT age " + Url + " User-Agent: Game/2.0 (Android 14)\n", request);
    }

    [Fact]
    public void AgeOnIPhone() {
      Start(RuntimePlatform.IPhonePlayer);
      Client.SendAge(Url, "age-token", 2000, 2, 29);
      Client.SendAge(Url, "age-token", 2000, 13);
      Client.SendAge(Url, "", 2000, 1);
      // 2000-02-29 is accepted, month 13 gives 400 "impossible date", and an empty token gives 401
      // "no token".
      Assert.Equal(new[] { "OnAgeResponse False 200", "OnAgeResponse True 400 impossible date", "OnAgeResponse True 401 no token" }, events);
      // The empty token is logged as "token=".
      Assert.Contains("paymentkit.gacct.csharp.SendAge url=" + Url + " token= year=2000", output.ToString());
    }

    // Sets an age that the user reached today, then asks the charge limit of the prices
    void ChargeLimitAt(string token, int age, params double[] prices) {
      // Birth date is exactly age years before today, so the user turns that age today.
      DateTime today = DateTime.Today;
      Client.SendAge(Url, token, today.Year - age, today.Month, today.Day);
      Client.SendChargeLimit(Url, token, "JPY", prices);
    }

    [Fact]
    public void ChargeLimit() {
      Start(RuntimePlatform.Android);
      ChargeLimitAt("limit-token", 15, 3000, 6000);
      Assert.Equal(15, limits.Meta.age);
      // At 15, a price of 3000 is active and 6000 is not. The next calls probe 16 and 20 with
      // other prices.
      Assert.Equal(new[] { "3000 True", "6000 False" }, Array.ConvertAll(limits.Contents, l => l.price + " " + l.active));
      ChargeLimitAt("limit-16", 16, 10000, 10001);
      Assert.Equal(new[] { true, false }, Array.ConvertAll(limits.Contents, l => l.active));
      ChargeLimitAt("limit-20", 20, 100000);
      Assert.Equal(new[] { true }, Array.ConvertAll(limits.Contents, l => l.active));

      Client.SendChargeLimit(Url, "no-age-token", "JPY", new[] { 100.0 });
      // A token that never sent an age gets 400, read from the last event.
      Assert.Equal("OnChargeLimitResponse True 400 no age for this token", events[^1]);
    }

    [Fact]
    public void Verify() {
      Start(RuntimePlatform.Android, paid: true);
      // Two purchases, their product details, and a resume give the open orders and products that
      // SendVerify needs.
      PaymentKit.StartPayment("coin100");
      PaymentKit.StartPayment("coin1200");
      PaymentKit.RequestProductDetails(new[] { "coin100", "coin1200" });
      PaymentKit.ResumePayment();
      PurchaseContainer resumed = purchase;
      Client.SendVerify(Url, "verify-token", resumed, products.Contents);
      Assert.Equal(Array.ConvertAll(resumed.Contents, p => p.orderId + " " + p.productId),
                   Array.ConvertAll(verified.Contents, v => v.orderId + " " + v.productId));
      MetaVerify meta = verified.Meta;
      Assert.Equal(new[] { 0, 1120, 0, 1120 }, new[] { meta.CurrentFreeCoin, meta.CurrentPaidCoin, meta.AdditionalFreeCoin, meta.AdditionalPaidCoin });
      // The token is logged masked as asterisks, and each order is logged with its index.
      Assert.Contains("paymentkit.gacct.csharp.SendVerify url=" + Url + " token=******** order_id_0=" + resumed[0].orderId, output.ToString());

      events.Clear();
      PaymentKit.ResumePayment();
      Client.SendVerify(Url, "verify-token", resumed, products.Contents);
      // Verifying the same orders again is rejected, and the paid total stays at 1120.
      Assert.Equal(new[] { "OnVerifyResponse True 400 order " + resumed[0].orderId + " is not an open order of the products given" }, events);
      Assert.Equal(1120, verified.Meta.CurrentPaidCoin);

      // The verified coins count toward the charge limit
      ChargeLimitAt("verify-token", 15, 3880, 3881);
      Assert.Equal(new[] { true, false }, Array.ConvertAll(limits.Contents, l => l.active));
    }

    [Fact]
    public void VerifyCountsNothingOnError() {
      Start(RuntimePlatform.Android, paid: true);
      PaymentKit.StartPayment("coin100");
      PaymentKit.StartPayment("coin500");
      // coin500 is bought but left out of the products passed, so its order, resumed[1], is the
      // one named in the error.
      PaymentKit.RequestProductDetails(new[] { "coin100" });
      PaymentKit.ResumePayment();
      PurchaseContainer resumed = purchase;
      Client.SendVerify(Url, "unlisted-token", resumed, products.Contents);
      Assert.Equal("OnVerifyResponse True 400 order " + resumed[1].orderId + " is not an open order of the products given", events[^1]);
      // Nothing is counted when any order is rejected.
      Assert.Equal(0, verified.Meta.CurrentPaidCoin);
      PaymentKit.ResumePayment();
      // Both purchases are still open after the failed verify.
      Assert.Equal(2, purchase.Length);
    }

    void IPaymentListener.OnSetupSucceeded(string message) { events.Add("OnSetupSucceeded"); }
    void IPaymentListener.OnSetupFailed(string message) { events.Add("OnSetupFailed"); }
    void IPaymentListener.OnQueryInventoryFailed(string message) { events.Add("OnQueryInventoryFailed " + message); }
    /// <summary>
    /// Keeps the latest container for the asserts. A later callback replaces it.
    /// </summary>
    void IPaymentListener.OnUpdateProductDetails(ProductContainer products) { events.Add("OnUpdateProductDetails"); this.products = products; }
    void IPaymentListener.OnPurchaseFailed(string message) { events.Add("OnPurchaseFailed " + message); }
    void IPaymentListener.OnPurchaseCanceled(string message) { events.Add("OnPurchaseCanceled " + message); }
    void IPaymentListener.OnPurchaseAlreadyOwned(string message) { events.Add("OnPurchaseAlreadyOwned " + message); }
    void IPaymentListener.OnPurchaseSucceeded(PurchaseContainer purchase) { events.Add("OnPurchaseSucceeded"); this.purchase = purchase; }
    void IPaymentListener.OnPurchaseDeferred(string productId) { events.Add("OnPurchaseDeferred " + productId); }
    void IPaymentListener.OnPurchaseFinished(bool isSuccess) { events.Add("OnPurchaseFinished " + isSuccess); }

    /// <summary>
    /// isError and statusCode, plus reasons when not null: "False 200" or "True 401 no token".
    /// </summary>
    static string Answer(GACCTError error) { return error.isError + " " + error.statusCode + (error.reasons != null ? " " + error.reasons : ""); }
    void IGacctListener.OnAgeResponse(AgeResponse response) { events.Add("OnAgeResponse " + Answer(response.Meta.error)); }
    void IGacctListener.OnChargeLimitResponse(ChargeLimitResponse response) { events.Add("OnChargeLimitResponse " + Answer(response.Meta.error)); limits = response; }
    void IGacctListener.OnVerifyResponse(VerifyResponse response) { events.Add("OnVerifyResponse " + Answer(response.Meta.error)); verified = response; }
  }
}
