// Stand-in for the Windows Installer engine's session (Microsoft.Deployment.WindowsInstaller.Session):
// a plain holder of the package's database and the properties the engine would have set, with a small
// evaluator of the engine's condition syntax. In MSI a directory's resolved target path is the property
// named by its Directory id. Also CustomActionData, the key/value text handed to deferred actions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class Session
    {
        readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// Public here and built from any database; the real Session has no public constructor and
        /// comes from the installer running a custom action.
        /// </summary>
        public Session(Database database) { Database = database; }

        public Database Database { get; private set; }

        /// <summary>A property's value; an unset property reads as the empty string.</summary>
        public string this[string property]
        {
            get { string value; return properties.TryGetValue(property, out value) ? value : String.Empty; }
            set { properties[property] = value ?? String.Empty; }
        }

        /// <summary>Evaluates a condition: property names, "text", integers, = &lt;&gt; &lt; &gt; &lt;= &gt;=,
        /// NOT, AND, OR and parentheses. An empty condition gives the default.</summary>
        public bool EvaluateCondition(string condition, bool defaultValue)
        {
            if (String.IsNullOrWhiteSpace(condition)) return defaultValue;
            var parser = new ConditionParser(this, condition);
            bool result = parser.Or();
            if (!parser.AtEnd) throw new InvalidOperationException("Invalid condition: " + condition);
            return result;
        }

        class ConditionParser
        {
            /// <summary>
            /// Knows no XOR, EQV or IMP, no ~ case-insensitive prefix and no substring operators
            /// such as &gt;&lt;, all of which Windows Installer conditions support.
            /// </summary>
            static readonly Regex Token = new Regex(@"\s*(""[^""]*""|<>|<=|>=|[=<>()]|[^\s=<>()""]+)");
            readonly Session session;
            readonly List<string> tokens;
            int next;

            public ConditionParser(Session session, string condition)
            {
                this.session = session;
                tokens = Token.Matches(condition).Cast<Match>().Select(match => match.Groups[1].Value).ToList();
            }

            public bool AtEnd { get { return next == tokens.Count; } }
            string Peek { get { return AtEnd ? null : tokens[next]; } }
            bool Take(string word)
            {
                if (!String.Equals(Peek, word, StringComparison.OrdinalIgnoreCase)) return false;
                next++;
                return true;
            }

            public bool Or() { bool value = And(); while (Take("OR")) value |= And(); return value; }
            bool And() { bool value = Not(); while (Take("AND")) value &= Not(); return value; }

            bool Not()
            {
                if (Take("NOT")) return !Not();
                if (Take("("))
                {
                    bool value = Or();
                    if (!Take(")")) throw new InvalidOperationException("Missing ')' in condition.");
                    return value;
                }
                string left = Value();
                string op = new[] { "=", "<>", "<", ">", "<=", ">=" }.FirstOrDefault(Take);
                if (op == null)
                {
                    int number;
                    return Int32.TryParse(left, out number) ? number != 0 : left.Length > 0;
                }
                string right = Value();
                int l, r;
                int order = Int32.TryParse(left, out l) && Int32.TryParse(right, out r) ? l.CompareTo(r) : String.CompareOrdinal(left, right);
                switch (op)
                {
                    case "=": return order == 0;
                    case "<>": return order != 0;
                    case "<": return order < 0;
                    case ">": return order > 0;
                    case "<=": return order <= 0;
                    default: return order >= 0;
                }
            }

            string Value()
            {
                string token = Peek;
                if (token == null || token == "(" || token == ")") throw new InvalidOperationException("Missing value in condition.");
                next++;
                if (token.StartsWith("\"")) return token.Trim('"');
                int number;
                return Int32.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number) ? token : session[token];
            }
        }
    }

    /// <summary>Key/value pairs in one string, "key=value" joined by ';' (a ';' in a value is doubled).</summary>
    public class CustomActionData : IEnumerable<KeyValuePair<string, string>>
    {
        readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        public CustomActionData() { }

        public CustomActionData(string keyValueList)
        {
            keyValueList = keyValueList ?? "";
            var entry = new StringBuilder();
            for (int i = 0; i <= keyValueList.Length; i++)
            {
                if (i < keyValueList.Length && keyValueList[i] == ';' && i + 1 < keyValueList.Length && keyValueList[i + 1] == ';')
                {
                    entry.Append(';');
                    i++;
                }
                else if (i < keyValueList.Length && keyValueList[i] != ';') entry.Append(keyValueList[i]);
                else if (entry.Length > 0)
                {
                    string text = entry.ToString();
                    int equals = text.IndexOf('=');
                    if (equals < 0) throw new ArgumentException("Invalid custom action data entry: " + text);
                    Add(text.Substring(0, equals), text.Substring(equals + 1));
                    entry.Clear();
                }
            }
        }

        /// <summary>
        /// A repeated key is kept as a second entry; the real CustomActionData is a dictionary, and
        /// its Add rejects a key already present.
        /// </summary>
        public void Add(string key, string value)
        {
            if (String.IsNullOrEmpty(key) || key.Contains('=') || key.Contains(';')) throw new ArgumentException("Invalid key: " + key);
            entries.Add(new KeyValuePair<string, string>(key, value ?? ""));
        }

        public override string ToString()
        {
            return String.Join(";", entries.Select(entry => entry.Key + "=" + entry.Value.Replace(";", ";;")));
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return entries.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
