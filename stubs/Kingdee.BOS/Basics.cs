// Stand-in for the Kingdee BOS Cloud platform: the context, locale texts and exceptions of Kingdee.BOS.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Kingdee.BOS
{
    public class Context
    {
        public long UserId { get; set; } = 100008;
        public CultureInfo UserLocale { get; set; } = new CultureInfo(2052);
        public string DBId { get; set; } = "demo";
        public bool StandardEdition { get; set; }

        public bool IsStandardEdition() => StandardEdition;
    }

    /// <summary>Text per LCID (2052 by default).</summary>
    public class LocaleValue : Dictionary<int, string>
    {
        public LocaleValue() { }

        public LocaleValue(string text, int lcid = 2052)
        {
            this[lcid] = text;
        }

        public new string this[int lcid]
        {
            get => TryGetValue(lcid, out string s) ? s : (lcid == 2052 || Count == 0 ? null : Values.FirstOrDefault());
            set => base[lcid] = value;
        }

        public override string ToString() => this[2052] ?? Values.FirstOrDefault() ?? string.Empty;

        public object Clone()
        {
            var copy = new LocaleValue();
            foreach (var text in this)
            {
                copy[text.Key] = text.Value;
            }
            return copy;
        }

        /// <summary>Joins the other value's text behind this one's, per LCID, with the separator between non-empty parts.</summary>
        public void Merger(LocaleValue other, string separator, bool ignoreEmpty)
        {
            foreach (var text in other ?? new LocaleValue())
            {
                string mine = TryGetValue(text.Key, out string s) ? s : null;
                this[text.Key] = ignoreEmpty && string.IsNullOrEmpty(mine) ? text.Value : mine + separator + text.Value;
            }
        }

        public static explicit operator string(LocaleValue value) => value?.ToString();
    }

    public class KDException : Exception
    {
        public KDException(string code, string message) : base(message)
        {
        }
    }

    public class KDBusinessException : KDException
    {
        public KDBusinessException(string code, string message) : base(code, message) { }
    }
}
