// Stands in for WMI's System.Management: CIM type names, their .NET types, and the text form the
// store keeps them in ("uint16[]:2,3", "string:abc", "string" alone for null).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Management
{
    internal static class CimValue
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "string", typeof(string) }, { "datetime", typeof(string) }, { "reference", typeof(string) },
            { "boolean", typeof(bool) }, { "char16", typeof(char) },
            { "uint8", typeof(byte) }, { "sint8", typeof(sbyte) }, { "uint16", typeof(ushort) }, { "sint16", typeof(short) },
            { "uint32", typeof(uint) }, { "sint32", typeof(int) }, { "uint64", typeof(ulong) }, { "sint64", typeof(long) },
            { "real32", typeof(float) }, { "real64", typeof(double) }, { "object", typeof(ManagementBaseObject) },
        };

        public static bool IsType(string cimType)
        {
            return Types.ContainsKey(cimType.TrimEnd('[', ']'));
        }

        public static bool IsArray(string cimType)
        {
            return cimType.EndsWith("[]");
        }

        public static Type ElementType(string cimType)
        {
            Type t;
            if (!Types.TryGetValue(cimType.TrimEnd('[', ']'), out t))
            {
                throw new ManagementException(ManagementStatus.TypeMismatch, "Unknown CIM type " + cimType);
            }
            return t;
        }

        /// <summary>Converts what a caller assigns (enums, ints for bools, lists) to the declared CIM type.</summary>
        public static object Convert(object value, string cimType)
        {
            if (value == null)
            {
                return null;
            }
            Type t = ElementType(cimType);
            if (IsArray(cimType))
            {
                System.Collections.IEnumerable items = value as System.Collections.IEnumerable;
                if (items == null || value is string)
                {
                    items = new object[] { value };
                }
                List<object> list = new List<object>();
                foreach (object item in items)
                {
                    list.Add(ConvertOne(item, t));
                }
                Array result = Array.CreateInstance(t, list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    result.SetValue(list[i], i);
                }
                return result;
            }
            return ConvertOne(value, t);
        }

        private static object ConvertOne(object value, Type t)
        {
            if (value == null || value.GetType() == t || t == typeof(ManagementBaseObject))
            {
                return value;
            }
            if (value is Enum)
            {
                value = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            if (t == typeof(string))
            {
                return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (t == typeof(bool))
            {
                string s = value as string;
                return s != null ? (s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase))
                    : System.Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            }
            if (t == typeof(char) && value is string)
            {
                string s = (string)value;
                return s.Length == 0 ? '\0' : s[0];
            }
            return System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }

        /// <summary>Parses the store's "type:value" text; a bare type means null.</summary>
        public static object Parse(string text, out string cimType)
        {
            int colon = text.IndexOf(':');
            cimType = colon < 0 ? text : text.Substring(0, colon);
            if (colon < 0)
            {
                return null;
            }
            string body = text.Substring(colon + 1);
            if (IsArray(cimType))
            {
                List<string> parts = SplitList(body);
                return Convert(parts.ToArray(), cimType);
            }
            return Convert(body, cimType);
        }

        /// <summary>Splits a comma list where "\," is a comma and "\\" a backslash; "" is an empty list.</summary>
        public static List<string> SplitList(string body)
        {
            List<string> parts = new List<string>();
            if (body.Length == 0)
            {
                return parts;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < body.Length; i++)
            {
                if (body[i] == '\\' && i + 1 < body.Length)
                {
                    sb.Append(body[++i]);
                }
                else if (body[i] == ',')
                {
                    parts.Add(sb.ToString());
                    sb.Length = 0;
                }
                else
                {
                    sb.Append(body[i]);
                }
            }
            parts.Add(sb.ToString());
            return parts;
        }

        public static string Format(object value, string cimType)
        {
            if (value == null)
            {
                return cimType;
            }
            if (IsArray(cimType))
            {
                List<string> parts = new List<string>();
                foreach (object item in (Array)value)
                {
                    parts.Add(ToText(item).Replace("\\", "\\\\").Replace(",", "\\,"));
                }
                return cimType + ":" + string.Join(",", parts.ToArray());
            }
            return cimType + ":" + ToText(value);
        }

        public static string ToText(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is char)
            {
                return ((char)value).ToString();
            }
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>CIM type name for a value set without a declared type.</summary>
        public static string TypeOf(object value)
        {
            Type t = value == null ? typeof(string) : value.GetType();
            bool array = t.IsArray;
            Type e = array ? t.GetElementType() : t;
            foreach (KeyValuePair<string, Type> kv in Types)
            {
                if (kv.Value == e && kv.Key != "datetime" && kv.Key != "reference")
                {
                    return array ? kv.Key + "[]" : kv.Key;
                }
            }
            return array ? "string[]" : "string";
        }
    }
}
