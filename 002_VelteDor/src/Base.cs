/*
 * Reads single properties of management objects as typed values, without ever throwing to the
 * caller. A missing (null) property gives a fixed default. A value whose boxed type does not match
 * the requested one is logged through Log.Except and also gives the default, so a real zero, false
 * or empty value cannot be told apart from a missing or mistyped one. The array readers return a
 * fresh copy of the object's array. ExtractId, used by GetIdVal and the association lists, pulls a
 * key value out of an object path string.
 */
using System.Management;
using WDSoftwareServicesLib;

namespace VelteDor
{
    /// <summary>
    /// Typed readers of management object properties, shared by every CimElement and list.
    /// </summary>
    public class Base
    {
        public static string GetStringVal(ManagementBaseObject mo, string name)
        {
            try
            {
                // A null property gives "". A non-string value makes the cast throw, which is
                // logged, and string.Empty is returned.
                return (mo[name] == null)
                           ? ""
                           : (string)mo[name];
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetStringVal [{0}] : {1}", name, e.Message);
            }
            return string.Empty;
        }

        public static string[] GetStringArrayVal(ManagementBaseObject mo, string name)
        {
            try
            {
                if (mo[name] != null)
                {
                    // The copy gives the caller its own array, so changing it does not touch the
                    // management object's value.
                    string[] orgArray = (string[])mo[name];
                    string[] nArray = new string[orgArray.Length];
                    System.Array.Copy(orgArray, nArray, orgArray.Length);
                    return nArray;
                }
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetStringVal [{0}] : {1}", name, e.Message);
            }
            // Unlike the other array readers, a missing or failed value gives a one-element array
            // holding "", not null. Callers see Length 1, not 0.
            return new string[] { string.Empty };
        }

        public static uint GetUIntVal(ManagementBaseObject mo, string name)
        {
            try
            {
                // Unboxing needs the boxed value to be exactly a uint. Any other numeric type
                // (int, ushort, ulong) throws InvalidCastException, which is logged, and 0 is
                // returned.
                return (mo[name] == null)
                           ? 0
                           : (uint)mo[name];
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetUIntVal [{0}] : {1}", name, e.Message);
            }
            return 0;
        }

        public static int GetIntVal(ManagementBaseObject mo, string name)
        {
            try
            {
                // The same exact-type rule holds: only a boxed int is read, and everything else
                // yields 0 after logging.
                return (mo[name] == null)
                           ? 0
                           : (int)mo[name];
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetIntVal [{0}] : {1}", name, e.Message);
            }
            return (0);
        }

        public static ushort GetUInt16Val(ManagementBaseObject mo, string name)
        {
            try
            {
                return (mo[name] == null)
                           ? (ushort)0
                           : (ushort)mo[name];
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetUInt16Val [{0}] : {1}", name, e.Message);
            }
            return (0);
        }

        public static char GetCharVal(ManagementBaseObject mo, string name)
        {
            char result = ' ';
            try
            {
                if (mo[name] != null)
                {
                    // The cast needs a boxed char. A NUL character is turned into a space, the
                    // same result as a missing property.
                    char value = (char)mo[name];
                    result = value == 0 ? ' ' : value;
                }
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetCharVal [{0}] : {1}", name, e.Message);
            }
            return result;
        }

        public static uint GetUInt32Val(ManagementBaseObject mo, string name)
        {
            try
            {
                return (mo[name] == null)
                           ? (uint)0
                           : (uint)mo[name];
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetUInt32Val [{0}] : {1}", name, e.Message);
            }
            return (0);
        }

        public static ulong GetUInt64Val(ManagementBaseObject mo, string name)
        {
            try
            {
                return (mo[name] == null)
                           ? (ulong)0
                           : (ulong)mo[name];
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetUInt64Val [{0}] : {1}", name, e.Message);
            }
            return (0);
        }

        public static byte GetByteVal(ManagementBaseObject mo, string name)
        {
            try
            {
                return (mo[name] == null)
                           ? (byte)0
                           : (byte)mo[name];
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetByteVal [{0}] : {1}", name, e.Message);
            }
            return (0);
        }

        public static bool GetBoolVal(ManagementBaseObject mo, string name)
        {
            try
            {
                // A missing property reads as false. A non-bool value is logged and also gives
                // false.
                return (mo[name] != null) && ((bool)mo[name]);
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetBoolVal [{0}] : {1}", name, e.Message);
            }
            return (false);
        }

        public static byte[] GetByteArrayVal(ManagementBaseObject mo, string name)
        {
            try
            {
                // A missing value or a failed cast gives null here, not an empty array, so callers
                // must check for null.
                if (mo[name] != null)
                {
                    byte[] orgArray = (byte[])mo[name];
                    byte[] nArray = new byte[orgArray.Length];
                    System.Array.Copy(orgArray, nArray, orgArray.Length);
                    return nArray;
                }
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetByteArrayVal [{0}] : {1}", name, e.Message);
            }
            return null;
        }

