// Stand-in for the Kingdee BOS Cloud platform: dynamic texts, texts with {key} places filled from an expression
// context (Kingdee.BOS.Core.Util), and the variables a bill offers to them (DynamicTextServiceHelper).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Scripting;

namespace Kingdee.BOS.Core.Util
{
    /// <summary>A text with {key} places.</summary>
    public class DynamicText
    {
        private readonly string _text;

        public DynamicText(string text)
        {
            _text = text ?? string.Empty;
        }

        /// <summary>
        /// The text with each {key} replaced by the context's value of that key (null gives ""); a key the context
        /// has no value for, and a '{' without its '}', stay as written.
        /// </summary>
        public string Parse(ExpressionContext context)
        {
            var result = new StringBuilder();
            int i = 0;
            while (i < _text.Length)
            {
                int open = _text.IndexOf('{', i);
                if (open < 0)
                {
                    break;
                }
                int close = _text.IndexOf('}', open + 1);
                if (close < 0)
                {
                    break;
                }
                int innerOpen = _text.IndexOf('{', open + 1, close - open - 1);
                if (innerOpen >= 0)
                {
                    // "{a {b}": the place is the inner one
                    result.Append(_text, i, innerOpen - i);
                    i = innerOpen;
                    continue;
                }
                result.Append(_text, i, open - i);
                string key = _text.Substring(open + 1, close - open - 1);
                if (key.Length > 0 && context != null && context.GetFieldValue(key, out object value))
                {
                    result.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                else
                {
                    result.Append(_text, open, close - open + 1);
                }
                i = close + 1;
            }
            result.Append(_text, i, _text.Length - i);
            return result.ToString();
        }
    }
}

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>A variable a dynamic text of a bill can hold: a field of the bill.</summary>
    public class DynamicTextVar
    {
        /// <summary>"BillHead" for a field of the head (or a sub-head), else the key of the field's entry.</summary>
        public string Type { get; set; }

        /// <summary>The caption of the field's entity.</summary>
        public string TypeName { get; set; }

        /// <summary>The field key, written {Key} in the text.</summary>
        public string Key { get; set; }

        /// <summary>The caption of the field.</summary>
        public string Text { get; set; }

        /// <summary>The full caption: entity caption.field caption.</summary>
        public string KeyNameText { get; set; }
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    using Kingdee.BOS.Core.Metadata;

    public static class DynamicTextServiceHelper
    {
        public const string Type_BillHead = "BillHead";

        /// <summary>One variable per field of the bill, entity by entity, in the user's language.</summary>
        public static DynamicTextVar[] GetDynamicTextVars(Context ctx, BusinessInfo businessInfo)
        {
            if (businessInfo == null)
            {
                return new DynamicTextVar[0];
            }
            int lcid = ctx?.UserLocale?.LCID ?? 2052;
            var vars = new List<DynamicTextVar>();
            foreach (Entity entity in businessInfo.Entrys)
            {
                bool head = entity is HeadEntity || entity is SubHeadEntity;
                string typeName = Caption(entity.Name, lcid) ?? entity.Key;
                foreach (Field field in entity.Fields)
                {
                    string text = Caption(field.Name, lcid) ?? field.Key;
                    vars.Add(new DynamicTextVar
                    {
                        Type = head ? Type_BillHead : entity.Key,
                        TypeName = typeName,
                        Key = field.Key,
                        Text = text,
                        KeyNameText = typeName + "." + text
                    });
                }
            }
            return vars.ToArray();
        }

        private static string Caption(LocaleValue name, int lcid)
        {
            if (name == null)
            {
                return null;
            }
            string text = name[lcid];
            return string.IsNullOrEmpty(text) ? (name.Count == 0 ? null : name.ToString()) : text;
        }
    }
}
