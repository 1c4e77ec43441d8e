/*
 * Receives the three decoded gacct responses that PaymentObserver dispatches to Client.Listener.
 */
namespace brameren.gacct {
  public interface IGacctListener {
    void OnAgeResponse(AgeResponse response);
    void OnChargeLimitResponse(ChargeLimitResponse response);
    void OnVerifyResponse(VerifyResponse response);
  }
}
