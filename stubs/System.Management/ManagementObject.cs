// Stands in for WMI's System.Management: objects, classes and their paths, read from and written to
// the shared store (Store.cs). Property values keep their CIM types (uint16 as ushort, uint16[] as
// ushort[] ...); reading or setting a property the object lacks throws ManagementException NotFound.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: InternalsVisibleTo("WmiTool")]

namespace System.Management
{
    internal class Prop
    {
        public string Name;
        public string Type;
        public object Value;
    }

    public enum TextFormat
    {
        /// <summary>
        /// Only Mof is defined in this stub; the library's TextFormat also offers the XML formats
        /// CimDtd20 and WmiDtd20.
        /// </summary>
        Mof = 0,
    }

    public enum ManagementStatus
    {
        /// <summary>
        /// The stub lists only these statuses, while the library's ManagementStatus has many more
        /// codes.
        /// </summary>
        NotFound = unchecked((int)0x80041002),
        TypeMismatch = unchecked((int)0x80041005),
        InvalidClass = unchecked((int)0x80041010),
        InvalidQuery = unchecked((int)0x80041017),
        InvalidMethod = unchecked((int)0x8004102E),
        Timedout = unchecked((int)0x80043001),
    }

    public class ManagementException : SystemException
    {
        private readonly ManagementStatus errorCode;

        internal ManagementException(ManagementStatus errorCode, string message) : base(message)
        {
            this.errorCode = errorCode;
        }

        public ManagementStatus ErrorCode
        {
            get { return errorCode; }
        }
    }

    public class ManagementBaseObject : ICloneable, IDisposable
    {
        internal string ClassName;
        internal string Namespace;
        internal List<Prop> Props = new List<Prop>();

        internal ManagementBaseObject()
        {
        }

        internal ManagementBaseObject(string ns, string className)
        {
            Namespace = Store.NormalizeNamespace(ns);
            ClassName = className;
        }

        internal Prop Find(string name)
        {
            return Props.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal void Add(string name, string type, object value)
        {
            Prop p = Find(name);
            if (p == null)
            {
                Props.Add(p = new Prop { Name = name });
            }
            p.Type = type;
            p.Value = CimValue.Convert(value, type);
        }

        internal virtual Prop Require(string name)
        {
            Prop p = Find(name);
            if (p == null)
            {
                throw new ManagementException(ManagementStatus.NotFound, "Not found: " + ClassName + "." + name);
            }
            return p;
        }

        public object this[string propertyName]
        {
            get { return Require(propertyName).Value; }
            set { SetPropertyValue(propertyName, value); }
        }

        public object GetPropertyValue(string propertyName)
        {
            return this[propertyName];
        }

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            Prop p = Require(propertyName);
            p.Value = CimValue.Convert(propertyValue, p.Type);
        }

        public string GetText(TextFormat format)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("instance of ").Append(ClassName).Append(Environment.NewLine).Append("{").Append(Environment.NewLine);
            foreach (Prop p in Props.Where(p => p.Value != null))
            {
                string text;
                if (p.Value is ManagementBaseObject)
                {
                    text = ((ManagementBaseObject)p.Value).GetText(format).TrimEnd();
                }
                else if (p.Value is Array)
                {
                    text = "{" + string.Join(", ", ((Array)p.Value).Cast<object>().Select(Mof).ToArray()) + "}";
                }
                else
                {
                    text = Mof(p.Value);
                }
                sb.Append("\t").Append(p.Name).Append(" = ").Append(text).Append(";").Append(Environment.NewLine);
            }
            sb.Append("};").Append(Environment.NewLine);
            return sb.ToString();
        }

        private static string Mof(object value)
        {
            if (value is string)
            {
                return "\"" + ((string)value).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }
            return value is bool ? ((bool)value ? "TRUE" : "FALSE") : CimValue.ToText(value);
        }

        public virtual object Clone()
        {
            ManagementBaseObject copy = (ManagementBaseObject)MemberwiseClone();
            copy.Props = Props.Select(p => new Prop { Name = p.Name, Type = p.Type, Value = p.Value }).ToList();
            return copy;
        }

