// Stand-in for the maker's configuration model WDSystemConfig over systemconfig.xml: item profiles (ranges and
// fan throttles), monitored items with their thermal steps, CPU list, drive list, drive map, power-supply map and
// ethernet ports. The file ships beside this assembly; env SENTINEL_SYSTEMCONFIG names another one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace WDSystemConfig
{
    /// <summary>
    /// PowerSupply is the same value as ITEM_POWERSUPPLY: the enclosure reports one name, the dashboard filters on
    /// the other.
    /// </summary>
    public enum ItemType
    {
        ItemType_Unknown = 0,
        ItemType_Sensor,
        TYPE_CPU,
        TYPE_CHIPSET,
        CPU_FAN,
        SYSTEM_FAN,
        Drive,
        TemperatureMemory,
        ITEM_SYS,
        ITEM_RAID,
        ITEM_POWERSUPPLY,
        PowerSupply = ITEM_POWERSUPPLY,
        Battery,
    }

    public enum MapIndexType { ByDatabase, ByDeviceBasedStorage, ByDeviceName, BayNum, ENCLOSURE, PORTINDEX }

    public enum DrivelistEntryCategory { ByProductModelNumber, ByModel, ByInterface }

    /// <summary>
    /// Reads systemconfig.xml once per process.
    /// </summary>
    internal static class SystemConfigFile
    {
        private static XElement root;
        private static readonly object lockObj = new object();

        public static string Path
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SENTINEL_SYSTEMCONFIG");
                if (string.IsNullOrEmpty(path))
                {
                    // CodeBase, not Location: a shadow-copied assembly (test runners) leaves the xml behind.
                    string dir = System.IO.Path.GetDirectoryName(new Uri(typeof(SystemConfigFile).Assembly.CodeBase).LocalPath);
                    path = System.IO.Path.Combine(dir, "systemconfig.xml");
                }
                return path;
            }
        }

        public static XElement Section(string name)
        {
            lock (lockObj)
            {
                if (root == null)
                    root = XDocument.Load(Path).Root;
            }
            return root.Element(name) ?? new XElement(name);
        }

        public static string Text(XElement e, string attribute)
        {
            return (string)e.Attribute(attribute) ?? string.Empty;
        }

        public static int Number(XElement e, string attribute, int defaultValue)
        {
            int value;
            return int.TryParse(Text(e, attribute), out value) ? value : defaultValue;
        }
    }

    /// <summary>
    /// A bound of -1 means that side is unbounded.
    /// </summary>
    public class Range
    {
        public int Min { get; set; }
        public int Max { get; set; }
    }

    /// <summary>
    /// A fan action: a fixed PWM Value, or when Value is empty a Delta added to the last PWM.
    /// </summary>
    public class FanThrottle
    {
        public string Value { get; set; }
        public string Delta { get; set; }
    }

    /// <summary>
    /// A thermal step of a monitored item: while its reading is in Range, the fans take these actions.
    /// </summary>
    public class Step
    {
        public string Name { get; set; }
        public string Range { get; set; }
        public string SystemFan { get; set; }
        public string CpuFan { get; set; }
    }

    public class ItemProfile
    {
        public Dictionary<string, Range> RangeProfile = new Dictionary<string, Range>();
        public Dictionary<string, FanThrottle> ThrottleProfile = new Dictionary<string, FanThrottle>();
    }

    public class ItemProfiles : Dictionary<string, ItemProfile>
    {
        private static ItemProfiles _instance;
        private static readonly object lockObj = new object();
        private string defaultProfile;

        public static ItemProfiles GetInstance()
        {
            lock (lockObj)
            {
                if (_instance == null)
                {
                    ItemProfiles profiles = new ItemProfiles();
                    XElement section = SystemConfigFile.Section("ItemProfiles");
                    profiles.defaultProfile = SystemConfigFile.Text(section, "Default");
                    foreach (XElement p in section.Elements("ItemProfile"))
                    {
                        ItemProfile profile = new ItemProfile();
                        foreach (XElement r in p.Elements("Range"))
                            profile.RangeProfile[SystemConfigFile.Text(r, "Name")] = new Range { Min = SystemConfigFile.Number(r, "Min", -1), Max = SystemConfigFile.Number(r, "Max", -1) };
                        foreach (XElement t in p.Elements("Throttle"))
                            profile.ThrottleProfile[SystemConfigFile.Text(t, "Name")] = new FanThrottle { Value = SystemConfigFile.Text(t, "Value"), Delta = SystemConfigFile.Text(t, "Delta") };
                        profiles[SystemConfigFile.Text(p, "Name")] = profile;
                    }
                    _instance = profiles;
                }
                return _instance;
            }
        }

        /// <summary>
        /// Null when the profile or its range does not exist.
        /// </summary>
        public Range GetRange(string profileName, string rangeName)
        {
            ItemProfile profile;
            Range range = null;
            if (profileName != null && rangeName != null && TryGetValue(profileName, out profile))
                profile.RangeProfile.TryGetValue(rangeName, out range);
            return range;
        }

        public string GetDefaultItemProfile()
        {
            return defaultProfile;
        }
    }

    /// <summary>
    /// One monitored enclosure item: which sensor (Type, hardware Index), its profile, how often it is polled
    /// (Interval, seconds) and its thermal steps by name.
    /// </summary>
    public class Item
    {
        public string Name { get; set; }
        public ItemType Type { get; set; }
        public string Profile { get; set; }
        public int Index { get; set; }
        public int Interval { get; set; }
        public Dictionary<string, Step> ThermalSteps = new Dictionary<string, Step>();
    }

    public class Items : List<Item>
    {
        private static Items _instance;
        private static readonly object lockObj = new object();

        public static Items GetInstance()
        {
            lock (lockObj)
            {
                if (_instance == null)
                {
                    Items items = new Items();
                    foreach (XElement e in SystemConfigFile.Section("Items").Elements("Item"))
                    {
                        Item item = new Item
                        {
                            Name = SystemConfigFile.Text(e, "Name"),
                            Type = (ItemType)Enum.Parse(typeof(ItemType), SystemConfigFile.Text(e, "Type")),
                            Profile = SystemConfigFile.Text(e, "Profile"),
                            Index = SystemConfigFile.Number(e, "Index", 0),
                            Interval = SystemConfigFile.Number(e, "Interval", 10),
                        };
                        foreach (XElement s in e.Elements("Step"))
                        {
                            Step step = new Step
                            {
                                Name = SystemConfigFile.Text(s, "Name"),
                                Range = SystemConfigFile.Text(s, "Range"),
                                SystemFan = SystemConfigFile.Text(s, "SystemFan"),
                                CpuFan = SystemConfigFile.Text(s, "CpuFan"),
                            };
                            item.ThermalSteps[step.Name] = step;
                        }
                        items.Add(item);
                    }
                    _instance = items;
                }
                return _instance;
            }
        }
    }

    public class CpuItem
    {
        public string Name { get; set; }
        public string ItemProfile { get; set; }
    }

    public class CpuList : Dictionary<string, CpuItem>
    {
        private static CpuList _instance;
        private static readonly object lockObj = new object();

        public static CpuList GetInstance()
        {
            lock (lockObj)
            {
                if (_instance == null)
                {
                    CpuList list = new CpuList();
                    foreach (XElement e in SystemConfigFile.Section("CpuList").Elements("Cpu"))
                    {
                        CpuItem cpu = new CpuItem { Name = SystemConfigFile.Text(e, "Name"), ItemProfile = SystemConfigFile.Text(e, "ItemProfile") };
                        list[cpu.Name] = cpu;
                    }
                    _instance = list;
                }
                return _instance;
            }
        }
    }

    public class DrivelistEntry
    {
        public DrivelistEntryCategory Category { get; set; }
        public string Match { get; set; }
        public string Profile { get; set; }
    }

    /// <summary>
    /// ByProductModelNumber entries match the whole model; ByModel and ByInterface entries match a part of it.
    /// </summary>
    public class Drivelist : List<DrivelistEntry>
    {
        private static Drivelist _instance;
        private static readonly object lockObj = new object();

        public static Drivelist GetInstance()
        {
            lock (lockObj)
            {
                if (_instance == null)
                {
                    Drivelist list = new Drivelist();
                    foreach (XElement e in SystemConfigFile.Section("Drivelist").Elements("Drive"))
                    {
                        list.Add(new DrivelistEntry
                        {
                            Category = (DrivelistEntryCategory)Enum.Parse(typeof(DrivelistEntryCategory), SystemConfigFile.Text(e, "Category")),
                            Match = SystemConfigFile.Text(e, "Match"),
                            Profile = SystemConfigFile.Text(e, "Profile"),
                        });
                    }
                    _instance = list;
                }
                return _instance;
            }
        }

        /// <summary>
        /// Tries the categories in order: product model number, model, interface.
        /// </summary>
        public DrivelistEntry Match(string model)
        {
            return Match(model, DrivelistEntryCategory.ByProductModelNumber)
                ?? Match(model, DrivelistEntryCategory.ByModel)
                ?? Match(model, DrivelistEntryCategory.ByInterface);
        }

        public DrivelistEntry Match(string model, DrivelistEntryCategory category)
        {
            if (string.IsNullOrEmpty(model))
                return null;
            foreach (DrivelistEntry entry in this)
            {
                if (entry.Category != category)
                    continue;
                bool found = (category == DrivelistEntryCategory.ByProductModelNumber)
                    ? string.Equals(model.Trim(), entry.Match, StringComparison.OrdinalIgnoreCase)
                    : model.IndexOf(entry.Match, StringComparison.OrdinalIgnoreCase) >= 0;
                if (found)
                    return entry;
            }
            return null;
        }
    }

    public class DriveMapEntry
    {
        public bool IsBoot { get; set; }
        public Dictionary<MapIndexType, string> Data = new Dictionary<MapIndexType, string>();

        /// <summary>
        /// Empty when the entry has no index of that kind.
        /// </summary>
        public string GetData(MapIndexType type)
        {
            string value;
            return Data.TryGetValue(type, out value) ? value : string.Empty;
        }
    }

    /// <summary>
    /// Each entry holds one drive position under every kind of index (MapIndexType).
    /// </summary>
    public class DriveMap
    {
        private static DriveMap _instance;
        private static readonly object lockObj = new object();

        public List<DriveMapEntry> Entries = new List<DriveMapEntry>();

        public static DriveMap GetInstance()
        {
            lock (lockObj)
            {
                if (_instance == null)
                {
                    DriveMap map = new DriveMap();
                    foreach (XElement e in SystemConfigFile.Section("DriveMap").Elements("Entry"))
                    {
                        DriveMapEntry entry = new DriveMapEntry { IsBoot = string.Equals(SystemConfigFile.Text(e, "IsBoot"), "true", StringComparison.OrdinalIgnoreCase) };
                        foreach (MapIndexType type in Enum.GetValues(typeof(MapIndexType)))
                        {
                            if (e.Attribute(type.ToString()) != null)
                                entry.Data[type] = SystemConfigFile.Text(e, type.ToString());
                        }
                        map.Entries.Add(entry);
                    }
                    _instance = map;
                }
                return _instance;
            }
        }

        /// <summary>
        /// Looks among the data (not boot) drives.
        /// </summary>
        public string GetIndex(string index, MapIndexType from, MapIndexType to)
        {
            return GetIndex(false, index, from, to);
        }

        /// <summary>
        /// Returns the "to" index of the entry whose "from" index equals index, among boot drives (isBoot) or data
        /// drives; null when none matches.
        /// </summary>
        public string GetIndex(bool isBoot, string index, MapIndexType from, MapIndexType to)
        {
            foreach (DriveMapEntry entry in Entries)
            {
                if (entry.IsBoot == isBoot && entry.Data.ContainsKey(from) && entry.GetData(from) == index)
                    return entry.GetData(to);
            }
            return null;
        }
    }

    /// <summary>
    /// Number is the 1-based power supply the user sees, Port the 0-based firmware port.
    /// </summary>
    public class PowerSupplyMap
    {
        public int Number { get; set; }
        public int Port { get; set; }
    }

    public class PowerSupplyMapProfiles : Dictionary<int, PowerSupplyMap>
    {
        private static PowerSupplyMapProfiles _instance;
        private static readonly object lockObj = new object();

        public static PowerSupplyMapProfiles GetInstance()
        {
            lock (lockObj)
            {
                if (_instance == null)
                {
                    PowerSupplyMapProfiles maps = new PowerSupplyMapProfiles();
                    foreach (XElement e in SystemConfigFile.Section("PowerSupplyMap").Elements("PowerSupply"))
                    {
                        PowerSupplyMap map = new PowerSupplyMap { Number = SystemConfigFile.Number(e, "Number", 0), Port = SystemConfigFile.Number(e, "Port", -1) };
                        maps[map.Number] = map;
                    }
                    _instance = maps;
                }
                return _instance;
            }
        }

        /// <summary>
        /// Null when the number has no entry.
        /// </summary>
        public PowerSupplyMap GetPort(int number)
        {
            PowerSupplyMap map;
            return TryGetValue(number, out map) ? map : null;
        }
    }

    /// <summary>
    /// Number is the port number printed on the case; Bus, Device and Function its PCI location.
    /// </summary>
    public class EthernetPort
    {
        public int Number { get; set; }
        public int Bus { get; set; }
        public int Device { get; set; }
        public int Function { get; set; }
    }

    public class EthernetPortProfiles : Dictionary<int, EthernetPort>
    {
        private static EthernetPortProfiles _instance;
        private static readonly object lockObj = new object();

        public static EthernetPortProfiles GetInstance()
        {
            lock (lockObj)
            {
                if (_instance == null)
                {
                    EthernetPortProfiles ports = new EthernetPortProfiles();
                    foreach (XElement e in SystemConfigFile.Section("EthernetPorts").Elements("EthernetPort"))
                    {
                        EthernetPort port = new EthernetPort
                        {
                            Number = SystemConfigFile.Number(e, "Number", 0),
                            Bus = SystemConfigFile.Number(e, "Bus", 0),
                            Device = SystemConfigFile.Number(e, "Device", 0),
                            Function = SystemConfigFile.Number(e, "Function", 0),
                        };
                        ports[port.Number] = port;
                    }
                    _instance = ports;
                }
                return _instance;
            }
        }
    }
}
