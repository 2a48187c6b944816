// Stand-in for the maker's registry helper (WDSoftwareServicesLib.Registry): reads and writes values under
// HKLM\SOFTWARE\ObsaVio\Sentinel\<key> through Microsoft.Win32.Registry (Mono keeps it in files;
// MONO_REGISTRY_PATH moves them).
using System;
using Microsoft.Win32;

namespace WDSoftwareServicesLib
{
    public static class Registry
    {
        public const string ProductRoot = @"SOFTWARE\ObsaVio\Sentinel";

        private static string KeyPath(string key)
        {
            return string.IsNullOrEmpty(key) ? ProductRoot : ProductRoot + "\\" + key;
        }

        public static object GetValue(string key, string name, object defaultValue)
        {
            return GetValueHKLM(KeyPath(key), name, defaultValue);
        }

        public static object GetValue(string key, string name)
        {
            return GetValue(key, name, null);
        }

        public static void SetValue(string key, string name, object value)
        {
            SetValueHKLM(KeyPath(key), name, value);
        }

        public static object GetValueHKLM(string path, string name, object defaultValue = null)
        {
            using (RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path))
            {
                return k == null ? defaultValue : k.GetValue(name, defaultValue);
            }
        }

        public static void SetValueHKLM(string path, string name, object value)
        {
            using (RegistryKey k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(path))
            {
                k.SetValue(name, value);
            }
        }

        public static string GetString(string key, string name, string defaultValue)
        {
            object val = GetValue(key, name, defaultValue);
            return val == null ? defaultValue : val.ToString();
        }

        public static void SetString(string key, string name, string value)
        {
            SetValue(key, name, value ?? string.Empty);
        }

        public static int GetInt(string key, string name, int defaultValue)
        {
            object val = GetValue(key, name, defaultValue);
            int result;
            return (val != null && int.TryParse(val.ToString(), out result)) ? result : defaultValue;
        }

        public static void SetInt(string key, string name, int value)
        {
            SetValue(key, name, value);
        }

        public static long GetLongValue(string key, string name, long defaultValue)
        {
            object val = GetValue(key, name, defaultValue);
            long result;
            return (val != null && long.TryParse(val.ToString(), out result)) ? result : defaultValue;
        }

        public static bool GetBool(string key, string name, bool defaultValue)
        {
            object val = GetValue(key, name, null);
            if (val == null)
            {
                return defaultValue;
            }
            string s = val.ToString();
            bool b;
            if (bool.TryParse(s, out b))
            {
                return b;
            }
            int i;
            return int.TryParse(s, out i) ? i != 0 : defaultValue;
        }

        public static void SetBool(string key, string name, bool value)
        {
            SetValue(key, name, value ? 1 : 0);
        }
    }
}
