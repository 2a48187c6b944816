// Stands in for WMI's System.Management: the WQL the callers send. SELECT * or a property list FROM
// a class, WITHIN n (read and ignored: events arrive at once), WHERE with = != <> < > <= >=, AND,
// OR, NOT, parentheses, IS [NOT] NULL, ISA, quoted strings with backslash escapes. A bare class name
// is an event query for that class. Names match case-insensitively.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Management
{
    internal class Wql
    {
        public string ClassName;
        public List<string> Select;          // null for *
        public TimeSpan Within;
        private Func<ManagementBaseObject, bool> where;

        private readonly List<string> tokens = new List<string>();
        private readonly List<bool> quoted = new List<bool>();
        private int pos;

        public static Wql Parse(string text)
        {
            Wql q = new Wql();
            q.Tokenize(text ?? string.Empty);
            if (q.tokens.Count == 1 && !q.quoted[0])
            {
                q.ClassName = q.tokens[0];
                return q;
            }
            q.Expect("SELECT");
            if (q.Accept("*") == false)
            {
                q.Select = new List<string>();
                do
                {
                    q.Select.Add(q.Next());
                } while (q.Accept(","));
            }
            q.Expect("FROM");
            q.ClassName = q.Next();
            while (q.pos < q.tokens.Count)
            {
                if (q.Accept("WITHIN"))
                {
                    q.Within = TimeSpan.FromSeconds(double.Parse(q.Next(), CultureInfo.InvariantCulture));
                }
                else
                {
                    q.Expect("WHERE");
                    q.where = q.ParseOr();
                }
            }
            return q;
        }

        public bool Matches(ManagementBaseObject mo)
        {
            return where == null || where(mo);
        }

        /// <summary>The literal compared with = to the property, e.g. KeyPath in a registry event query.</summary>
        public string EqualsLiteral(string prop)
        {
            for (int i = 0; i + 2 < tokens.Count; i++)
            {
                if (!quoted[i] && string.Equals(tokens[i], prop, StringComparison.OrdinalIgnoreCase) && tokens[i + 1] == "=")
                {
                    return tokens[i + 2];
                }
            }
            return null;
        }

        private void Tokenize(string s)
        {
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '\'' || c == '"')
                {
                    StringBuilder sb = new StringBuilder();
                    for (i++; i < s.Length && s[i] != c; i++)
                    {
                        if (s[i] == '\\' && i + 1 < s.Length)
                        {
                            i++;
                        }
                        sb.Append(s[i]);
                    }
                    if (i >= s.Length)
                    {
                        throw Invalid(s);
                    }
                    i++;
                    Add(sb.ToString(), true);
                }
                else if (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.')
                {
                    int start = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.' || (s[i] == '-' && i == start)))
                    {
                        i++;
                    }
                    Add(s.Substring(start, i - start), false);
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                    string op = (two == "!=" || two == "<>" || two == "<=" || two == ">=") ? two : c.ToString();
                    if ("=<>!(),*".IndexOf(op[0]) < 0)
                    {
                        throw Invalid(s);
                    }
                    Add(op, false);
                    i += op.Length;
                }
            }
        }

        private void Add(string token, bool isQuoted)
        {
            tokens.Add(token);
            quoted.Add(isQuoted);
        }

        private static ManagementException Invalid(string why)
        {
            return new ManagementException(ManagementStatus.InvalidQuery, "Invalid query: " + why);
        }

        private string Next()
        {
            if (pos >= tokens.Count)
            {
                throw Invalid("unexpected end");
            }
            return tokens[pos++];
        }

        private bool Accept(string word)
        {
            if (pos < tokens.Count && !quoted[pos] && string.Equals(tokens[pos], word, StringComparison.OrdinalIgnoreCase))
            {
                pos++;
                return true;
            }
            return false;
        }

        private void Expect(string word)
        {
            if (!Accept(word))
            {
                throw Invalid("expected " + word + (pos < tokens.Count ? " at " + tokens[pos] : string.Empty));
            }
        }

        private Func<ManagementBaseObject, bool> ParseOr()
        {
            Func<ManagementBaseObject, bool> left = ParseAnd();
            while (Accept("OR"))
            {
                Func<ManagementBaseObject, bool> l = left, r = ParseAnd();
                left = mo => l(mo) || r(mo);
            }
            return left;
        }

        private Func<ManagementBaseObject, bool> ParseAnd()
        {
            Func<ManagementBaseObject, bool> left = ParseUnary();
            while (Accept("AND"))
            {
                Func<ManagementBaseObject, bool> l = left, r = ParseUnary();
                left = mo => l(mo) && r(mo);
            }
            return left;
        }

        private Func<ManagementBaseObject, bool> ParseUnary()
        {
            if (Accept("NOT"))
            {
                Func<ManagementBaseObject, bool> inner = ParseUnary();
                return mo => !inner(mo);
            }
            if (Accept("("))
            {
                Func<ManagementBaseObject, bool> inner = ParseOr();
                Expect(")");
                return inner;
            }
            string prop = Next();
            if (Accept("IS"))
            {
                bool not = Accept("NOT");
                Expect("NULL");
                return mo => (Value(mo, prop) == null) != not;
            }
            if (Accept("ISA"))
            {
                string cls = Next();
                return mo =>
                {
                    ManagementBaseObject target = Value(mo, prop) as ManagementBaseObject;
                    return target != null && Store.IsA(target.ClassName, cls);
                };
            }
            string op = Next();
            bool isQuoted = pos < quoted.Count && quoted[pos];
            string literal = Next();
            bool isNull = !isQuoted && string.Equals(literal, "NULL", StringComparison.OrdinalIgnoreCase);
            return mo => Compare(Value(mo, prop), op, isNull ? null : literal);
        }

        /// <summary>A property, or a dotted path into an embedded object (TargetInstance.Name); null when absent.</summary>
        private static object Value(ManagementBaseObject mo, string path)
        {
            object value = mo;
            foreach (string part in path.Split('.'))
            {
                ManagementBaseObject o = value as ManagementBaseObject;
                if (o == null || o.Find(part) == null)
                {
                    return null;
                }
                value = o.Find(part).Value;
            }
            return value;
        }

        private static bool Compare(object value, string op, string literal)
        {
            if (literal == null)
            {
                return op == "=" ? value == null : value != null;
            }
            if (value == null)
            {
                return false;
            }
            if (value is Array && !(value is byte[]))
            {
                foreach (object item in (Array)value)
                {
                    if (Compare(item, op, literal))
                    {
                        return true;
                    }
                }
                return false;
            }
            int cmp;
            decimal a, b;
            if (value is bool)
            {
                bool lit = literal == "1" || string.Equals(literal, "true", StringComparison.OrdinalIgnoreCase);
                cmp = ((bool)value).CompareTo(lit);
            }
            else if (!(value is string) && !(value is char)
                && decimal.TryParse(CimValue.ToText(value), NumberStyles.Float, CultureInfo.InvariantCulture, out a)
                && decimal.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out b))
            {
                cmp = a.CompareTo(b);
            }
            else
            {
                cmp = string.Compare(CimValue.ToText(value), literal, StringComparison.OrdinalIgnoreCase);
            }
            switch (op)
            {
                case "=": return cmp == 0;
                case "!=":
                case "<>": return cmp != 0;
                case "<": return cmp < 0;
                case ">": return cmp > 0;
                case "<=": return cmp <= 0;
                case ">=": return cmp >= 0;
                default: throw Invalid("operator " + op);
            }
        }
    }
}
