/*
 * Turns a management class name into the matching CimElement subclass, optionally wrapping a given
 * ManagementObject. A static table maps each name to a constructor lambda and is built once.
 * Create looks the name up without regard to case and either calls the lambda with the object or
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace VelteDor
{
    /// <summary>
    /// Builds the CimElement type that reads a management class; class names match without case.
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// OrdinalIgnoreCase keys mean "cim_job" and "CIM_Job" find the same entry. Supporting a
        /// new class means adding one entry here. A key repeated in this initializer would make Add
        /// throw while the type is being initialized.
        /// </summary>
        private static readonly Dictionary<string, Func<ManagementObject, CimElement>> creators =
            new Dictionary<string, Func<ManagementObject, CimElement>>(StringComparer.OrdinalIgnoreCase)
            {
                { "CIM_Job", mo => new JobCimElement(mo) },
                { "NORVENOR_Alert", mo => new AlertCimElement(mo) },
                { "CIM_IPProtocolEndpoint", mo => new IPProtocolEndpointCimElement(mo) },
                { "CIM_NetworkPort", mo => new NetworkPortCimElement(mo) },
                { "Microsoft_IPMI", mo => new IPMICimElement(mo) },
                { "MSFT_NetLbfoTeam", mo => new NetLbfoTeamCimElement(mo) },
                { "MSFT_NetLbfoTeamMember", mo => new NetLbfoTeamMemberCimElement(mo) },
                { "Win32_NetworkAdapter", mo => new NetworkAdapterCimElement(mo) },
                { "Win32_PnPSignedDriver", mo => new PnPSignedDriverCimElement(mo) },
                { "Win32_Processor", mo => new ProcessorCimElement(mo) },
                { "CIM_ComputerSystem", mo => new ComputerSystemCimElement(mo) },
                { "NORVENOR_Disk", mo => new DiskCimElement(mo) },
                { "NORVENOR_Partition", mo => new PartitionCimElement(mo) },
                { "NORVENOR_PhysicalDisk", mo => new PhysicalDiskCimElement(mo) },
                { "NORVENOR_VirtualDisk", mo => new VirtualDiskCimElement(mo) },
                { "NORVENOR_Volume", mo => new VolumeCimElement(mo) },
                { "NORVENOR_StoragePool", mo => new StoragePoolCimElement(mo) },
                { "NORVENOR_StorageSubsystem", mo => new StorageSubsystemCimElement(mo) },
                { "NORVENOR_StorageJob", mo => new StorageJobCimElement(mo) },
                { "NORVENOR_StorageObject", mo => new StorageObjectCimElement(mo) },
                { "NORVENOR_ResiliencySetting", mo => new ResiliencySettingCimElement(mo) },
                { "Sensor", mo => new SensorCimElement(mo) },
                { "NumericSensor", mo => new NumericSensorCimElement(mo) },
            };

        public static CimElement Create(string cls)
        {
            // Passes a null object, so the element's constructor receives no ManagementObject to
            // read from.
            return Create(cls, null);
        }

        /// <summary>
        /// An unknown class name gives null.
        /// </summary>
        public static CimElement Create(string cls, ManagementObject mo)
        {
            Func<ManagementObject, CimElement> creator;
            // TryGetValue keeps unknown names from throwing, but a null cls still makes the
            // dictionary throw ArgumentNullException.
            return creators.TryGetValue(cls, out creator) ? creator(mo) : null;
        }
    }
}
