/*
 * Manages the update alert. It keeps the requested alert type as an integer in the AlertState
 * value under SoftwareUpdate, and asks AlertHelper to raise or clear the matching alert. A request
 * for None clears update alerts. Any other type is raised only when AlertHelper does not already
 * report it. Each public method logs SystemException and does not rethrow it.
 */
using System;
using System.Linq;
using WDSoftwareServicesLib;
using VelteDor;

namespace WDUpdateService
{
    public class UpdateAlertManager
    {
        private static object raiseAlertLock = new object();

        public static void SetState(UpdateAlertType alertType)
        {
            try
            {
                if (alertType == UpdateAlertType.None)
                {
                    Log.Info("SetState: Desired state is None. Clearing Update Alerts");
                    // The state is stored before the alerts are cleared, so GetState reports None
                    // even if clearing throws.
                    WDSoftwareServicesLib.Registry.SetValue("SoftwareUpdate", "AlertState", (int)alertType);
                    AlertHelper.ClearUpdateAlerts();
                }
                else
                {
                    WDSoftwareServicesLib.Registry.SetValue("SoftwareUpdate", "AlertState", (int)alertType);

                    // This check is not under raiseAlertLock. RaiseUpdateAlert checks again while
                    // holding the lock.
                    AlertCimElement alert = AlertHelper.GetAlert(alertType);
                    if (alert != null)
                    {
                        Log.Info("SetState: Desired alert {0} already raised. Skipping RaiseUpdateAlert.", alertType.ToString());
                    }
                    else
                    {
                        Log.Info("SetState: Raising Alert {0}", alertType.ToString());
                        RaiseUpdateAlert(alertType);
                    }
                }
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        public static UpdateAlertType GetState()
        {
            UpdateAlertType retVal = UpdateAlertType.None;

            try
            {
                // Casts the stored integer straight to the enum. A failed read or cast returns
                // None.
                retVal = (UpdateAlertType)WDSoftwareServicesLib.Registry.GetValue("SoftwareUpdate", "AlertState");
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
                retVal = UpdateAlertType.None;
            }

            return retVal;
        }


        public static void ClearUpdateAlerts()
        {
            try
            {
                AlertHelper.ClearUpdateAlerts();
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        public static void ClearFinishedUpdateAlerts()
        {
            try
            {
                // raiseAlertLock is taken only here and in RaiseUpdateAlert, so clearing finished
                // alerts and raising a new one do not run at the same time.
                lock (raiseAlertLock)
                {
                    AlertHelper.ClearFinishedUpdateAlerts();
                }
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        public static void RaiseUpdateAlert(UpdateAlertType alertType)
        {
            try
            {
                lock (raiseAlertLock)
                {
                    if (alertType == UpdateAlertType.None)
                    {
                        AlertHelper.ClearUpdateAlerts();
                    }
                    else
                    {
                        AlertCimElement currentAlert = AlertHelper.GetAlert(alertType);
                        if (currentAlert != null)
                        {
                            Log.Info("Alert Already Raised: {0}", currentAlert.AlertID);
                        }
                        else
                        {
                            // Clears the update alerts first, then raises the requested one.
                            AlertHelper.ClearUpdateAlerts();
                            AlertHelper.RaiseAlert(alertType);
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }
    }
}
