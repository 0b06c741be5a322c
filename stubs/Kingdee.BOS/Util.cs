// Stand-in for the Kingdee BOS Cloud platform: Kingdee.BOS.Util and Kingdee.BOS.Resource.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Kingdee.BOS.Util
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HotUpdateAttribute : Attribute { }

    public static class ObjectUtils
    {
        public static string Object2String(object value) => value == null ? null : value.ToString();

        public static string GetString(object value) => value == null ? string.Empty : value.ToString();

        public static bool IsNullOrEmpty(object value) => value == null || value.ToString().Length == 0;

        public static bool IsNullOrEmptyOrWhiteSpace(object value) => value == null || string.IsNullOrWhiteSpace(value.ToString());

        public static long Object2Int64(object value, long defaultValue = 0)
        {
            return value != null && long.TryParse(value.ToString(), out long result) ? result : defaultValue;
        }

        public static bool Object2Bool(object value, bool defaultValue = false)
        {
            if (value is bool b)
            {
                return b;
            }
            string s = Object2String(value);
            if (string.IsNullOrWhiteSpace(s))
            {
                return defaultValue;
            }
            if (bool.TryParse(s, out bool result))
            {
                return result;
            }
            return s == "1" ? true : s == "0" ? false : defaultValue;
        }
    }

    public static class StringUtils
    {
        public static bool EqualsIgnoreCase(this string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static bool IsEmpty(string value) => string.IsNullOrEmpty(value);

        /// <summary>The part at the index of the text split by the separator, else the whole text.</summary>
        public static string GetString(string text, int index, string separator)
        {
            string[] parts = (text ?? string.Empty).Split(new[] { separator }, StringSplitOptions.None);
            return index < parts.Length ? parts[index] : text;
        }
    }

    public static class ListUtils
    {
        public static bool IsEmpty<T>(IEnumerable<T> items) => items == null || !items.Any();
    }

    public static class JsonUtil
    {
        public static string Serialize(object value, bool ignoreNull = false)
        {
            var settings = new JsonSerializerSettings { NullValueHandling = ignoreNull ? NullValueHandling.Ignore : NullValueHandling.Include };
            return JsonConvert.SerializeObject(value, settings);
        }
    }
}

namespace Kingdee.BOS.Resource
{
    public enum SubSystemType
    {
        BOS,
        BASE,
        WF,
        IBPM
    }

    public static class ResManager
    {
        /// <summary>The text itself: this host has one language; args fill its {0}… places.</summary>
        public static string LoadKDString(string text, string id, SubSystemType subSystem = SubSystemType.BOS, params object[] args)
        {
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }
    }
}
