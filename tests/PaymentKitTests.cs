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
  public class PaymentKitTests : IPaymentListener, IDisposable {
    // Tests only: a store of the test's own, paid or not
    [DllImport("UnityPaymentKit")] static extern void PaymentKitTest_openStore(int paid);

    readonly List<string> events = new List<string>();
    readonly StringWriter output = new StringWriter(), errors = new StringWriter();
    readonly TextWriter stdout = Console.Out, stderr = Console.Error;
    ProductContainer products;
    PurchaseContainer purchase;

    // The host's start: a game object with PaymentObserver on the given platform
    void Start(RuntimePlatform platform, bool paid = false, string name = "PaymentObserver") {
      Console.SetOut(output);
      Console.SetError(errors);
      Application.platform = platform;
      PaymentKit.EventListener = this;
      PaymentKitTest_openStore(paid ? 1 : 0);
      new GameObject(name).AddComponent<PaymentObserver>();
    }

    public void Dispose() {
      Console.SetOut(stdout);
      Console.SetError(stderr);
    }

    [Theory]
    [InlineData(RuntimePlatform.Android, typeof(PaymentAndroid), typeof(GacctAndroidClient))]
    [InlineData(RuntimePlatform.IPhonePlayer, typeof(PaymentIOS), typeof(GacctIOSClient))]
    public void StartPicksPlatformAndRegistersName(RuntimePlatform platform, Type payment, Type gacct) {
      Start(platform, name: "Shop");
      Assert.IsType(payment, PaymentObserver.payment);
      Assert.IsType(gacct, PaymentObserver.gacct);
      PaymentKit.RequestProductDetails(new[] { "coin100" });
      Assert.Equal(new[] { "OnUpdateProductDetails" }, events);
    }

    [Fact]
    public void DesktopReachesNoPlugin() {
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
      PaymentKit.InitAndroid("");
      Assert.Equal(new[] { "OnSetupSucceeded", "OnSetupFailed" }, events);

      Start(RuntimePlatform.IPhonePlayer);
      events.Clear();
      PaymentKit.InitAndroid("KEY");
      Assert.Empty(events);
      Assert.Contains("PaymentKit: Invalid Runtime Player (Expect Android)", errors.ToString());
    }

    [Fact]
    public void ProductDetails() {
      Start(RuntimePlatform.Android);
      PaymentKit.RequestProductDetails(new[] { "coin500", "coin100" });
      Assert.Equal(new[] { "coin500", "coin100" }, Array.ConvertAll(products.Contents, p => p.id));
      Product p0 = products[0];
      Assert.Equal(new object[] { "500 Coins", "A chest of 500 coins", "JPY 480", "JPY", 480.0 },
                   new object[] { p0.localizedTitle, p0.localizedDescription, p0.localizedPrice, p0.currency, p0.price });
      Assert.Contains("paymentkit.payment.csharp.onupdateproductdetails id_0=coin500 localized_title_0=500 Coins", output.ToString());
      Assert.Contains("price_1=120", output.ToString());

      PaymentKit.RequestProductDetails(new[] { "coin100", "gem" });
      Assert.Equal(new[] { "OnUpdateProductDetails", "OnQueryInventoryFailed unknown product: gem" }, events);
    }

    [Fact]
    public void Purchase() {
      Start(RuntimePlatform.Android);
      PaymentKit.StartPayment("coin100");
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
      Assert.Equal(new[] { "OnPurchaseAlreadyOwned coin100", "OnPurchaseFinished False",
                           "OnPurchaseFailed unknown product", "OnPurchaseFinished False" }, events);
    }

    [Fact]
    public void ResumeOnIPhone() {
      Start(RuntimePlatform.IPhonePlayer, paid: true);
      PaymentKit.ResumePayment();
      Assert.Empty(events);
      PaymentKit.StartPayment("coin100");
      string first = purchase[0].orderId;
      PaymentKit.StartPayment("coin1200");
      events.Clear();
      PaymentKit.ResumePayment();
      Assert.Equal(new[] { "OnPurchaseSucceeded", "OnPurchaseFinished True" }, events);
      Assert.Equal(new[] { first, purchase[1].orderId }, Array.ConvertAll(purchase.Contents, p => p.orderId));
      Assert.Equal(new[] { "coin100", "coin1200" }, Array.ConvertAll(purchase.Contents, p => p.productId));
    }

    void IPaymentListener.OnSetupSucceeded(string message) { events.Add("OnSetupSucceeded"); }
    void IPaymentListener.OnSetupFailed(string message) { events.Add("OnSetupFailed"); }
    void IPaymentListener.OnQueryInventoryFailed(string message) { events.Add("OnQueryInventoryFailed " + message); }
    void IPaymentListener.OnUpdateProductDetails(ProductContainer products) { events.Add("OnUpdateProductDetails"); this.products = products; }
    void IPaymentListener.OnPurchaseFailed(string message) { events.Add("OnPurchaseFailed " + message); }
    void IPaymentListener.OnPurchaseCanceled(string message) { events.Add("OnPurchaseCanceled " + message); }
    void IPaymentListener.OnPurchaseAlreadyOwned(string message) { events.Add("OnPurchaseAlreadyOwned " + message); }
    void IPaymentListener.OnPurchaseSucceeded(PurchaseContainer purchase) { events.Add("OnPurchaseSucceeded"); this.purchase = purchase; }
    void IPaymentListener.OnPurchaseDeferred(string productId) { events.Add("OnPurchaseDeferred " + productId); }
    void IPaymentListener.OnPurchaseFinished(bool isSuccess) { events.Add("OnPurchaseFinished " + isSuccess); }
  }
}
