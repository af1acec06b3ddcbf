// Stand-in for the fastJSON library (not served by any package registry).
// Only the members the project calls: JSON.Instance.Parse and JSON.Instance.ToJSON.
// The parsing and writing are handed on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace fastJSON {
  public class JSON {
    public static readonly JSON Instance = new JSON();

    /// Objects become Dictionary<string,object>, arrays List<object>, whole numbers long,
    /// other numbers double.
    public object Parse(string json) {
      using (JsonDocument doc = JsonDocument.Parse(json)) {
        return ToObject(doc.RootElement);
      }
    }

    public string ToJSON(object obj) {
      return JsonSerializer.Serialize(obj);
    }

    private static object ToObject(JsonElement e) {
      switch (e.ValueKind) {
      case JsonValueKind.Object:
        Dictionary<string, object> d = new Dictionary<string, object>();
        foreach (JsonProperty p in e.EnumerateObject()) {
          d[p.Name] = ToObject(p.Value);
        }
        return d;
      case JsonValueKind.Array:
        List<object> l = new List<object>();
        foreach (JsonElement i in e.EnumerateArray()) {
          l.Add(ToObject(i));
        }
        return l;
      case JsonValueKind.String:
        return e.GetString();
      case JsonValueKind.Number:
        long n;
        if (e.TryGetInt64(out n)) {
          return n;
        }
        return e.GetDouble();
      case JsonValueKind.True:
        return true;
      case JsonValueKind.False:
        return false;
      default:
        return null;
      }
    }
  }
}
