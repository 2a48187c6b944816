// Stand-in for the maker's system settings helper (WDSoftwareServicesLib.SystemSettings): the machine's
// identity and locale values are read from the product registry key "SystemSettings" (set by
// scripts/setup-registry.sh), the rest from this machine.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace WDSoftwareServicesLib
{
    public static class SystemSettings
    {
        private const string SETTINGS_KEY = "SystemSettings";

        public static string GetLanguageRegion()
        {
            return Registry.GetString(SETTINGS_KEY, "LanguageRegion", "en-US");
        }

        public static string GetLang()
        {
            return GetLanguageRegion().Split('-')[0];
        }

        public static string GetCc()
        {
            string[] parts = GetLanguageRegion().Split('-');
            return parts.Length > 1 ? parts[1] : "US";
        }

        public static string GetCc2()
        {
            return GetCc().ToUpperInvariant();
        }

        public static string GetOs()
        {
            return Environment.OSVersion.VersionString;
        }

        public static string GetSerialNumber()
        {
            return Registry.GetString(SETTINGS_KEY, "SerialNumber", string.Empty);
        }

        public static string GetRegistrationServerUrl()
        {
            return Registry.GetString(SETTINGS_KEY, "RegistrationServerUrl", string.Empty);
        }

        public static string GetMacAddress()
        {
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            return nic == null ? string.Empty : nic.GetPhysicalAddress().ToString();
        }

        public static string GetAppDataFolder(string name)
        {
            string root = Environment.GetEnvironmentVariable("SENTINEL_DATA_DIR");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ObsaVio", "Sentinel");
            }
            string folder = Path.Combine(root, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string GetWMIProperty(string cls, string prop)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + prop + " FROM " + cls))
            {
                foreach (ManagementBaseObject mo in searcher.Get())
                {
                    object val = mo[prop];
                    return val == null ? string.Empty : val.ToString();
                }
            }
            return string.Empty;
        }

        public static DateTime GetDateTime(string key, string name)
        {
            DateTime result;
            string val = Registry.GetString(key, name, string.Empty);
            return DateTime.TryParse(val, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result) ? result : DateTime.MinValue;
        }

        public static void SetDateTime(string key, string name, DateTime value)
        {
            Registry.SetString(key, name, value.ToString("o", CultureInfo.InvariantCulture));
        }
    }
}
