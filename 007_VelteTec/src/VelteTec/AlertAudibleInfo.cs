// Class to gather the Audible tone info from the registry and provide a method
// for changes to it to be called.

using WDSoftwareServicesLib;
using System.Linq;
using TransLayer;

namespace VelteTec
{
    /// <summary>
    /// Every get and set goes straight to the registry, so nothing is cached here.
    /// </summary>
    public class AlertAudibleInfo
    {
        public bool CriticalAudibleAlarmFlag
        {
            get 
            {
                // A missing value reads as false, so alarms stay off until someone sets them.
                return Registry.GetBool(ALERT_SETTINGS_KEY, "CriticalAudibleAlarmEnabled", false);
            }
            set
            {
                Registry.SetBool(ALERT_SETTINGS_KEY, "CriticalAudibleAlarmEnabled", value);
            }
        }

        public bool WarningAudibleAlarmFlag
        {
            get
            {
                return Registry.GetBool(ALERT_SETTINGS_KEY, "WarningAudibleAlarmEnabled", false);
            }
            set
            {
                Registry.SetBool(ALERT_SETTINGS_KEY, "WarningAudibleAlarmEnabled", value);
            }
        }

        public AlertAudibleInfo() {}

        private static string ALERT_SETTINGS_KEY = "AudibleAlert";
    }
}
