// Stand-in for the GalroVex cloud server: JSON helpers (case-insensitive reads, camelCase keys, ISO dates).
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace GalroVexCloud
{
    public static class Json
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        static readonly CamelCaseNamingStrategy Camel = new CamelCaseNamingStrategy();

        // Parses JSON text, leaving dates as strings and turning every key into camelCase.
        public static JToken Parse(string text) => Normalize(JsonConvert.DeserializeObject<JToken>(text, Settings));

        static JToken Normalize(JToken token)
        {
            if (token is JObject o)
            {
                var n = new JObject();
                foreach (var p in o.Properties()) n[Camel.GetPropertyName(p.Name, false)] = Normalize(p.Value);
                return n;
            }
            if (token is JArray a) return new JArray(a.Select(Normalize));
            return token;
        }

        public static JToken Get(JObject o, string name) => o?.GetValue(name, StringComparison.OrdinalIgnoreCase);

        public static string Str(JObject o, string name) =>
            Get(o, name) is JValue v && v.Type != JTokenType.Null ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : null;

        public static int? Int(JObject o, string name) => int.TryParse(Str(o, name), out var i) ? i : null;

        public static void Set(JObject o, string name, JToken value)
        {
            var p = o.Properties().FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (p != null) p.Value = value ?? JValue.CreateNull();
            else o[name] = value ?? JValue.CreateNull();
        }

        public static JArray Arr(JObject o, string name)
        {
            if (Get(o, name) is JArray a) return a;
            a = new JArray();
            Set(o, name, a);
            return a;
        }

        public static JObject ById(JToken list, string id) =>
            id == null ? null : (list as JArray)?.OfType<JObject>().FirstOrDefault(x => Str(x, "id") == id);

        public static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);

        // Adds item to list, keeping its id if it has one, else giving it a new one. An entry with the same
        // id takes the item's non-null fields (so a note that an upload created keeps its attachment).
        public static string Upsert(JArray list, JObject item, string prefix)
        {
            var id = Str(item, "id");
            if (string.IsNullOrEmpty(id))
            {
                item.Remove("id");
                item.AddFirst(new JProperty("id", id = NewId(prefix)));
            }
            var existing = ById(list, id);
            if (existing != null) Merge(existing, item, false);
            else list.Add(item);
            return id;
        }

        // Copies every non-null property of source except "id" (and, if scalarsOnly, except objects and arrays).
        public static void Merge(JObject target, JObject source, bool scalarsOnly, params string[] skip)
        {
            foreach (var p in source.Properties())
            {
                if (p.Value.Type == JTokenType.Null || string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase)) continue;
                if (skip.Contains(p.Name, StringComparer.OrdinalIgnoreCase) || (scalarsOnly && !(p.Value is JValue))) continue;
                Set(target, p.Name, p.Value.DeepClone());
            }
        }

        public static string Date(DateTime utc) => utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

        public static DateTime? ParseDate(JToken token)
        {
            var s = token is JValue v && v.Type != JTokenType.Null ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : null;
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : null;
        }
    }
}
