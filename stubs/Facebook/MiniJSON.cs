// Stand-in for the JSON helper shipped with the Facebook SDK (Facebook.MiniJSON): Deserialize turns
// JSON text into Dictionary<string, object>, List<object>, string, long, double, bool or null
// (null for text that is not JSON); Serialize writes such values (and other numbers, arrays and
// dictionaries) back as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            int i = 0;
            try
            {
                object v = Parse(json, ref i);
                // Text left over after the first value makes the whole result null in this stub,
                // unlike Facebook's MiniJSON, which returns the first value and ignores the rest.
                return Peek(json, ref i, true) == '\0' ? v : null;
            }
            catch (FormatException) { return null; }
        }

        /// <summary>The next non-blank character ('\0' at the end when allowed).</summary>
        static char Peek(string s, ref int i, bool endAllowed = false)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            if (i < s.Length) return s[i];
            if (endAllowed) return '\0';
            throw new FormatException();
        }

        static void Expect(string s, ref int i, char c) { if (Peek(s, ref i) != c) throw new FormatException(); i++; }

        static object Parse(string s, ref int i)
        {
            char c = Peek(s, ref i);
            if (c == '{' || c == '[')
            {
                char close = c == '{' ? '}' : ']';
                var d = new Dictionary<string, object>();
                var l = new List<object>();
                i++;
                if (Peek(s, ref i) == close) { i++; return c == '{' ? d : (object)l; }
                while (true)
                {
                    if (c == '[') l.Add(Parse(s, ref i));
                    else
                    {
                        if (Peek(s, ref i) != '"') throw new FormatException();
                        string key = ParseString(s, ref i);
                        Expect(s, ref i, ':');
                        d[key] = Parse(s, ref i);
                    }
                    if (Peek(s, ref i) == ',') { i++; continue; }
                    Expect(s, ref i, close);
                    return c == '{' ? d : (object)l;
                }
            }
            if (c == '"') return ParseString(s, ref i);
            foreach (var (word, value) in new[] { ("true", (object)true), ("false", false), ("null", null) })
                if (string.CompareOrdinal(s, i, word, 0, word.Length) == 0) { i += word.Length; return value; }
            int start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            string num = s.Substring(start, i - start);
            if (long.TryParse(num, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long n)) return n;
            if (double.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out double x)) return x;
            throw new FormatException();
        }

        const string escapes = "b\bf\fn\nr\rt\t";

        static string ParseString(string s, ref int i)
        {
            var sb = new StringBuilder();
            for (i++; ; )
            {
                if (i >= s.Length) throw new FormatException();
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (i >= s.Length) throw new FormatException();
                char e = s[i++];
                int k = escapes.IndexOf(e);
                if (e == 'u' && i + 4 <= s.Length) { sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture)); i += 4; }
                else sb.Append(k >= 0 && k % 2 == 0 ? escapes[k + 1] : e);
            }
        }

        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); break;
                case string s: WriteString(sb, s); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case IDictionary d:
                    sb.Append('{');
                    string sep = "";
                    foreach (DictionaryEntry e in d) { sb.Append(sep); sep = ","; WriteString(sb, e.Key.ToString()); sb.Append(':'); Write(sb, e.Value); }
                    sb.Append('}');
                    break;
                case IEnumerable list:
                    sb.Append('[');
                    string comma = "";
                    foreach (var x in list) { sb.Append(comma); comma = ","; Write(sb, x); }
                    sb.Append(']');
                    break;
                case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
                case double dd: sb.Append(dd.ToString("R", CultureInfo.InvariantCulture)); break;
                case IConvertible c when v.GetType().IsPrimitive && !(v is char) || v is decimal: sb.Append(c.ToString(CultureInfo.InvariantCulture)); break;
                default: WriteString(sb, v.ToString()); break;
            }
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                int k = escapes.IndexOf(c);
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (k > 0 && k % 2 == 1) sb.Append('\\').Append(escapes[k - 1]);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            sb.Append('"');
        }
    }
}