        /// <summary>
        /// This is empty in the stub; the library's Dispose releases the WMI object behind the
        /// wrapper.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal string[] KeyNames = new string[0];
        private Dictionary<string, string> pathKeys;
        private bool bound;

        public ManagementObject()
        {
        }

        public ManagementObject(string path)
        {
            string ns;
            ManagementPath.Split(path, out ns, out ClassName, out pathKeys);
            Namespace = Store.NormalizeNamespace(ns);
        }

        internal void Bind(string ns, string className, string[] keyNames)
        {
            Namespace = Store.NormalizeNamespace(ns);
            ClassName = className;
            KeyNames = keyNames ?? new string[0];
            bound = true;
        }

        /// <summary>True when every given key property holds the given value (compared as text, ignoring case).</summary>
        internal bool HasKeys(IEnumerable<KeyValuePair<string, object>> keys)
        {
            foreach (KeyValuePair<string, object> kv in keys)
            {
                Prop p = Find(kv.Key);
                if (p == null || p.Value == null || kv.Value == null
                    || !string.Equals(CimValue.ToText(p.Value), CimValue.ToText(kv.Value), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        internal Dictionary<string, object> Keys()
        {
            return KeyNames.ToDictionary(k => k, k => Find(k) == null ? null : Find(k).Value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>An object built from a path reads itself from the store the first time it is used.</summary>
        internal override Prop Require(string name)
        {
            EnsureLoaded();
            return base.Require(name);
        }

        internal void EnsureLoaded()
        {
            if (!bound && pathKeys != null)
            {
                Get();
            }
        }

        public ManagementPath Path
        {
            get
            {
                string rel = ClassName;
                if (bound && KeyNames.Length > 0)
                {
                    rel += "." + string.Join(",", KeyNames.Select(k =>
                    {
                        object v = Find(k) == null ? null : Find(k).Value;
                        string text = CimValue.ToText(v);
                        return k + "=" + (v is string || v is char ? "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" : text);
                    }).ToArray());
                }
                else if (pathKeys != null && pathKeys.Count > 0)
                {
                    rel += "." + string.Join(",", pathKeys.Select(kv => kv.Key + "=\"" + kv.Value + "\"").ToArray());
                }
                return new ManagementPath("\\\\" + Environment.MachineName + "\\" + Namespace + ":" + rel);
            }
        }

        public override string ToString()
        {
            return Path.Path;
        }

        /// <summary>Reads the instance that the path names; throws NotFound when there is none.</summary>
        public void Get()
        {
            if (pathKeys == null)
            {
                return;
            }
            List<ManagementObject> all = Store.Instances(Namespace, ClassName);
            if (all == null)
            {
                throw new ManagementException(ManagementStatus.InvalidClass, "Invalid class " + ClassName);
            }
            ManagementObject found = all.FirstOrDefault(mo => mo.HasKeys(pathKeys.Select(kv => new KeyValuePair<string, object>(kv.Key, kv.Value))));
            if (found == null)
            {
                throw new ManagementException(ManagementStatus.NotFound, "Not found: " + ToString());
            }
            Props.Clear();
            Props.AddRange(found.Props);
            Bind(found.Namespace, found.ClassName, found.KeyNames);
        }

        /// <summary>
        /// Objects of the given class that an association instance in this namespace links to this
        /// one (an association holds object paths in its reference properties).
        /// </summary>
        public ManagementObjectCollection GetRelated(string relatedClass)
        {
            EnsureLoaded();
            List<ManagementObject> related = new List<ManagementObject>();
            foreach (string cls in Store.ClassNames(Namespace))
            {
                foreach (ManagementObject assoc in Store.Instances(Namespace, cls))
                {
                    List<Prop> refs = assoc.Props.Where(p => p.Value is string && ManagementPath.IsObjectPath((string)p.Value)).ToList();
                    if (!refs.Any(p => RefersToThis((string)p.Value)))
                    {
                        continue;
                    }
                    foreach (Prop p in refs.Where(p => !RefersToThis((string)p.Value)))
                    {
                        ManagementObject other = new ManagementObject((string)p.Value);
                        if (Store.IsA(other.ClassName, relatedClass) && !related.Any(r => r.ToString() == other.ToString()))
                        {
                            try
                            {
                                other.Get();
                                related.Add(other);
                            }
                            catch (ManagementException)
                            {
                            }
                        }
                    }
                }
            }
            return new ManagementObjectCollection(related);
        }

        private bool RefersToThis(string path)
        {
            ManagementObject other = new ManagementObject(path);
            return Store.IsA(ClassName, other.ClassName) && other.pathKeys.Count > 0
                && HasKeys(other.pathKeys.Select(kv => new KeyValuePair<string, object>(kv.Key, kv.Value)));
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return Providers.GetParameters(ClassName, methodName);
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            // The options argument is ignored here, unlike the library, which applies its settings
            // such as the timeout.
            return Providers.Invoke(this, methodName, inParameters);
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string scope, string path, ObjectGetOptions options)
        {
            // The options argument is ignored in this stub, unlike the library, where it controls
            // how the class is fetched.
            Bind(scope, path, null);
        }
    }

    /// <summary>
    /// This is empty in the stub; the library's ObjectGetOptions carries settings such as Timeout
    /// and UseAmendedQualifiers.
    /// </summary>
    public class ObjectGetOptions
    {
    }

    /// <summary>
    /// This is empty in the stub; the library's InvokeMethodOptions carries settings such as
    /// Timeout.
    /// </summary>
    public class InvokeMethodOptions
    {
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The stub keeps only the path text; the library's ManagementPath also parses it into
        /// members such as ClassName, NamespacePath and RelativePath.
        /// </summary>
        public string Path { get; set; }

        public override string ToString()
        {
            return Path;
        }

        internal static bool IsObjectPath(string s)
        {
            int colon = s.IndexOf(':'), dot = s.IndexOf('.', colon + 1), eq = s.IndexOf('=');
            return s.StartsWith("\\\\") && colon > 0 && dot > colon && eq > dot;
        }

        /// <summary>Splits [\\server\namespace:]Class.Key="value",Key2=2 into its parts.</summary>
        internal static void Split(string path, out string ns, out string cls, out Dictionary<string, string> keys)
        {
            int eq = path.IndexOf('=');
            int colon = (eq < 0 ? path : path.Substring(0, eq)).LastIndexOf(':');
            ns = colon < 0 ? null : path.Substring(0, colon);
            string rel = path.Substring(colon + 1);
            int dot = rel.IndexOf('.');
            cls = dot < 0 ? rel : rel.Substring(0, dot);
            keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int i = dot < 0 ? rel.Length : dot + 1;
            while (i < rel.Length)
            {
                int e = rel.IndexOf('=', i);
                string name = rel.Substring(i, e - i).Trim();
                StringBuilder value = new StringBuilder();
                i = e + 1;
                if (i < rel.Length && (rel[i] == '"' || rel[i] == '\''))
                {
                    char q = rel[i++];
                    for (; i < rel.Length && rel[i] != q; i++)
                    {
                        if (rel[i] == '\\' && i + 1 < rel.Length)
                        {
                            i++;
                        }
                        value.Append(rel[i]);
                    }
                    i++;
                }
                else
                {
                    for (; i < rel.Length && rel[i] != ','; i++)
                    {
                        value.Append(rel[i]);
                    }
                }
                keys[name] = value.ToString();
                if (i < rel.Length && rel[i] == ',')
                {
                    i++;
                }
            }
        }
    }

    public class ManagementScope
    {
        public ManagementScope()
            : this("root\\cimv2")
        {
        }

        public ManagementScope(string path)
        {
            Path = new ManagementPath("\\\\.\\" + Store.NormalizeNamespace(path));
        }

        public ManagementPath Path { get; set; }

        public override string ToString()
        {
            return Path.Path;
        }
    }

    public abstract class ManagementQuery
    {
        private string queryString;

        public virtual string QueryString
        {
            get { return queryString; }
            set { queryString = value; }
        }
    }

    public class ObjectQuery : ManagementQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class EventQuery : ManagementQuery
    {
        public EventQuery()
        {
        }

        public EventQuery(string query)
        {
            QueryString = query;
        }
    }

    /// <summary>A query string that is a bare class name is taken as EventClassName.</summary>
    public class WqlEventQuery : EventQuery
    {
        private string eventClassName;
        private TimeSpan withinInterval;

        public WqlEventQuery()
        {
        }

        public WqlEventQuery(string queryOrEventClassName)
        {
            QueryString = queryOrEventClassName;
        }

        public string EventClassName
        {
            get { return eventClassName; }
            set { eventClassName = value; base.QueryString = null; }
        }

        public TimeSpan WithinInterval
        {
            get { return withinInterval; }
            set { withinInterval = value; base.QueryString = null; }
        }

        public override string QueryString
        {
            get
            {
                if (base.QueryString != null)
                {
                    return base.QueryString;
                }
                string q = "select * from " + eventClassName;
                if (withinInterval > TimeSpan.Zero)
                {
                    q += " within " + withinInterval.TotalSeconds.ToString(CultureInfo.InvariantCulture);
                }
                return q;
            }
            set
            {
                Wql parsed = Wql.Parse(value);
                eventClassName = parsed.ClassName;
                withinInterval = parsed.Within;
                base.QueryString = parsed.Select == null && parsed.Within == TimeSpan.Zero && value.Trim() == parsed.ClassName ? null : value;
            }
        }
    }

    public class ManagementObjectCollection : System.Collections.ICollection, IDisposable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public void CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)items).CopyTo(array, index);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        /// <summary>
        /// This is empty in the stub; the library's collection releases the WMI resources it holds
        /// here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string queryString)
            : this(new ManagementScope(), new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(string scope, string queryString)
            : this(new ManagementScope(scope), new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            Scope = scope ?? new ManagementScope();
            Query = query;
        }

        public ManagementScope Scope { get; set; }

        public ObjectQuery Query { get; set; }

        /// <summary>The instances the query selects; a property list keeps only those properties and the keys.</summary>
        public ManagementObjectCollection Get()
        {
            Wql q = Wql.Parse(Query.QueryString);
            List<ManagementObject> all = Store.Instances(Scope.Path.Path, q.ClassName);
            if (all == null)
            {
                throw new ManagementException(ManagementStatus.InvalidClass, "Invalid class " + q.ClassName + " in " + Scope);
            }
            List<ManagementObject> result = all.Where(q.Matches).ToList();
            if (q.Select != null)
            {
                foreach (ManagementObject mo in result)
                {
                    mo.Props.RemoveAll(p => !q.Select.Contains(p.Name, StringComparer.OrdinalIgnoreCase)
                        && !mo.KeyNames.Contains(p.Name, StringComparer.OrdinalIgnoreCase));
                }
            }
            return new ManagementObjectCollection(result);
        }

        public void Dispose()
        {
        }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>yyyymmddHHMMSS.mmmmmmsUUU (UUU = minutes from UTC) to local time.</summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            if (dmtfDate == null || dmtfDate.Length < 14)
            {
                throw new ArgumentOutOfRangeException("dmtfDate");
            }
            DateTime t = DateTime.ParseExact(dmtfDate.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            if (dmtfDate.Length >= 21 && dmtfDate[14] == '.')
            {
                t = t.AddTicks(long.Parse(dmtfDate.Substring(15, 6), CultureInfo.InvariantCulture) * 10);
            }
            if (dmtfDate.Length >= 25)
            {
                int offset = int.Parse(dmtfDate.Substring(22, 3), CultureInfo.InvariantCulture) * (dmtfDate[21] == '-' ? -1 : 1);
                return DateTime.SpecifyKind(t.AddMinutes(-offset), DateTimeKind.Utc).ToLocalTime();
            }
            return t;
        }

        public static string ToDmtfDateTime(DateTime date)
        {
            DateTime utc = date.ToUniversalTime();
            // This stub always converts to UTC and writes an offset of +000, while the library
            // writes the local time followed by the local offset in minutes; both texts name the
            // same instant.
            return utc.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "."
                + (utc.Ticks % TimeSpan.TicksPerSecond / 10).ToString("D6", CultureInfo.InvariantCulture) + "+000";
        }
    }
}
