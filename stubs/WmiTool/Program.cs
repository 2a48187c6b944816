// Command over the store of the stand-in for WMI's System.Management, so a person can change what
// the programs see: make a drive fail, drop a link, fire an event.
//   WmiTool set <namespace> <class> <keyProp>=<value> <prop>=<value>...   (typed like the stored value; arrays as comma lists)
//   WmiTool event <namespace> <class> <prop>=<value>...                   (value text, or cimtype:value e.g. uint16:3)
//   WmiTool delete <namespace> <class> <keyProp>=<value>                   (a drive pulled out)
//   WmiTool list <namespace> <class>
//   WmiTool reset
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace WmiTool
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                string cmd = args.Length > 0 ? args[0].ToLowerInvariant() : string.Empty;
                if (cmd == "reset" && args.Length == 1)
                {
                    Store.Reset();
                    Console.WriteLine("Store {0} seeded again.", Store.Root);
                    return 0;
                }
                if (cmd == "list" && args.Length == 3)
                {
                    List<ManagementObject> all = Store.Instances(args[1], args[2]);
                    if (all == null)
                    {
                        Console.Error.WriteLine("No class {0} in {1}.", args[2], args[1]);
                        return 1;
                    }
                    foreach (ManagementObject mo in all)
                    {
                        Console.WriteLine(mo.GetText(TextFormat.Mof));
                    }
                    return 0;
                }
                if (cmd == "set" && args.Length >= 5)
                {
                    return Set(args[1], args[2], Pairs(args.Skip(3)));
                }
                if (cmd == "delete" && args.Length == 4)
                {
                    return Delete(args[1], args[2], Pairs(args.Skip(3))[0]);
                }
                if (cmd == "event" && args.Length >= 3)
                {
                    ManagementBaseObject ev = new ManagementBaseObject(args[1], args[2]);
                    foreach (KeyValuePair<string, string> kv in Pairs(args.Skip(3)))
                    {
                        string type = "string";
                        object value = kv.Value;
                        int colon = kv.Value.IndexOf(':');
                        if (colon > 0 && CimValue.IsType(kv.Value.Substring(0, colon)))
                        {
                            value = CimValue.Parse(kv.Value, out type);
                        }
                        ev.Add(kv.Key, type, value);
                    }
                    Store.RaiseEvent(ev);
                    Console.WriteLine("Raised {0} in {1}.", args[2], args[1]);
                    return 0;
                }
                Console.Error.WriteLine("usage: WmiTool set <namespace> <class> <keyProp>=<value> <prop>=<value>...");
                Console.Error.WriteLine("       WmiTool event <namespace> <class> <prop>=<value>...");
                Console.Error.WriteLine("       WmiTool delete <namespace> <class> <keyProp>=<value>");
                Console.Error.WriteLine("       WmiTool list <namespace> <class>");
                Console.Error.WriteLine("       WmiTool reset");
                return 2;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        private static List<KeyValuePair<string, string>> Pairs(IEnumerable<string> args)
        {
            return args.Select(a =>
            {
                int eq = a.IndexOf('=');
                if (eq <= 0)
                {
                    throw new ArgumentException("expected prop=value, got " + a);
                }
                return new KeyValuePair<string, string>(a.Substring(0, eq), a.Substring(eq + 1));
            }).ToList();
        }

        /// <summary>Removes the instance whose key property holds the value, then raises the departure events.</summary>
        private static int Delete(string ns, string cls, KeyValuePair<string, string> key)
        {
            Func<ManagementObject, bool> match = mo => mo.Find(key.Key) != null && string.Equals(Convert.ToString(mo.Find(key.Key).Value), key.Value, StringComparison.OrdinalIgnoreCase);
            ManagementObject gone = (Store.Instances(ns, cls) ?? new List<ManagementObject>()).FirstOrDefault(match);
            if (gone == null || Store.Delete(ns, cls, match) == 0)
            {
                Console.Error.WriteLine("No {0} with {1}={2} in {3}.", cls, key.Key, key.Value, ns);
                return 1;
            }
            Providers.RaiseChange(gone, null, "NORVENOR_StorageDepartureEvent");
            Console.WriteLine("Removed {0} {1}={2}.", cls, key.Key, key.Value);
            return 0;
        }

        /// <summary>Sets the properties on the instance whose key property holds the value, then raises the change events.</summary>
        private static int Set(string ns, string cls, List<KeyValuePair<string, string>> pairs)
        {
            Dictionary<string, object> key = new Dictionary<string, object> { { pairs[0].Key, pairs[0].Value } };
            ManagementObject[] changed = Store.Modify(ns, cls, key, mo =>
            {
                foreach (KeyValuePair<string, string> kv in pairs.Skip(1))
                {
                    Prop old = mo.Find(kv.Key);
                    string type;
                    object value = CimValue.Parse((old != null ? old.Type : "string") + ":" + kv.Value, out type);
                    mo.Add(old != null ? old.Name : kv.Key, type, value);
                }
                return true;
            });
            if (changed == null)
            {
                Console.Error.WriteLine("No {0} with {1}={2} in {3}.", cls, pairs[0].Key, pairs[0].Value, ns);
                return 1;
            }
            Providers.RaiseChange(changed[0], changed[1], "NORVENOR_StorageModificationEvent");
            Console.WriteLine(changed[1].GetText(TextFormat.Mof));
            return 0;
        }
    }
}
