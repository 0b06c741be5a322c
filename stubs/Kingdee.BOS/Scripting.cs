// Stand-in for the Kingdee BOS Cloud platform: Kingdee.BOS.Scripting, the context that gives an expression's variables
// their values, and the parser that finds the variables of an expression.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Scripting
{
    public delegate bool TryGetValueHandler(string key, out object value);

    public delegate bool TrySetValueHandler(string key, object value);

    /// <summary>The values of an expression's variables: a subclass overrides TryGetValue / TrySetValue, or binds a handler that is asked instead.</summary>
    public class ExpressionContext
    {
        private TryGetValueHandler _getField;

        public void BindGetField(TryGetValueHandler handler)
        {
            _getField = handler;
        }

        public void BindSetField(TrySetValueHandler handler)
        {
        }

        public virtual bool TryGetValue(string key, out object value)
        {
            value = null;
            return false;
        }

        public virtual bool TrySetValue(string key, object value) => false;

        /// <summary>The value through the bound handler, else TryGetValue.</summary>
        internal bool GetFieldValue(string key, out object value)
        {
            return _getField != null ? _getField(key, out value) : TryGetValue(key, out value);
        }
    }

    public static class CalcExprParser
    {
        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "and", "or", "not", "null", "true", "false", "in", "is", "none"
        };

        /// <summary>
        /// The variables of the expression, each once in order of appearance: its identifiers, dotted ones whole
        /// (FCustId.FName); not function names (an identifier followed by '('; for a dotted one the last part is a
        /// method and the rest is the variable), keywords, numbers or string literals.
        /// </summary>
        public static string[] GetExprVariables(string expression)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(expression))
            {
                return result.ToArray();
            }
            string s = expression;
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '\'' || c == '"')
                {
                    i = SkipString(s, i);
                }
                else if (char.IsDigit(c))
                {
                    // a number, with its decimals, exponent or suffix
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.' || s[i] == '_'))
                    {
                        i++;
                    }
                }
                else if (IsIdentifierStart(c))
                {
                    var parts = new List<string>();
                    while (true)
                    {
                        int start = i;
                        while (i < s.Length && IsIdentifierPart(s[i]))
                        {
                            i++;
                        }
                        parts.Add(s.Substring(start, i - start));
                        if (i + 1 < s.Length && s[i] == '.' && IsIdentifierStart(s[i + 1]))
                        {
                            i++;
                            continue;
                        }
                        break;
                    }
                    int next = i;
                    while (next < s.Length && char.IsWhiteSpace(s[next]))
                    {
                        next++;
                    }
                    if (next < s.Length && s[next] == '(')
                    {
                        // a function, or a method of the variable before it
                        parts.RemoveAt(parts.Count - 1);
                    }
                    if (parts.Count == 0 || (parts.Count == 1 && Keywords.Contains(parts[0])))
                    {
                        continue;
                    }
                    string name = string.Join(".", parts);
                    if (!result.Contains(name))
                    {
                        result.Add(name);
                    }
                }
                else
                {
                    i++;
                }
            }
            return result.ToArray();
        }

        private static bool IsIdentifierStart(char c) => char.IsLetter(c) || c == '_';

        private static bool IsIdentifierPart(char c) => char.IsLetterOrDigit(c) || c == '_';

        /// <summary>The index after the string literal that starts at i (a doubled or escaped quote stays inside).</summary>
        private static int SkipString(string s, int i)
        {
            char quote = s[i];
            i++;
            while (i < s.Length)
            {
                if (s[i] == '\\')
                {
                    i += 2;
                    continue;
                }
                if (s[i] == quote)
                {
                    if (i + 1 < s.Length && s[i + 1] == quote)
                    {
                        i += 2;
                        continue;
                    }
                    return i + 1;
                }
                i++;
            }
            return i;
        }
    }
}
