using System;
using VelteDor;
using WDSoftwareServicesLib;

namespace WDUpdateService
{
    /// <summary>
    /// The update alerts in the alert store (NORVENOR_Alert), named after UpdateAlertType.
    /// </summary>
    public static class AlertHelper
    {
        public static AlertCimElement GetAlert(UpdateAlertType alertType)
        {
            return NORVENOR_Alert.GetAlert(alertType.ToString());
        }

        public static void RaiseAlert(UpdateAlertType alertType)
        {
            NORVENOR_Alert.RaiseAlert(alertType.ToString());
        }

        public static void ClearAlert(UpdateAlertType alertType)
        {
            if (GetAlert(alertType) != null)
            {
                NORVENOR_Alert.RemoveAlert(alertType.ToString());
            }
        }

        /// <summary>
        /// Removes every raised update alert.
        /// </summary>
        public static void ClearUpdateAlerts()
        {
            foreach (UpdateAlertType alertType in Enum.GetValues(typeof(UpdateAlertType)))
            {
                if (alertType != UpdateAlertType.None)
                {
                    ClearAlert(alertType);
                }
            }
        }

        /// <summary>
        /// Removes the alerts that report the end of an update (complete or failed).
        /// </summary>
        public static void ClearFinishedUpdateAlerts()
        {
            ClearAlert(UpdateAlertType.WDUpdateComplete);
            ClearAlert(UpdateAlertType.WDUpdateFailed);
        }
    }
}
