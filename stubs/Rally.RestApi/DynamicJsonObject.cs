// Stand-in for Rally.RestApi.DynamicJsonObject: a JSON object whose indexer returns dynamic values
// (a missing key reads as null, nested objects as DynamicJsonObject, arrays as ArrayList).
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Rally.RestApi
{
  public class DynamicJsonObject : DynamicObject
  {
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

    public dynamic this[string name]
    {
      get { object value; return _values.TryGetValue(name, out value) ? value : null; }
      set { _values[name] = value; }
    }

    internal static object From(JToken token)
    {
      switch (token.Type)
      {
        case JTokenType.Object:
          var obj = new DynamicJsonObject();
          foreach (var property in ((JObject)token).Properties()) obj._values[property.Name] = From(property.Value);
          return obj;
        case JTokenType.Array:
          return new ArrayList(token.Select(From).ToList());
        default:
          return ((JValue)token).Value;
      }
    }

    /// <summary>
    /// Writes a value as JSON. Strings go out as given, with only control characters escaped:
    /// callers escape backslashes and quotes themselves.
    /// </summary>
    internal static string Write(object value)
    {
      if (value == null) return "null";
      if (value is string) return "\"" + Regex.Replace((string)value, "[\\x00-\\x1f]", m => "\\u" + ((int)m.Value[0]).ToString("x4")) + "\"";
      if (value is bool) return (bool)value ? "true" : "false";
      if (value is DynamicJsonObject) return "{" + string.Join(",", ((DynamicJsonObject)value)._values.Select(p => Write(p.Key) + ":" + Write(p.Value))) + "}";
      if (value is IEnumerable) return "[" + string.Join(",", ((IEnumerable)value).Cast<object>().Select(Write)) + "]";
      return string.Format(CultureInfo.InvariantCulture, "{0}", value);
    }
  }
}