        public static ushort[] GetUInt16ArrayVal(ManagementBaseObject mo, string name)
        {
            try
            {
                if (mo[name] != null)
                {
                    ushort[] orgArray = (ushort[])mo[name];
                    ushort[] nArray = new ushort[orgArray.Length];
                    System.Array.Copy(orgArray, nArray, orgArray.Length);
                    return nArray;
                }
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetInt16ArrayVal [{0}] : {1}", name, e.Message);
            }
            return null;
        }

        public static uint[] GetUInt32ArrayVal(ManagementBaseObject mo, string name)
        {
            try
            {
                if (mo[name] != null)
                {
                    uint[] orgArray = (uint[])mo[name];
                    uint[] nArray = new uint[orgArray.Length];
                    System.Array.Copy(orgArray, nArray, orgArray.Length);
                    return nArray;
                }
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetUInt32ArrayVal [{0}] : {1}", name, e.Message);
            }
            return null;
        }

        public static System.DateTime GetDateTimeVal(ManagementBaseObject mo, string name)
        {
            try
            {
                // A missing property gives DateTime.MinValue, the same value returned when parsing
                // fails.
                if (mo[name] == null)
                {
                    return System.DateTime.MinValue;
                }

                // The property is read as a DMTF datetime string and parsed by
                // ManagementDateTimeConverter. A malformed string throws, is logged below, and
                // gives MinValue.
                return ManagementDateTimeConverter.ToDateTime(GetStringVal(mo, name));
            }
            catch (System.Exception e)
            {
                // The catch reads the property again only to shape the log message. A null value
                // would otherwise fail on GetType.
                if (mo[name] == null)
                {
                    Log.Except("Exception in GetDateTimeVal mo[{0}] is null", name);
                }
                else
                {
                    Log.Except("Exception in GetDateTimeVal [{0}] : {1} Type:{2} Value:{3}", name, e.Message, mo[name].GetType(), mo[name]);
                }
            }
            return System.DateTime.MinValue;
        }

        public static System.TimeSpan GetTimeSpanVal(ManagementBaseObject mo, string name)
        {
            try
            {
                string val = GetStringVal(mo, name);
                System.TimeSpan retVal;
                // A missing or empty property gives a zero TimeSpan.
                if (string.IsNullOrEmpty(val))
                {
                    retVal = new System.TimeSpan();
                }
                else if (System.TimeSpan.TryParse(val, out retVal) == false)
                {
                    // This is the fallback when TimeSpan.TryParse fails. The string is split on
                    // '.' and ':', and only when that gives exactly three parts is a value built
                    // from them. Otherwise the zero TimeSpan left by TryParse is returned.
                    // Non-numeric parts make int.Parse throw, which is logged, and a zero TimeSpan
                    // is returned.
                    string[] toks = val.Split(new char[] { '.', ':' });
                    if (toks.Length == 3)
                    {
                        retVal = new System.TimeSpan(0, 0, 0, int.Parse(toks[0]) * 1000, int.Parse(toks[1]) + int.Parse(toks[2]));
                    }
                }

                return retVal;
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetDateTimeVal [{0}] : {1} Type:{2} Value:{3}", name, e.Message, mo[name].GetType(), mo[name]);
            }
            return new System.TimeSpan();
        }

        public static string GetIdVal(ManagementBaseObject mo, string name)
        {
            // The property name doubles as the key name looked for inside the path.
            return ExtractId(GetStringVal(mo, name), name);
        }

        public static string ExtractId(string str, string Id)
        {
            // For Id "DeviceId" the pattern is "DeviceId=". The text after its last occurrence is
            // kept, so a path ending in DeviceId="5" yields "5" once the quotes are stripped.
            string pattern = string.Format("{0}=", Id);
            string result = string.Empty;

            int pos = str.LastIndexOf(pattern);
            // A match at position 0 does not count as found, so "DeviceId=5" is kept whole. With
            // no match at all, the whole string is cleaned and returned.
            if (pos > 0)
            {
                result = str.Substring(pos + pattern.Length);
            }
            else
            {
                result = str;
            }

            // Backslashes, quotes, question marks, apostrophes and percent signs are removed from
            // the whole result, not only from its ends.
            result = result.Replace("\\", string.Empty);
            result = result.Replace("\"", string.Empty);
            result = result.Replace("?", string.Empty);
            result = result.Replace("'", string.Empty);
            result = result.Replace("%", string.Empty);

            return result;
        }
    }
}
