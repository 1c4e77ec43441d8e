/*
 * Unity component that picks the platform backends when it wakes and holds them in static
 * properties used by PaymentKit and Client. Its partial halves receive native callbacks as strings
 * and turn hex pointers into decoded containers. On platforms other than iOS and Android nothing
 * is assigned, so checkState keeps rejecting calls.
 */
using UnityEngine;
using System;
using brameren.gacct;
using brameren.SendLog;

namespace brameren.Payment {
  public partial class PaymentObserver : MonoBehaviour {
    static public AbstractPayment payment { get; private set; }
    static public AbstractGacctClient gacct { get; private set; }

    // When PaymentObserver wake.
    void Awake() {
      RuntimePlatform platform = Application.platform;
      switch(platform) {
        case RuntimePlatform.IPhonePlayer: {
          var pay_ios = new PaymentIOS();
          payment = pay_ios;
          gacct = new GacctIOSClient(pay_ios);
          break;
        }
        case RuntimePlatform.Android: {
          var pay_android = new PaymentAndroid();
          payment = pay_android;
          gacct = new GacctAndroidClient(pay_android);
          break;
        }
        default:break;
      }
      if (payment != null) {
        // The native layer is given this GameObject's name so it can address the callback methods
        // on this object.
        payment.SetEventListenerName(gameObject.name);
      }
    }

    // Handle check state
    static public bool checkState(RuntimePlatform? platform = null) {
      if (payment == null) {
        Debug.LogError("PaymentKit: Still not be set up");
        return false;
      } else if (platform != null && Application.platform != platform) {
        Debug.LogError(String.Format("PaymentKit: Invalid Runtime Player (Expect {0})", platform));
        return false;
      }
      return true;
    }

    // Hex string to intPtr.
    static public IntPtr getIntPtr(string ptr) {
      // Parses the pointer as base-16 text; for example, "1A2B" gives 6699.
      return (IntPtr)Convert.ToInt64(ptr, 16);
    }
  }
}
