// Stand-in for the Unity engine: only the members PaymentKit calls, and the host's part
// (AddComponent calls Awake; UnitySendMessage reaches the named object's components).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine {
  public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

  /// <summary>
  /// The platform can be set here, while Unity's Application.platform is read-only.
  /// </summary>
  public static class Application {
    // Set by the host, which picks the player
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
  }

  public static class Debug {
    public static void Log(object message) { Console.Out.WriteLine(message); }
    public static void LogError(object message) { Console.Error.WriteLine(message); }
  }

  public class MonoBehaviour {
    public GameObject gameObject { get; internal set; }
  }

  public class GameObject {
    delegate void SendMessageFn(string objectName, string methodName, string message);
    [DllImport("UnityPaymentKit")] static extern void UnityStub_setSendMessage(SendMessageFn fn);

    // The live objects by name, and the engine's UnitySendMessage, kept alive for the plug-in
    static readonly Dictionary<string, GameObject> live = new Dictionary<string, GameObject>();
    static readonly SendMessageFn sendMessage = UnitySendMessage;
    static bool handedOn;

    readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
    public string name { get; }

    public GameObject(string name) {
      this.name = name;
      // A later object of the same name replaces this one for UnitySendMessage, while Unity keeps
      // both.
      live[name] = this;
    }

    public T AddComponent<T>() where T : MonoBehaviour, new() {
      if (!handedOn) {
        UnityStub_setSendMessage(sendMessage);
        handedOn = true;
      }
      T component = new T();
      component.gameObject = this;
      components.Add(component);
      Call(component, "Awake", new object[0]);
      return component;
    }

    static void UnitySendMessage(string objectName, string methodName, string message) {
      GameObject target;
      if (!live.TryGetValue(objectName, out target)) return;
      foreach (var component in target.components.ToArray()) {
        Call(component, methodName, new object[] { message });
      }
    }

    static void Call(MonoBehaviour component, string methodName, object[] args) {
      var method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      if (method == null) return;
      try {
        method.Invoke(component, args);
      } catch (TargetInvocationException e) {
        // As Unity does, a handler's exception is logged and the caller goes on
        Debug.LogError(e.InnerException);
      }
    }
  }
}

namespace AOT {
  [AttributeUsage(AttributeTargets.Method)]
  public class MonoPInvokeCallbackAttribute : Attribute {
    public MonoPInvokeCallbackAttribute(Type type) { }
  }
}
