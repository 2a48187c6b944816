/*
 * Wraps the WMI class NORVENOR_Alert. As a CimElementList it loads every alert into
 * AlertCimElement objects, and its static methods read a single alert or invoke the provider's
 * methods to create, remove and change alerts. Raising or removing an alert first requires an
 * entry in AlertDefinitionList, which supplies severity and e-mail state; RaiseAlert also falls
 * back to AlertStringList for missing texts. The methods fill input parameters on a
 * ManagementClass, invoke the method and compare returnValue with ErrorCode values. Some calls
 * reach the class through Cim.GetScope() and others through the Namespace field directly.
 */
using System;
using System.Management;
using System.Reflection;

namespace VelteDor
{
    public class NORVENOR_Alert : CimElementList
    {
        private static string Namespace = @"\root\WD_Technologies";
        private static string Class = "NORVENOR_Alert";
        private static string Query = "Select * from " + Class;

        /// <summary>
        /// Lazily created singleton guarded by double-checked locking; the constructor is public
        /// too, so other instances can still be made.
        /// </summary>
        private static NORVENOR_Alert _instance = null;
        private static object lockObject = new object();

        public static NORVENOR_Alert GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                        _instance = new NORVENOR_Alert();
                }
            }
            return _instance;
        }

        public NORVENOR_Alert() : base(Namespace, Class)
        {
        }

        /// <summary>
        /// Backslashes are doubled and single quotes escaped so the ID fits the quoted WQL literal:
        /// an ID of a'b is sent as a\'b. A null ID searches for an empty one. Only the first
        /// matching object is used; no match, or a query error logged as a warning, returns null.
        /// </summary>
        public static AlertCimElement GetAlert(string strAlertId)
        {
            ManagementObject mo = null;
            try
            {
                string safeAlertId = (strAlertId ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(
                    Cim.GetScope().Path.Path,
                    String.Format("Select * From {0} Where AlertID='{1}'", Class, safeAlertId)
                    );

                foreach (ManagementObject obj in moSearcher.Get())
                {
                    mo = obj;
                    break;
                }
            }
            catch (Exception e)
            {
                WDSoftwareServicesLib.Log.Warning("Failed to get Alert {0}: {1}", strAlertId, e);
                return null;
            }

            if (mo == null)
            {
                return null;
            }

            return new AlertCimElement(mo);
        }

        /// <summary>
        /// Only the texts, data, source and category come from the element; severity and e-mail
        /// state are still taken from the alert definition, and its ResolutionState is ignored.
        /// </summary>
        public static UInt32 RaiseAlert(AlertCimElement alert)
        {
            return RaiseAlert(alert.AlertID, alert.Caption, alert.Message, alert.Data, alert.Source, alert.CategoryNumber);
        }

        /// <summary>
        /// Returns ERROR_SUCCESS, the provider's nonzero returnValue, or 99
        /// (AlertResolutionType.Unknown) when the ID has no definition or WMI throws a
        /// ManagementException. A null caption or message means the stored strings are used; an
        /// empty string counts as supplied.
        /// </summary>
        public static UInt32 RaiseAlert(string id, string caption = null, string message = null, byte[] rawdata = null, string source = null, UInt16 categorynumber = 0)
        {
            //alert should be defined
            AlertDefinitionList defList;
            AlertDefinition def;

            try
            {
                //find alert definition
                defList = AlertDefinitionList.GetInstance();
                def = defList.GetDefinition(id);
                if (def == null)
                {
                    WDSoftwareServicesLib.Log.Warning("Cannot find alert definition for [{0}]", id);
                    return (uint)AlertCimElement.AlertResolutionType.Unknown;
                }


                //if caption and message are null, then try to get defaults from StringData
                if (caption == null || message == null)
                {
                    // Only null arguments are replaced: with caption given and message null, just
                    // the description is looked up. When the ID has no string entry, both texts
                    // become the ID itself, replacing even a caption or message the caller did
                    // supply.
                    AlertStringList strList = AlertStringList.GetInstance();
                    AlertString str = strList.GetStringSet(id);
                    if (str == null)
                    {
                        WDSoftwareServicesLib.Log.Warning("Cannot find alert strings for [{0}]", id);
                        caption = id;
                        message = id;
                    }
                    //Allow for calling with a caption and message where one of the parms is blank/empty string
                    if (caption == null)
                    {
                        caption = str.Title;
                    }

                    if (message == null)
                    {
                        message = str.Description;
                    }
                }

                //Fill in default values for optional values
                if (source == null)
                {
                    // Defaults the source to the entry assembly's simple name.
                    source = Assembly.GetEntryAssembly().GetName().Name;
                }

                //get scope & parameter objects
                ManagementClass alert_mc = new ManagementClass(Cim.GetScope().Path.Path, "NORVENOR_Alert", null);
                // Severity and e-mail state come from the definition, and every new alert starts
                // Unresolved; enums are passed to SetParm as boxed values.
                ManagementBaseObject inParams = alert_mc.GetMethodParameters("WriteEntry");
                SetParm(inParams, "AlertID", id);
                SetParm(inParams, "Caption", caption);
                SetParm(inParams, "Message", message);
                SetParm(inParams, "Severity", def.Severity);
                SetParm(inParams, "RawData", rawdata);
                SetParm(inParams, "Source", source);
                SetParm(inParams, "CategoryNumber", categorynumber);
                SetParm(inParams, "EmailNotificationState", def.SendEmail);
                SetParm(inParams, "ResolutionState", AlertCimElement.AlertResolutionType.Unresolved);
                ManagementBaseObject result = alert_mc.InvokeMethod("WriteEntry", inParams, null);
                // returnValue is unboxed straight to UInt32, so WriteEntry's return value must be
                // a uint32.
                UInt32 ret = (UInt32)result["returnValue"];

                switch (ret)
                {
                    case (UInt32)ErrorCode.ERROR_INVALID_PARAMETER:
                        {
                            WDSoftwareServicesLib.Log.Error("Failed to create alert {0}: Invalid or missing parameters.  returnValue={1}", id, ret);
                            return ret;
                        }
                    case (UInt32)ErrorCode.ERROR_SUCCESS:
                        {
                            return (UInt32)ErrorCode.ERROR_SUCCESS;
                        }
                    default:
                        {
                            WDSoftwareServicesLib.Log.Except("Failed to create alert {0}: returnvalue={1}", id, ret);
                            return ret;
                        }
                }
            }
            catch (ManagementException e)
            {
                WDSoftwareServicesLib.Log.Except("Failed to create alert {0}: {1}", id, e);
                return (uint)AlertCimElement.AlertResolutionType.Unknown;
            }
        }

        /// <summary>
        /// Each assignment is guarded separately, so a parameter the provider rejects is logged and
        /// left unset while the rest are still filled and the method is still invoked.
        /// </summary>
        protected static void SetParm(ManagementBaseObject mbo, string valName, object val)
        {
            try
            {
                mbo[valName] = val;
            }
            catch (System.SystemException e)
            {
                WDSoftwareServicesLib.Log.Except(e.Message);
            }
        }

        /// <summary>
        /// Also needs an alert definition and returns 99 without calling WMI when there is none.
        /// ERROR_NOT_FOUND is accepted quietly along with ERROR_SUCCESS; other codes are logged and
        /// returned, and an exception before returnValue is read returns 99.
        /// </summary>
        public static UInt32 RemoveAlert(string id)
        {
            uint ret = (uint)AlertCimElement.AlertResolutionType.Unknown;

            //alert should be defined
            AlertDefinitionList defList = AlertDefinitionList.GetInstance();
            AlertDefinition def = defList.GetDefinition(id);
            if (def == null)
            {
                WDSoftwareServicesLib.Log.Warning("Cannot find alert definition for [{0}]", id);
                return ret;
            }

            //get scope & parameter objects
            try
            {
                // Binds through the Namespace path itself rather than Cim.GetScope(), unlike
                // RaiseAlert and GetAlert.
                ManagementClass alert_mc = new ManagementClass(Namespace, "NORVENOR_Alert", null);
                ManagementBaseObject inParams = alert_mc.GetMethodParameters("RemoveAlert");
                inParams["AlertID"] = id;
                ManagementBaseObject result = alert_mc.InvokeMethod("RemoveAlert", inParams, null);
                ret = (uint)result["returnValue"];
                if (ret != (uint)ErrorCode.ERROR_NOT_FOUND && ret != (uint)ErrorCode.ERROR_SUCCESS)
                {
                    WDSoftwareServicesLib.Log.Warning("Failed to remove alert {0}: returnvalue={1}", id, ret);
                }
            }
            catch (Exception e)
            {
                WDSoftwareServicesLib.Log.Except("Exception in NORVENOR_Alert.RemoveAlert(): {0}", e.Message);
            }
            return ret;
        }

        /// <summary>
        /// The enum is sent as a ushort, e.g. Ignored as 1. Returns true only when returnValue is
        /// ERROR_SUCCESS; any exception is logged and gives false.
        /// AlertCimElement.SetResolutionState routes here.
        /// </summary>
        public static bool SetResolutionState(string alertId, AlertCimElement.AlertResolutionType resolutionState)
        {
            bool ret = false;
            try
            {
                ManagementClass alert_mc = new ManagementClass(Namespace, Class, null);
                ManagementBaseObject inParams = alert_mc.GetMethodParameters("SetResolutionState");
                inParams["AlertID"] = alertId;
                inParams["ResolutionState"] = (ushort)resolutionState;
                ManagementBaseObject result = alert_mc.InvokeMethod("SetResolutionState", inParams, null);
                ret = ((UInt32)result["returnValue"] == (UInt32)ErrorCode.ERROR_SUCCESS);
            }
            catch (Exception e)
            {
                WDSoftwareServicesLib.Log.Except("Exception in NORVENOR_Alert.SetResolutionState(): AlertID={0} ResolutionState={1}.  {2}",
                    alertId, resolutionState, e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Same pattern as SetResolutionState: RequiredSent is sent as 2, and only ERROR_SUCCESS
        /// gives true.
        /// </summary>
        public static bool SetEmailNotificationState(string alertId, AlertCimElement.AlertEmailNotificationType state)
        {
            bool ret = false;
            try
            {
                ManagementClass alert_mc = new ManagementClass(Namespace, Class, null);
                ManagementBaseObject inParams = alert_mc.GetMethodParameters("SetEmailNotificationState");
                inParams["AlertID"] = alertId;
                inParams["EmailNotificationState"] = (ushort)state;
                ManagementBaseObject result = alert_mc.InvokeMethod("SetEmailNotificationState", inParams, null);
                ret = ((UInt32)result["returnValue"] == (UInt32)ErrorCode.ERROR_SUCCESS);
            }
            catch (Exception e)
            {
                WDSoftwareServicesLib.Log.Except("Exception in NORVENOR_Alert.SetEmailNotificationState(): AlertID={0} EmailNotificationState={1}.  {2}",
                    alertId, state, e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Takes no alert ID and checks no definitions; returns true only on ERROR_SUCCESS, and
        /// exceptions are logged as warnings and give false.
        /// </summary>
        public static bool RemoveAllAlerts()
        {
            bool ret = false;
            try
            {
                ManagementClass alert_mc = new ManagementClass(Namespace, Class, null);
                ManagementBaseObject inParams = alert_mc.GetMethodParameters("RemoveAllAlerts");
                ManagementBaseObject result = alert_mc.InvokeMethod("RemoveAllAlerts", inParams, null);
                ret = ((UInt32)result["returnValue"] == (UInt32)ErrorCode.ERROR_SUCCESS);
            }
            catch (Exception e)
            {
                WDSoftwareServicesLib.Log.Warning("Exception in NORVENOR_Alert.RemoveAllAlerts(): {0}", e.Message);
            }
            return ret;
        }
    }
}
