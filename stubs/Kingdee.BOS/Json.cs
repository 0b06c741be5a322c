// Stand-in for the Kingdee BOS Cloud platform: Kingdee.BOS.JSON, serialising with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.JSON
{
    public class JSONObject : Dictionary<string, object>
    {
        public JSONObject() { }

        public void Put(string key, object value) => this[key] = value;

        public object Get(string key) => TryGetValue(key, out object v) ? v : null;

        public bool TryGetValue<T>(string key, T defaultValue, out T value)
        {
            value = defaultValue;
            if (!TryGetValue(key, out object raw) || raw == null)
            {
                return false;
            }
            value = KDObjectConverter.ConvertTo<T>(raw);
            return true;
        }

        public static JSONObject Parse(string json) => (JSONObject)KDObjectConverter.FromToken(JToken.Parse(json));

        public override string ToString() => KDObjectConverter.SerializeObject(this);
    }

    public class JSONArray : List<object>
    {
        public JSONArray() { }

        public JSONArray(IEnumerable<object> items) : base(items) { }

        public static JSONArray Parse(string json) => string.IsNullOrWhiteSpace(json) ? new JSONArray() : (JSONArray)KDObjectConverter.FromToken(JToken.Parse(json));

        public override string ToString() => KDObjectConverter.SerializeObject(this);
    }

    public static class KDObjectConverter
    {
        public static string SerializeObject(object value) => JsonConvert.SerializeObject(value);

        public static T DeserializeObject<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }
            if (typeof(T) == typeof(JSONObject) || typeof(T) == typeof(JSONArray))
            {
                return (T)FromToken(JToken.Parse(json));
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        internal static T ConvertTo<T>(object raw)
        {
            if (raw is T t)
            {
                return t;
            }
            if (typeof(T) == typeof(JSONArray) && raw is object[] items)
            {
                return (T)(object)new JSONArray(items);
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)(raw is JSONObject || raw is JSONArray ? SerializeObject(raw) : Convert.ToString(raw));
            }
            if (raw is string s && typeof(T) != typeof(string) && (s.StartsWith("{") || s.StartsWith("[")))
            {
                return DeserializeObject<T>(s);
            }
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(raw, target);
        }

        /// <summary>Nested objects and arrays come back as JSONObject / JSONArray.</summary>
        internal static object FromToken(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    var obj = new JSONObject();
                    foreach (var p in o.Properties())
                    {
                        obj[p.Name] = FromToken(p.Value);
                    }
                    return obj;
                case JArray a:
                    // an array inside an array comes back as object[], as the plug-ins' "foreach (object[] row in array)" reads it
                    var arr = new JSONArray();
                    foreach (var item in a)
                    {
                        object value = FromToken(item);
                        arr.Add(value is JSONArray inner ? inner.ToArray() : value);
                    }
                    return arr;
                case JValue v:
                    return v.Value;
                default:
                    return null;
            }
        }
    }
}
