// A small replacement for SimpleJSON's JSONNode: parses JSON text and reads back what was parsed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SimpleJSON
{
    public class JSONNode
    {
        private static readonly Regex Literal = new Regex(@"\G(true|false|null|-?(0|[1-9]\d*)(\.\d+)?([eE][+-]?\d+)?)");

        private List<string> keys;
        private List<JSONNode> items;

        public string Value { get; private set; }
        public int Count => items == null ? 0 : items.Count;
        public JSONNode this[int aIndex] => items[aIndex];
        /// <summary>
        /// An absent key gives null here, whereas SimpleJSON's object nodes return a lazy-creator
        /// node that only compares equal to null.
        /// </summary>
        public JSONNode this[string aKey]
        {
            get
            {
                int index = keys == null ? -1 : keys.IndexOf(aKey);
                return index < 0 ? null : items[index];
            }
        }

        public static JSONNode Parse(string aJSON)
        {
            int i = 0;
            JSONNode node = ParseValue(aJSON, ref i);
            SkipSpace(aJSON, ref i);
            if (i < aJSON.Length)
                throw Error(i);
            return node;
        }

        private static JSONNode ParseValue(string aJSON, ref int i)
        {
            SkipSpace(aJSON, ref i);
            var node = new JSONNode();
            if (i < aJSON.Length && (aJSON[i] == '{' || aJSON[i] == '['))
            {
                char close = aJSON[i++] == '{' ? '}' : ']';
                node.keys = close == '}' ? new List<string>() : null;
                node.items = new List<JSONNode>();
                if (TrySkip(aJSON, ref i, close))
                    return node;
                do
                {
                    if (node.keys != null)
                    {
                        node.keys.Add(ParseString(aJSON, ref i));
                        Expect(aJSON, ref i, ':');
                    }
                    node.items.Add(ParseValue(aJSON, ref i));
                }
                while (TrySkip(aJSON, ref i, ','));
                Expect(aJSON, ref i, close);
                return node;
            }
            if (i < aJSON.Length && aJSON[i] == '"')
            {
                node.Value = ParseString(aJSON, ref i);
                return node;
            }
            Match literal = Literal.Match(aJSON, i);
            if (!literal.Success)
                throw Error(i);
            // Numbers and true/false/null keep their source text, so 1.5e2 stays "1.5e2";
            // SimpleJSON stores numbers as double and would give "150".
            node.Value = literal.Value;
            i += literal.Length;
            return node;
        }

        private static string ParseString(string aJSON, ref int i)
        {
            Expect(aJSON, ref i, '"');
            var text = new StringBuilder();
            for (; i < aJSON.Length && aJSON[i] != '"'; i++)
            {
                if (aJSON[i] != '\\')
                {
                    text.Append(aJSON[i]);
                    continue;
                }
                int escape = ++i < aJSON.Length ? "\"\\/bfnrt".IndexOf(aJSON[i]) : -1;
                if (escape >= 0)
                    text.Append("\"\\/\b\f\n\r\t"[escape]);
                else if (i + 4 < aJSON.Length && aJSON[i] == 'u' && ushort.TryParse(aJSON.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ushort code))
                {
                    text.Append((char)code);
                    i += 4;
                }
                else
                    throw Error(i);
            }
            Expect(aJSON, ref i, '"');
            return text.ToString();
        }

        private static bool TrySkip(string aJSON, ref int i, char c)
        {
            SkipSpace(aJSON, ref i);
            if (i >= aJSON.Length || aJSON[i] != c)
                return false;
            i++;
            return true;
        }

        private static void Expect(string aJSON, ref int i, char c)
        {
            if (!TrySkip(aJSON, ref i, c))
                throw Error(i);
        }

        private static void SkipSpace(string aJSON, ref int i)
        {
            while (i < aJSON.Length && " \t\n\r".IndexOf(aJSON[i]) >= 0)
                i++;
        }

        private static FormatException Error(int i)
        {
            return new FormatException("JSON parse error at position " + i);
        }
    }
}
