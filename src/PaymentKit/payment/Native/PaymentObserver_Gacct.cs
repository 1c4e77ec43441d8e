/*
 * Gacct callbacks: each one decodes the hex pointer in message into its response type, which frees
 * the native buffer, then passes the response to Client.Listener, which must already be set.
 */
using brameren.gacct;

namespace brameren.Payment {
  public partial class PaymentObserver {
    // Gacct Listener
    protected virtual void __GACCT__OnAgeResponse(string message) {
      AgeResponse response = new AgeResponse(getIntPtr(message));
      Client.Listener.OnAgeResponse(response);
    }

    protected virtual void __GACCT__OnChargeLimitResponse(string message) {
      ChargeLimitResponse response = new ChargeLimitResponse(getIntPtr(message));
      Client.Listener.OnChargeLimitResponse(response);
    }

    protected virtual void __GACCT__OnVerifyResponse(string message) {
      VerifyResponse response = new VerifyResponse(getIntPtr(message));
      Client.Listener.OnVerifyResponse(response);
    }
  }
}
