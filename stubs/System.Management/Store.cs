// Stands in for WMI's System.Management: the repository. Instances live in a folder that every
// process shares (SENTINEL_WMI_STORE, default /tmp/sentinel-wmi), one XML file per class and
// namespace, seeded from seed.xml beside this assembly; events are files under events/ numbered
// in order. A lock file created exclusively guards each read-modify-write across processes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace System.Management
{
    internal static class Store
    {
        private static readonly object Gate = new object();
        [ThreadStatic] private static int depth;

        /// <summary>Classes that a query for the key class also returns (WMI serves subclasses).</summary>
        private static readonly Dictionary<string, string[]> Subclasses = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "CIM_ComputerSystem", new[] { "Win32_ComputerSystem" } },
        };

        public static string Root
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SENTINEL_WMI_STORE");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "sentinel-wmi") : dir;
            }
        }

        private static string EventsDir { get { return Path.Combine(Root, "events"); } }

        /// <summary>"\\.\root\x", "\\localhost\root\x", "\root\x", "root/x" all give "root\x".</summary>
        public static string NormalizeNamespace(string ns)
        {
            string s = (ns ?? string.Empty).Replace('/', '\\');
            if (s.StartsWith("\\\\"))
            {
                int slash = s.IndexOf('\\', 2);
                s = slash < 0 ? string.Empty : s.Substring(slash + 1);
            }
            s = s.Trim('\\');
            return s.Length == 0 ? "root\\cimv2" : s;
        }

        /// <summary>Folder of a namespace; the two storage namespaces share one.</summary>
        private static string Folder(string ns)
        {
            string n = NormalizeNamespace(ns).ToLowerInvariant();
            if (n == "root\\lantelio" || n == "root\\wd_technologies")
            {
                n = "storage";
            }
            return Path.Combine(Root, n.Replace('\\', '_'));
        }

        public static bool SameNamespace(string a, string b)
        {
            return string.Equals(Folder(a), Folder(b), StringComparison.OrdinalIgnoreCase);
        }

        public static T Locked<T>(Func<T> work)
        {
            lock (Gate)
            {
                if (depth > 0)
                {
                    return work();
                }
                Directory.CreateDirectory(Root);
                string lockPath = Path.Combine(Root, ".lock");
                FileStream fs = null;
                while (fs == null)
                {
                    try
                    {
                        fs = new FileStream(lockPath, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                    }
                    catch (IOException)
                    {
                        // A lock older than 10 s was left by a process that died.
                        try
                        {
                            FileInfo held = new FileInfo(lockPath);
                            if (held.Exists && held.LastWriteTimeUtc < DateTime.UtcNow.AddSeconds(-10))
                            {
                                File.Delete(lockPath);
                            }
                        }
                        catch (IOException)
                        {
                        }
                        Thread.Sleep(5);
                    }
                }
                try
                {
                    depth++;
                    EnsureSeeded();
                    return work();
                }
                finally
                {
                    depth--;
                    fs.Dispose();
                    File.Delete(lockPath);
                }
            }
        }

        private static void EnsureSeeded()
        {
            string marker = Path.Combine(Root, "seeded");
            if (File.Exists(marker))
            {
                return;
            }
            // Beside this assembly, or (when a test runner copied it away) in the program's folder.
            string seedPath = Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location), "seed.xml");
            if (!File.Exists(seedPath))
            {
                seedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.xml");
            }
            XDocument seed = XDocument.Load(seedPath);
            foreach (XElement nsElem in seed.Root.Elements("namespace"))
            {
                string ns = (string)nsElem.Attribute("name");
                foreach (XElement cls in nsElem.Elements("class"))
                {
                    string file = ClassFile(ns, (string)cls.Attribute("name"));
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    cls.SetAttributeValue("ns", NormalizeNamespace(ns));
                    WriteAtomic(file, new XDocument(cls));
                }
            }
            File.WriteAllText(marker, DateTime.Now.ToString("o"));
        }

        /// <summary>Removes every instance and seeds the store again.</summary>
        public static void Reset()
        {
            Locked(() =>
            {
                foreach (string dir in Directory.GetDirectories(Root).Where(d => Path.GetFileName(d) != "events"))
                {
                    Directory.Delete(dir, true);
                }
                File.Delete(Path.Combine(Root, "seeded"));
                EnsureSeeded();
                return 0;
            });
        }

        private static string ClassFile(string ns, string cls)
        {
            return Path.Combine(Folder(ns), cls.ToLowerInvariant() + ".xml");
        }

        private static void WriteAtomic(string file, XDocument doc)
        {
            string tmp = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
            doc.Save(tmp);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            File.Move(tmp, file);
        }

        private static XElement LoadClass(string ns, string cls)
        {
            string file = ClassFile(ns, cls);
            return File.Exists(file) ? XDocument.Load(file).Root : null;
        }

        private static List<ManagementObject> ReadClass(string ns, string cls)
        {
            XElement elem = LoadClass(ns, cls);
            if (elem == null)
            {
                return null;
            }
            List<ManagementObject> result = new List<ManagementObject>();
            {
                string name = (string)elem.Attribute("name");
                string[] keys = ((string)elem.Attribute("key") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                string realNs = (string)elem.Attribute("ns") ?? NormalizeNamespace(ns);
                foreach (XElement i in elem.Elements("i"))
                {
                    ManagementObject mo = new ManagementObject();
                    FromXml(mo, i);
                    mo.Bind(realNs, name, keys);
                    result.Add(mo);
                }
            }
            return result;
        }

        /// <summary>Every instance of the class and of the classes WMI serves under it; null for an unknown class.</summary>
        public static List<ManagementObject> Instances(string ns, string cls)
        {
            return Locked(() =>
            {
                List<ManagementObject> result = ReadClass(ns, cls);
                string[] subs;
                if (Subclasses.TryGetValue(cls, out subs))
                {
                    foreach (string sub in subs)
                    {
                        List<ManagementObject> more = ReadClass(ns, sub);
                        if (more != null)
                        {
                            result = result ?? new List<ManagementObject>();
                            result.AddRange(more);
                        }
                    }
                }
                return result;
            });
        }

        /// <summary>Names of every class stored in the namespace.</summary>
        public static List<string> ClassNames(string ns)
        {
            return Locked(() =>
            {
                string dir = Folder(ns);
                List<string> names = new List<string>();
                if (Directory.Exists(dir))
                {
                    foreach (string file in Directory.GetFiles(dir, "*.xml"))
                    {
                        names.Add((string)XDocument.Load(file).Root.Attribute("name"));
                    }
                }
                return names;
            });
        }

        public static bool IsA(string cls, string baseClass)
        {
            string[] subs;
            return string.Equals(cls, baseClass, StringComparison.OrdinalIgnoreCase)
                || (Subclasses.TryGetValue(baseClass, out subs) && subs.Contains(cls, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Changes one stored instance (found by its keys) under the lock; change returns false to
        /// drop it. Returns the instances before and after, or null when none matched.
        /// </summary>
        public static ManagementObject[] Modify(string ns, string cls, IDictionary<string, object> keyValues, Func<ManagementObject, bool> change)
        {
            return Locked(() =>
            {
                XElement elem = LoadClass(ns, cls);
                if (elem == null)
                {
                    return null;
                }
                foreach (XElement i in elem.Elements("i").ToList())
                {
                    ManagementObject mo = new ManagementObject();
                    FromXml(mo, i);
                    mo.Bind((string)elem.Attribute("ns"), (string)elem.Attribute("name"), ((string)elem.Attribute("key")).Split(','));
                    if (!mo.HasKeys(keyValues))
                    {
                        continue;
                    }
                    ManagementObject before = (ManagementObject)mo.Clone();
                    if (change(mo))
                    {
                        i.ReplaceWith(ToXml(mo, "i"));
                    }
                    else
                    {
                        i.Remove();
                    }
                    WriteAtomic(ClassFile(ns, cls), new XDocument(elem));
                    return new[] { before, mo };
                }
                return null;
            });
        }

        /// <summary>Adds an instance, replacing one with the same keys.</summary>
        public static void Put(ManagementObject mo)
        {
            Locked(() =>
            {
                XElement elem = LoadClass(mo.Namespace, mo.ClassName);
                if (elem == null)
                {
                    elem = new XElement("class", new XAttribute("name", mo.ClassName),
                        new XAttribute("key", string.Join(",", mo.KeyNames)), new XAttribute("ns", mo.Namespace));
                    Directory.CreateDirectory(Folder(mo.Namespace));
                }
                Dictionary<string, object> keys = mo.KeyNames.ToDictionary(k => k, k => mo[k], StringComparer.OrdinalIgnoreCase);
                foreach (XElement i in elem.Elements("i").ToList())
                {
                    ManagementObject old = new ManagementObject();
                    FromXml(old, i);
                    if (old.HasKeys(keys))
                    {
                        i.Remove();
                    }
                }
                elem.Add(ToXml(mo, "i"));
                WriteAtomic(ClassFile(mo.Namespace, mo.ClassName), new XDocument(elem));
                return 0;
            });
        }

        /// <summary>Removes every instance of the class that the filter accepts; returns how many.</summary>
        public static int Delete(string ns, string cls, Func<ManagementObject, bool> filter)
        {
            return Locked(() =>
            {
                XElement elem = LoadClass(ns, cls);
                int count = 0;
                if (elem != null)
                {
                    foreach (XElement i in elem.Elements("i").ToList())
                    {
                        ManagementObject mo = new ManagementObject();
                        FromXml(mo, i);
                        if (filter(mo))
                        {
                            i.Remove();
                            count++;
                        }
                    }
                    WriteAtomic(ClassFile(ns, cls), new XDocument(elem));
                }
                return count;
            });
        }

        public static XElement ToXml(ManagementBaseObject mo, string name)
        {
            XElement e = new XElement(name);
            foreach (Prop p in mo.Props)
            {
                if (p.Type == "object")
                {
                    XElement o = new XElement("o", new XAttribute("n", p.Name));
                    if (p.Value != null)
                    {
                        o.Add(ToXml((ManagementBaseObject)p.Value, "i"));
                    }
                    e.Add(o);
                }
                else
                {
                    e.SetAttributeValue(p.Name, CimValue.Format(p.Value, p.Type));
                }
            }
            if (mo.ClassName != null)
            {
                e.SetAttributeValue("__CLASS", "string:" + mo.ClassName);
                e.SetAttributeValue("__NAMESPACE", "string:" + mo.Namespace);
            }
            return e;
        }

        public static void FromXml(ManagementBaseObject mo, XElement e)
        {
            foreach (XAttribute a in e.Attributes())
            {
                string type;
                object value = CimValue.Parse(a.Value, out type);
                if (a.Name.LocalName == "__CLASS")
                {
                    mo.ClassName = (string)value;
                }
                else if (a.Name.LocalName == "__NAMESPACE")
                {
                    mo.Namespace = (string)value;
                }
                else
                {
                    mo.Add(a.Name.LocalName, type, value);
                }
            }
            foreach (XElement o in e.Elements("o"))
            {
                ManagementBaseObject inner = null;
                if (o.Element("i") != null)
                {
                    inner = new ManagementBaseObject();
                    FromXml(inner, o.Element("i"));
                }
                mo.Add((string)o.Attribute("n"), "object", inner);
            }
        }

        /// <summary>Writes the event as the next numbered file; keeps the last 500.</summary>
        public static void RaiseEvent(ManagementBaseObject ev)
        {
            Locked(() =>
            {
                Directory.CreateDirectory(EventsDir);
                long seq = LastSequence() + 1;
                string file = Path.Combine(EventsDir, seq.ToString("D12") + ".xml");
                WriteAtomic(file, new XDocument(ToXml(ev, "i")));
                File.WriteAllText(Path.Combine(EventsDir, "seq"), seq.ToString());
                string old = Path.Combine(EventsDir, (seq - 500).ToString("D12") + ".xml");
                if (File.Exists(old))
                {
                    File.Delete(old);
                }
                return 0;
            });
        }

        public static long LastSequence()
        {
            string file = Path.Combine(EventsDir, "seq");
            long seq;
            return File.Exists(file) && long.TryParse(File.ReadAllText(file).Trim(), out seq) ? seq : 0;
        }

        /// <summary>Events numbered after the given one, oldest first (read without the lock: files appear whole).</summary>
        public static List<KeyValuePair<long, ManagementBaseObject>> EventsAfter(long seq)
        {
            List<KeyValuePair<long, ManagementBaseObject>> result = new List<KeyValuePair<long, ManagementBaseObject>>();
            if (!Directory.Exists(EventsDir))
            {
                return result;
            }
            foreach (string file in Directory.GetFiles(EventsDir, "*.xml").OrderBy(f => f))
            {
                long n;
                if (!long.TryParse(Path.GetFileNameWithoutExtension(file), out n) || n <= seq)
                {
                    continue;
                }
                try
                {
                    ManagementBaseObject ev = new ManagementBaseObject();
                    FromXml(ev, XDocument.Load(file).Root);
                    result.Add(new KeyValuePair<long, ManagementBaseObject>(n, ev));
                }
                catch (IOException)
                {
                }
            }
            return result;
        }
    }
}
