/*
 * Reads, raises and clears alerts through WMI by working on the NORVENOR_Alert class in the scope
 * given by Cim.GetScope. GetAlert looks up an alert by AlertID with a WQL query and wraps the
 * first match in an AlertCimElement. RaiseAlert and ClearAlert call the class's WriteEntry and
 * RemoveAlert methods and return their result code. Both return 0 on success, the provider's
 * nonzero returnValue unchanged, or 99 for a null alert or a ManagementException. The shared
 * static outstandingAlerts dictionary is not read or written by any method here.
 */
using System;
using System.Collections.Generic;
using System.Management;
using VelteDor;
using WDSoftwareServicesLib;

namespace NorsaVan
{
    /// <summary>
    /// Helper class for retrieving/raising/clearing alerts
    /// </summary>
    public class AlertHelper
    {
        /// <summary>
        /// List of alert IDs currently raised by LCD service.
        /// </summary>
        public static Dictionary<string,   AlertCimElement> outstandingAlerts = new Dictionary<string, AlertCimElement>();
        /// <summary>
        /// Get an existing Alert instance
        /// </summary>
        /// <param name="strAlertId">AlertID of the alert</param>
        /// <returns>Alert instance, null if the instance is not found</returns>
        public static AlertCimElement GetAlert(string strAlertId)
        {
            ManagementObject targetMO = null;
            ManagementObjectSearcher searcher;
            try
            {
                // Backslashes are doubled before quotes are escaped, so the added escapes are not
                // doubled again; for example a'b becomes a\'b inside the quoted WQL literal. A
                // null ID is searched as an empty string.
                string escapedAlertId = (strAlertId ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                searcher = new ManagementObjectSearcher(
                        Cim.GetScope().Path.Path,
                        string.Format("Select * From NORVENOR_Alert Where AlertID='{0}'", escapedAlertId));
                // Only the first result is kept; if several instances share the AlertID, the one
                // returned depends on enumeration order.
                foreach (ManagementObject mo in searcher.Get())
                {
                    targetMO = mo;
                    break;
                }
            }
            catch (Exception e)
            {
                // Catch all exceptions here and return null
                Log.Warning("Failed to get Alert {0}: {1}", strAlertId, e);
                // A query failure returns null, the same result as no match, so callers cannot
                // tell the two cases apart.
                return null;
            }
            if (null == targetMO)
            {
                return null;
            }
            else
            {
                return new AlertCimElement(targetMO);
            }
        }

        /// <summary>
        /// Assigns one method input parameter and logs and ignores any SystemException, so a failed
        /// property does not stop the assignments that follow.
        /// </summary>
        public static void SetParm(ManagementBaseObject mbo, string valName, object val)
        {
            try
            {
                mbo[valName] = val;
            }
            catch (SystemException e)
            {
                Log.Except(e.Message);
            }
        }

        /// <summary>
        /// create a new Alert instance
        /// </summary>
        /// <param name="alert">Alert to be raised</param>
        /// <returns>0 if successful</returns>
        public static uint RaiseAlert(AlertCimElement alert)
        {
            ManagementClass mcAlert;
            ManagementBaseObject inParams, outParams;
            uint result = 0;

            // 99 is the local failure code, kept apart from the codes the provider returns.
            if (alert == null)
            {
                return 99;
            }
            try
            {
                mcAlert = new ManagementClass(
                        Cim.GetScope().Path.Path, "NORVENOR_Alert", null);
                inParams = mcAlert.GetMethodParameters("WriteEntry");
                SetParm(inParams, "AlertID", alert.AlertID);
                SetParm(inParams, "Caption", alert.Caption);
                SetParm(inParams, "Message", alert.Message);
                SetParm(inParams, "Severity", alert.Severity);
                SetParm(inParams, "Source", alert.Source);
                SetParm(inParams, "CategoryNumber", alert.CategoryNumber);
                SetParm(inParams, "RawData", alert.Data);
                SetParm(inParams, "EmailNotificationState", alert.EmailNotificationState);
                SetParm(inParams, "ResolutionState", alert.ResolutionState);
                // WriteEntry is a static method on the NORVENOR_Alert class, so it is invoked on the
                // class and not on an instance.
                outParams = mcAlert.InvokeMethod("WriteEntry", inParams, null);
                result = (uint)outParams["returnValue"];
                // A nonzero provider code is logged and passed back to the caller unchanged.
                if (result != 0)
                {
                    Log.Error("Failed to create alert {0}: returnvalue={1}", alert.AlertID, result);
                    return result;
                }
            }
            catch (ManagementException e)
            {
                Log.Error("Failed to create alert {0}: {1}",
                    alert.AlertID, e);
                return 99;
            }

            return 0;
        }

        /// <summary>
        /// clear an existing alert
        /// </summary>
        /// <param name="strAlertId">AlertID to be cleared</param>
        /// <returns>0 if successful</returns>
        public static uint ClearAlert(string strAlertId)
        {
            ManagementClass mcAlert;
            ManagementBaseObject inParams, outParams;
            uint result = 0;

            try
            {
                mcAlert = new ManagementClass(
                        Cim.GetScope().Path.Path, "NORVENOR_Alert", null);
                inParams = mcAlert.GetMethodParameters("RemoveAlert");
                // Assigned directly rather than through SetParm, so a failure here is not
                // swallowed.
                inParams["AlertID"] = strAlertId;

                outParams = mcAlert.InvokeMethod("RemoveAlert", inParams, null);
                result = (uint)outParams["returnValue"];
                if (result != 0)
                {
                    Log.Error("Failed to clear alert {0}: returnvalue={1}", strAlertId, result);
                    return result;
                }
            }
            catch (ManagementException e)
            {
                Log.Error("Failed to clear alert {0}: {1}",
                    strAlertId, e);
                // Same result convention as RaiseAlert: 0 on success, the provider code when
                // returnValue is nonzero, and 99 on a ManagementException.
                return 99;
            }

            return 0;
        }
    }
}
