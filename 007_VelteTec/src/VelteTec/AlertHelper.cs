/*
 * Looks up, raises and clears alerts through the WMI class NORVENOR_Alert in the scope returned by
 * Cim.GetScope(). Each call builds its own searcher or ManagementClass, so the calls share no
 * state and can be made in any order. Lookup returns null when nothing matches or anything fails.
 * Raise and clear return the WMI method's returnValue, or 99 for a null alert or a
 * ManagementException, and 0 means success.
 */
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
                // A null id becomes an empty string. Backslashes are doubled before quotes are
                // escaped; if the order were swapped, the backslash added for each quote would be
                // doubled too. Example: O'B\x becomes O\'B\\x.
                string escapedAlertId = (strAlertId ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(Cim.GetScope().Path.Path,
                                                                                    string.Format(
                                                                                        "Select * From NORVENOR_Alert Where AlertID='{0}'", escapedAlertId));
                // Only the first matching instance is kept, and the break stops the enumeration
                // there.
                foreach (ManagementObject cimObj in moSearcher.Get())
                {
                    cimAlert = cimObj;
                    break;
                }
            }
            catch (System.Exception e)
            {
                // Every exception, including errors from the query, is logged and turned into
                // null, so callers see the same result as for an unknown id.
                Log.Warning("Failed to get Alert {0}: {1}", strAlertId, e);
                return null;
            }

            if (cimAlert == null)
                return null;
            else
                return new Alert(cimAlert);
        }

        public static uint RaiseAlert(string id, string caption, string message, AlertSeverityType severity, AlertEmailNotificationType emailNotification)
        {
            // Fills the fields the caller does not supply with fixed values: source
            // "TranslationLayer", category 0 and no raw data. Returns the same codes as the Alert
            // overload.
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
            // A null alert returns 99, the same code as a ManagementException, so callers cannot
            // tell the two apart.
            if (alert == null)
                return 99;

            try
            {
                ManagementClass newCimAlert = new ManagementClass(Cim.GetScope().Path.Path,
                                                                    "NORVENOR_Alert", null);
                // The names assigned below must match the in-parameters that WriteEntry declares
                // on the WMI class.
                ManagementBaseObject cimAlertParams = newCimAlert.GetMethodParameters("WriteEntry");
                cimAlertParams["AlertID"] = alert.AlertId;
                cimAlertParams["Caption"] = alert.Caption;
                cimAlertParams["Message"] = alert.Message;
                cimAlertParams["Severity"] = alert.Severity;
                cimAlertParams["Source"] = alert.Source;
                cimAlertParams["CategoryNumber"] = alert.CategoryNumber;
                cimAlertParams["EmailNotificationState"] = alert.EmailNotificationState;
                cimAlertParams["RawData"] = alert.Data;
                // ResolutionState is sent only when it is known, so an Unknown state leaves the
                // parameter unset.
                if (alert.ResolutionState != AlertResolutionType.Unknown)
                    cimAlertParams["ResolutionState"] = alert.ResolutionState;
                Log.Info("Raising alert: {0}", alert.AlertId);
                ManagementBaseObject writeEntryMethodOutput = newCimAlert.InvokeMethod("WriteEntry", cimAlertParams, null);
                uint returnValue = (uint)writeEntryMethodOutput["returnValue"];
                // A non-zero code from the provider is logged and passed back to the caller
                // unchanged.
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

        public static uint ClearAlert(string strAlertId)
        {
            try
            {
                // RemoveAlert is invoked on the class, not on an instance. The id is passed as a
                // method parameter, so it is not escaped the way the lookup query escapes it.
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
    }
}
