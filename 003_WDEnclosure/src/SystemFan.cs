/*
 * Specializes Fan for system fans: the public constructor fixes the hardware fan type to
 * FAN_TYPE_SYSTEM, while the protected one lets subclasses choose another type but always reports
 * item type SYSTEM_FAN.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;
using WDHWLibDn;
using WDSoftwareServicesLib;
using WDSystemConfig;

namespace WDEnclosure
{
    public class SystemFan : Fan
	{
        public SystemFan(String name, Int32 fanIndex, String profileName) : this(name, fanIndex, WDHWLib.FAN_TYPE.FAN_TYPE_SYSTEM, profileName) 
        {
        }

        protected SystemFan(String name, Int32 fanIndex, WDHWLib.FAN_TYPE fanType, String profileName)
            : base(name, fanIndex, fanType, ItemType.SYSTEM_FAN, profileName)
        {
        }
    }
}
