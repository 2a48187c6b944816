using System.Management;
using VelteDor;
using WDSoftwareServicesLib;

namespace VelteTec
{
    internal class AlertHelper
    {
        // Retrieve an alert from the AMS
        public static Alert GetAlert(string strAlertId)
        {
            ManagementObject cimAlert = null;

            try
            {
                // Backslashes are doubled before quotes are escaped, so the backslash added for a
                // quote is not doubled again. A null id becomes an empty string and matches an
                // alert whose AlertID is empty, if any.
                string escapedAlertId = (strAlertId ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(Cim.GetScope().Path.Path,
                                                                                    string.Format(
                                                                                        "Select * From NORVENOR_Alert Where AlertID='" + escapedAlertId + "'"));
                // Only the first matching instance is kept; any further alerts with the same id
                // are ignored.
                foreach (ManagementObject cimObj in moSearcher.Get())
                {
                    cimAlert = cimObj;
                    break;
                }
            }
            catch (System.Exception e)
            {
                Log.Warning("Failed to get Alert {0}: {1}", strAlertId, e);
                // A query failure and "no such alert" both return null, so callers cannot tell
                // them apart except through the log.
                return null;
            }

            if (cimAlert == null)
                return null;
            else
                return new Alert(cimAlert);
        }

        /// <summary>
        /// Builds an alert with the fixed source "TranslationLayer", category 0 and no raw data,
        /// then raises it through the overload below.
        /// </summary>
        public static uint RaiseAlert(string id, string caption, string message, AlertSeverityType severity, AlertEmailNotificationType emailNotification)
        {
            return RaiseAlert(new Alert(id)
                                  {
                                      Caption = caption,
                                      Message = message,
                                      Severity = severity,
                                      Source = "TranslationLayer",
                                      CategoryNumber = 0,
                                      Data = null,
                                      EmailNotificationState = emailNotification
                                  });
        }

        // Raise an Alert to AMS via CIM
        public static uint RaiseAlert(Alert alert)
        {
            if (alert == null)
                return 99;

            try
            {
                ManagementClass newCimAlert = new ManagementClass(Cim.GetScope().Path.Path,
                                                                    "NORVENOR_Alert", null);
                ManagementBaseObject cimAlertParams = newCimAlert.GetMethodParameters("WriteEntry");
                cimAlertParams["AlertID"] = alert.AlertId;
                cimAlertParams["Caption"] = alert.Caption;
                cimAlertParams["Message"] = alert.Message;
                cimAlertParams["Severity"] = alert.Severity;
                cimAlertParams["Source"] = alert.Source;
                cimAlertParams["CategoryNumber"] = alert.CategoryNumber;
                cimAlertParams["EmailNotificationState"] = alert.EmailNotificationState;
                cimAlertParams["RawData"] = alert.Data;
                // ResolutionState is sent only when known, so the provider's default applies
                // otherwise.
                if (alert.ResolutionState != AlertResolutionType.Unknown)
                    cimAlertParams["ResolutionState"] = alert.ResolutionState;
                Log.Info("Raising alert: {0}", alert.AlertId);
                ManagementBaseObject writeEntryMethodOutput = newCimAlert.InvokeMethod("WriteEntry", cimAlertParams, null);
                // The unboxing cast requires the provider to return returnValue as a uint32; any
                // other type throws InvalidCastException, which is not caught here.
                uint returnValue = (uint)writeEntryMethodOutput["returnValue"];
                if (returnValue != 0)
                {
                    Log.Error("Failed to create alert {0}: returnvalue={1}", alert.AlertId, returnValue);
                    return returnValue;
                }
            }
            catch (ManagementException be)
            {
                Log.Error("Failed to create alert {0}: {1}", alert.AlertId, be);
                return 99;
            }

            return 0;
        }

        /// <summary>
        /// Same return convention as RaiseAlert: 0 on success, the provider's nonzero code, or 99
        /// on a ManagementException.
        /// </summary>
        public static uint ClearAlert(string strAlertId)
        {
            try
            {
                ManagementClass clsAlert = new ManagementClass(Cim.GetScope().Path.Path,
                                                                    "NORVENOR_Alert", null);
                ManagementBaseObject AlertRem = clsAlert.GetMethodParameters("RemoveAlert");
                AlertRem["AlertID"] = strAlertId;
                Log.Info("Clearing alert: {0}", strAlertId);
                ManagementBaseObject clearEntryMethodOutput = clsAlert.InvokeMethod("RemoveAlert", AlertRem, null);
                uint returnValue = (uint)clearEntryMethodOutput["returnValue"];
                if (returnValue != 0)
                {
                    Log.Error("Failed to clear alert {0}: returnvalue={1}", strAlertId, returnValue);
                    return returnValue;
                }
            }
            catch (ManagementException be)
            {
                Log.Error("Failed to clear alert {0}: {1}", strAlertId, be);
                return 99;
            }

            return 0;
        }

        /// <summary>
        /// These typed getters never throw for a bad value: a missing property, a wrong type or a
        /// failed lookup is logged and mapped to a default (0, false, empty, null or MinValue). The
        /// casts are unboxing casts, so the property's type must match exactly; a uint16 property
        /// read with GetUIntVal logs and returns 0.
        /// </summary>
        public static string GetStringVal(ManagementBaseObject mo, string name)
        {
            try
            {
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

        /// <summary>
        /// Returns a copy so the caller can change it without touching the management object. When
        /// the value is null the result is a one-element array holding an empty string, not an
        /// empty array.
        /// </summary>
        public static string[] GetStringArrayVal(ManagementBaseObject mo, string name)
        {
            try
            {
                if (mo[name] != null)
                {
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
            return new string[] { string.Empty };
        }

        public static uint GetUIntVal(ManagementBaseObject mo, string name)
        {
            try
            {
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

        /// <summary>
        /// A zero character is reported as a space, the same value returned when the property is
        /// null or unreadable.
        /// </summary>
        public static char GetCharVal(ManagementBaseObject mo, string name)
        {
            char retChrArray = ' ';
            try
            {
                if (mo[name] != null)
                {
                    char tempArray = (char)mo[name];
                    retChrArray = tempArray == 0 ? ' ' : tempArray;
                }
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetCharVal [{0}] : {1}", name, e.Message);
            }
            return retChrArray;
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
                return (mo[name] != null) && ((bool)mo[name]);
            }
            catch (System.Exception e)
            {
                Log.Except("Exception in GetBoolVal [{0}] : {1}", name, e.Message);
            }
            return (false);
        }

        /// <summary>
        /// Returns a copy, or null when the value is missing or unreadable.
        /// </summary>
        public static byte[] GetByteArrayVal(ManagementBaseObject mo, string name)
        {
            try
            {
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

        /// <summary>
        /// The value must be in DMTF datetime form; a missing or malformed value yields
        /// DateTime.MinValue.
        /// </summary>
        public static System.DateTime GetDateTimeVal(ManagementBaseObject mo, string name)
        {
            try
            {
                if (mo[name] == null)
                {
                    return System.DateTime.MinValue;
                }

                return ManagementDateTimeConverter.ToDateTime(GetStringVal(mo, name));
            }
            catch (System.Exception e)
            {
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
                if (string.IsNullOrEmpty(val))
                {
                    retVal = new System.TimeSpan();
                }
                else if (System.TimeSpan.TryParse(val, out retVal) == false)
                {
                    // Fallback for values TimeSpan.TryParse rejects that split into exactly three
                    // parts on '.' or ':'. The first part is taken as seconds and the other two
                    // are added as milliseconds, so "5.200.3" gives 5 s + 203 ms. Any other part
                    // count gives a zero TimeSpan.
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
                // This reads mo[name] again, so a null property here throws out of the catch
                // block.
                Log.Except("Exception in GetDateTimeVal [{0}] : {1} Type:{2} Value:{3}", name, e.Message, mo[name].GetType(), mo[name]);
            }
            return new System.TimeSpan();
        }

        public static string GetIdVal(ManagementBaseObject mo, string name)
        {
            string val = GetStringVal(mo, name);

            return ExtractId(val, name);
        }

        /// <summary>
        /// Takes the text after the last "Id=" and strips backslashes, double and single quotes,
        /// '?' and '%'. For example, with Id "DeviceID", the text X.DeviceID="\\?\disk1" yields
        /// "disk1". A match at position 0 is not treated as a match, so the whole string is kept. A
        /// null str throws.
        /// </summary>
        public static string ExtractId(string str, string Id)
        {
            string pattern = string.Format("{0}=", Id);
            string result = string.Empty;

            int pos = str.LastIndexOf(pattern);
            if (pos > 0)
            {
                result = str.Substring(pos + pattern.Length);
            }
            else
            {
                result = str;
            }

            result = result.Replace("\\", string.Empty);
            result = result.Replace("\"", string.Empty);
            result = result.Replace("?", string.Empty);
            result = result.Replace("'", string.Empty);
            result = result.Replace("%", string.Empty);

            return result;
        }
    }
}
