using System;
using UnityEngine;
using brameren.Payment;

namespace brameren.Example {
  // Plays the host's part, then a game's calls: one a line of standard input
  class Program : IPaymentListener {
    static void Main(string[] args) {
      Application.platform = args.Length > 0 ? Enum.Parse<RuntimePlatform>(args[0]) : RuntimePlatform.Android;
      PaymentKit.EventListener = new Program();
      new GameObject("PaymentObserver").AddComponent<PaymentObserver>();

      string line;
      while ((line = Console.ReadLine()) != null) {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1] : "";
        switch (words.Length > 0 ? words[0] : "") {
          case "init": PaymentKit.InitAndroid(arg); break;
          case "products": PaymentKit.RequestProductDetails(words[1..]); break;
          case "buy": PaymentKit.StartPayment(arg); break;
          case "resume": PaymentKit.ResumePayment(); break;
          case "": break;
          default: Console.WriteLine("calls: init KEY | products ID... | buy ID | resume"); break;
        }
      }
    }

    public void OnSetupSucceeded(string message) { Console.WriteLine("OnSetupSucceeded " + message); }
    public void OnSetupFailed(string message) { Console.WriteLine("OnSetupFailed " + message); }
    public void OnQueryInventoryFailed(string message) { Console.WriteLine("OnQueryInventoryFailed " + message); }
    public void OnPurchaseFailed(string message) { Console.WriteLine("OnPurchaseFailed " + message); }
    public void OnPurchaseCanceled(string message) { Console.WriteLine("OnPurchaseCanceled " + message); }
    public void OnPurchaseAlreadyOwned(string message) { Console.WriteLine("OnPurchaseAlreadyOwned " + message); }
    public void OnPurchaseDeferred(string productId) { Console.WriteLine("OnPurchaseDeferred " + productId); }
    public void OnPurchaseFinished(bool isSuccess) { Console.WriteLine("OnPurchaseFinished " + isSuccess); }

    public void OnUpdateProductDetails(ProductContainer products) {
      Console.WriteLine("OnUpdateProductDetails " + products.Length);
      foreach (Product p in products.Contents) {
        Console.WriteLine("  {0} | {1} | {2} | {3} | {4} | {5}", p.id, p.localizedTitle, p.localizedDescription, p.localizedPrice, p.currency, p.price);
      }
    }

    public void OnPurchaseSucceeded(PurchaseContainer purchase) {
      Console.WriteLine("OnPurchaseSucceeded " + purchase.Length);
      foreach (Purchase p in purchase.Contents) {
        Console.WriteLine("  {0} | {1} | {2} | {3}", p.orderId, p.productId, p.data, p.androidSignature);
      }
    }
  }
}
