/*
 * Writes one Debug.Log line: the tag, then " key=value" for each LogData pair in insertion order.
 * The string overload wraps a single pair.
 */
using System.Text;
using UnityEngine;

namespace brameren.SendLog {
  public static class SendLogKit {
    // One line: the tag, then key=value for each pair
    public static void PostLog(LogData log, string tag) {
      var line = new StringBuilder(tag);
      foreach (var pair in log.pairs) {
        line.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
      }
      Debug.Log(line.ToString());
    }

    public static void PostLog(string key, string value, string tag) {
      LogData log = new LogData();
      log[key] = value;
      PostLog(log, tag);
    }
  }
}
