/*
 * Specializes Fan for CPU fans: the public constructor fixes the hardware type to FAN_TYPE_CPU,
 * while the protected one lets subclasses pass another type but always reports item type CPU_FAN.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;
using WDHWLibDn;
using WDSoftwareServicesLib;
using WDSystemConfig;

namespace WDEnclosure
{
    public class CPUFan : Fan
    {
        public CPUFan(String name, Int32 fanIndex, String profileName) : this(name, fanIndex, WDHWLib.FAN_TYPE.FAN_TYPE_CPU, profileName) 
        {
        }

        protected CPUFan(String name, Int32 fanIndex, WDHWLib.FAN_TYPE fanType, String profileName)
            : base(name, fanIndex, fanType, ItemType.CPU_FAN, profileName)
        {
        }
    }
}
