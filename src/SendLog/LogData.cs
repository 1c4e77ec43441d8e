using System.Collections.Generic;

namespace brameren.SendLog {
  // Fields of one log line, kept in the order they were first set
  public class LogData {
    internal readonly List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();

    public string this[string key] {
      set {
        var pair = new KeyValuePair<string, string>(key, value);
        // Setting a key again replaces its value but keeps its first position.
        int i = pairs.FindIndex(p => p.Key == key);
        if (i < 0) pairs.Add(pair); else pairs[i] = pair;
      }
    }
  }
}
