/*
 * Runs PaymentKit and the gacct Client from standard input, one command per line, and prints each
 * callback the listeners receive. Main picks the platform from the first argument, registers this
 * object as both listeners, and creates the PaymentObserver game object. Only then does it read
 * lines. Each command goes to PaymentKit or Client, and the results come back through the listener
 * methods below, which print the callback name and its data. The loop ends at end of input, or
 * when an exception escapes a command, since Main catches none.
 */
using System;
using UnityEngine;
using brameren.Payment;
using brameren.gacct;

namespace brameren.Example {
  // Plays the host's part, then a game's calls: one a line of standard input
  class Program : IPaymentListener, IGacctListener {
    static void Main(string[] args) {
      // Enum.Parse<T> matches member names case-sensitively and throws for a name outside the
      // enum, such as "android". With no argument the platform is Android.
      Application.platform = args.Length > 0 ? Enum.Parse<RuntimePlatform>(args[0]) : RuntimePlatform.Android;
      Program program = new Program();
      PaymentKit.EventListener = program;
      Client.Listener = program;
      new GameObject("PaymentObserver").AddComponent<PaymentObserver>();

      string line;
      while ((line = Console.ReadLine()) != null) {
        // RemoveEmptyEntries drops the empty words that runs of spaces would give, so "buy
        // coin100" splits into ["buy", "coin100"]. An empty line gives no words and falls to the
        // "" case.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // With only the command word, arg is "". So "init" alone calls InitAndroid("") and "buy"
        // alone calls StartPayment("").
        string arg = words.Length > 1 ? words[1] : "";
        switch (words.Length > 0 ? words[0] : "") {
          case "init": PaymentKit.InitAndroid(arg); break;
          // words[1..] is every word after the command. It is an empty array for "products" alone.
          case "products": PaymentKit.RequestProductDetails(words[1..]); break;
          case "buy": PaymentKit.StartPayment(arg); break;
          case "resume": PaymentKit.ResumePayment(); break;
          // Takes the rest of the line rather than words[1], so spaces inside the agent survive.
          // Trimming first lines the command word up with the start of the string: "  useragent
          // Game/2.0 (Android 14)" gives "Game/2.0 (Android 14)".
          case "useragent": Client.SetUserAgent(line.Trim().Substring(words[0].Length).Trim()); break;
          case "age":
            // words[2] to words[4] are indexed directly, so a short line throws
            // IndexOutOfRangeException. The day is optional and defaults to 1: "age URL TOKEN 2000
            // 2" sends year 2000, month 2, day 1.
            Client.SendAge(arg, Token(words[2]), int.Parse(words[3]), int.Parse(words[4]), words.Length > 5 ? int.Parse(words[5]) : 1); break;
          // Every word from the fifth on is a price, parsed by double.Parse in the current
          // culture.
          case "limit": Client.SendChargeLimit(arg, Token(words[2]), words[3], Array.ConvertAll(words[4..], double.Parse)); break;
          case "": break;
          default:
            // Unknown commands print the accepted forms instead of calling anything.
            Console.WriteLine("calls: init KEY | products ID... | buy ID | resume | useragent UA | age URL TOKEN YEAR MONTH [DAY] | limit URL TOKEN CURRENCY PRICE...");
            break;
        }
      }
    }

    // "" stands for an empty token
    static string Token(string word) { return word == "\"\"" ? "" : word; }

    public void OnSetupSucceeded(string message) { Console.WriteLine("OnSetupSucceeded " + message); }
    public void OnSetupFailed(string message) { Console.WriteLine("OnSetupFailed " + message); }
    public void OnQueryInventoryFailed(string message) { Console.WriteLine("OnQueryInventoryFailed " + message); }
    public void OnPurchaseFailed(string message) { Console.WriteLine("OnPurchaseFailed " + message); }
    public void OnPurchaseCanceled(string message) { Console.WriteLine("OnPurchaseCanceled " + message); }
    public void OnPurchaseAlreadyOwned(string message) { Console.WriteLine("OnPurchaseAlreadyOwned " + message); }
    public void OnPurchaseDeferred(string productId) { Console.WriteLine("OnPurchaseDeferred " + productId); }
    public void OnPurchaseFinished(bool isSuccess) { Console.WriteLine("OnPurchaseFinished " + isSuccess); }

    /// <summary>
    /// Prints the count, then one pipe-separated row per product in container order.
    /// </summary>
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

    /// <summary>
    /// Shared by the three gacct responses, which each carry a GACCTError in their Meta.
    /// </summary>
    static void PrintError(string response, GACCTError error) {
      Console.WriteLine("{0} isError={1} statusCode={2} reasons={3}", response, error.isError, error.statusCode, error.reasons);
    }

    public void OnAgeResponse(AgeResponse response) { PrintError("OnAgeResponse", response.Meta.error); }

    public void OnChargeLimitResponse(ChargeLimitResponse response) {
      PrintError("OnChargeLimitResponse", response.Meta.error);
      Console.WriteLine("  age {0}", response.Meta.age);
      foreach (ChargeLimit limit in response.Contents) {
        Console.WriteLine("  {0} | active {1}", limit.price, limit.active);
      }
    }

    public void OnVerifyResponse(VerifyResponse response) {
      MetaVerify meta = response.Meta;
      PrintError("OnVerifyResponse", meta.error);
      // The + values are the Additional counts, printed beside the Current totals.
      Console.WriteLine("  coins: free {0} (+{1}) | paid {2} (+{3})", meta.CurrentFreeCoin, meta.AdditionalFreeCoin, meta.CurrentPaidCoin, meta.AdditionalPaidCoin);
      foreach (Verify v in response.Contents) {
        Console.WriteLine("  {0} | {1}", v.orderId, v.productId);
      }
    }
  }
}
