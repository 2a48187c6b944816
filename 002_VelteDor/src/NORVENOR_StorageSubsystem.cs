using System;
using System.Linq;
using System.Management;
using WDSoftwareServicesLib;

namespace VelteDor
{
    /// <summary>
    /// Wraps every instance of the storage-subsystem class in the management namespace; each
    /// entry's Value is a StorageSubsystemCimElement.
    /// </summary>
    public class NORVENOR_StorageSubsystem : CimElementList
    {
        private static string Namespace = "\\root\\LanteLio";
        private static string Class = "NORVENOR_StorageSubsystem";
        private static string Query = "Select * from " + Class;

        private static NORVENOR_StorageSubsystem _instance = null;
        private static object lockObject = new object();

        /// <summary>
        /// Double-checked lock, so concurrent first callers share one list instead of each building
        /// their own.
        /// </summary>
        public static NORVENOR_StorageSubsystem GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new NORVENOR_StorageSubsystem();
                    }
                }
            }
            return _instance;
        }
        /// <summary>
        /// Determines if the hardware supports JBOD mode (currently, Infinity JBOD mode) and if JBOD mode is supported,
        /// what the JBOD mode currently set to(true = enabled, false = disabled).
        /// </summary>
        /// <param name="currentJBODMode">True, JBOD mode is enabled. False, JBOD mode is disabled.
        /// This parameter is only valid if the function returns true indicating that the hardware supports JBOD mode.</param>
        /// <returns>True, the hardware supports JBOD mode. False, the hardware does not support JBOD mode.</returns>
        public bool SupportJBODMode(out bool currentJBODMode)
        {
            // Both results start false, so a list with no entries, or none that supports JBOD,
            // reports unsupported and disabled.
            bool jbodSupported = false;
            currentJBODMode = false;
            // initialize out parameter
            foreach (var entry in this)
            {
                // each entry represents a storage subsystem
                StorageSubsystemCimElement subsystem = (StorageSubsystemCimElement)entry.Value;
                // Only the first subsystem that supports JBOD is read; any later ones are ignored.
                if (subsystem.SupportsJBOD)
                {
                    jbodSupported = true;
                    currentJBODMode = subsystem.JBODMode;
                    break;
                    // this library is not designed to handle multiple StorageSubsystem instances.
                    // therefore, the for loop will not execute more than once currently.
                }
            }

            return jbodSupported;
        }


        /// <summary>
        /// Returns the JBOD mode the enclosure is currently set to.
        /// </summary>
        /// <returns>True, JBOD mode is enabled. False, JBOD mode is disabled.
        /// Note: check that the hardware supports JBOD mode using the SupportJBODMode() function.</returns>
        public bool GetJBODMode()
        {
            // Returns false both when JBOD is disabled and when no subsystem supports it, so the
            // two cases can't be told apart here.
            bool jbodMode = false;

            foreach (var entry in this)
            {
                // each entry represents a storage subsystem
                StorageSubsystemCimElement subsystem = (StorageSubsystemCimElement)entry.Value;
                if (subsystem.SupportsJBOD)
                {
                    jbodMode = subsystem.JBODMode;
                    break;
                    // this library is not designed to handle multiple StorageSubsystem instances.
                    // therefore, the for loop will not execute more than once currently.
                }
            }

            return jbodMode;
        }

        /// <summary>
        /// Sets the enclosure to a specified JBOD mode.
        /// </summary>
        /// <param name="enable">True = enable JBOD mode. False = disable JBOD mode.</param>
        /// <returns>True if the operation completed successfully. False if the operation fails.</returns>
        public bool SetJBODMode(bool enable)
        {
            bool returnSuccess = false;
            // Queries the service afresh instead of using the cached list, so the method is
            // invoked on a live object.
            try
            {
                // if more than one instance of the NORVENOR_StorageSubsystem class exists, this will not work
                String sql = String.Format("SELECT * FROM {0}", NORVENOR_StorageSubsystem.Class);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(NORVENOR_StorageSubsystem.Namespace, sql);

                foreach (ManagementObject item in searcher.Get())
                {
                    bool fSupportsJBOD = Base.GetBoolVal(item, "SupportsJBOD");
                    // Subsystems without JBOD support are skipped; if none supports it, nothing is
                    // invoked and the result stays false.
                    if (fSupportsJBOD == true)
                    {
                        ManagementBaseObject methodParameter = item.GetMethodParameters("SetJBODMode");
                        // The service takes the flag as an integer, 1 to enable and 0 to disable.
                        methodParameter["enableJBODMode"] = enable ? 1 : 0;
                        ManagementBaseObject methodResult = item.InvokeMethod("SetJBODMode", methodParameter, null);

                        // Only a ReturnValue of 0 counts as success; any other code, or an
                        // exception, leaves the result false.
                        returnSuccess |= ((uint)methodResult["ReturnValue"] == 0);
                        break;  // since there should only be a single instance of StorageSubsystem exists, breaking after processing the single instance
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so callers only see the false return.
                Log.Except("Exception in NORVENOR_StorageSubsystem.SetJBODMode(): enable={0}.  {1}",
                enable, ex.Message);
            }

            return returnSuccess;
        }

        /// <summary>
        /// Deletes a virtual disk. All data on the virtual disk is lost.
        /// </summary>
        /// <param name="subsystem">The storage subsystem cim element associated with virtual disk.</param>
        /// <param name="strVDObjectId">The object id of the virtual disk to delete.</param>
        /// <returns>DeleteVirtualDisk error code.</returns>
        public static uint DeleteVirtualDisk(StorageSubsystemCimElement subsystem, string strVDObjectId)
        {
            // 99 is returned when inputs are missing or the call throws, so callers can't tell a
            // rejected argument from a failed call.
            uint uiResult = 99;

            // A null subsystem, a subsystem with no management object, or a null or empty id
            // returns 99 without contacting the service.
            if (subsystem == null || subsystem.Object == null || string.IsNullOrEmpty(strVDObjectId))
            {
                return uiResult;
            }

            try
            {
                ManagementBaseObject methodParameter = subsystem.Object.GetMethodParameters("DeleteVirtualDisk");
                methodParameter["VirtualDiskObjectId"] = strVDObjectId;
                ManagementBaseObject methodResult = subsystem.Object.InvokeMethod("DeleteVirtualDisk", methodParameter, null);

                // The service's own error code is passed back unchanged; 0 is treated as success
                // elsewhere in this class.
                uiResult = (uint)methodResult["ReturnValue"];
            }
            catch (Exception ex)
            {
                Log.Except("Exception in NORVENOR_StorageSubsystem.DeleteVirtualDisk(): VD={0}.  {1}",
                            strVDObjectId, 
                            ex.Message);
            }

            return uiResult;
        }

        /// <summary>
        /// Rebuilds a virtual disk.
        /// </summary>
        /// <param name="subsystem">The storage subsystem cim element associated with virtual disk.</param>
        /// <param name="strVDObjectId">The object id of the virtual disk to rebuild.</param>
        /// <param name="lstStrPhysicalDiskObjectIds">The list of physical disk object Ids used to rebuild the virtual disk.</param>
        /// <returns>RebuildVirtualDisk error code.</returns>
        public static uint RebuildVirtualDisk(StorageSubsystemCimElement subsystem, string strVDObjectId, string[] lstStrPhysicalDiskObjectIds)
        {
            uint uiResult = 99;

            // A rebuild also needs at least one physical disk id; a null or empty array returns 99
            // before any call.
            if (subsystem == null || subsystem.Object == null || string.IsNullOrEmpty(strVDObjectId) || lstStrPhysicalDiskObjectIds == null || lstStrPhysicalDiskObjectIds.Length == 0)
            {
                return uiResult;
            }

            try
            {
                ManagementBaseObject methodParameter = subsystem.Object.GetMethodParameters("RebuildVirtualDisk");
                methodParameter["VirtualDiskObjectId"] = strVDObjectId;
                // The whole id array is passed as one method parameter.
                methodParameter["PhysicalDiskObjectIds"] = lstStrPhysicalDiskObjectIds;
                ManagementBaseObject methodResult = subsystem.Object.InvokeMethod("RebuildVirtualDisk", methodParameter, null);

                uiResult = (uint)methodResult["ReturnValue"];
            }
            catch (Exception ex)
            {
                // The disk ids are joined with commas so the whole list appears in the log.
                Log.Except("Exception in NORVENOR_StorageSubsystem.RebuildVirtualDisk(): VD={0}. PDs={1}. {2}",
                            strVDObjectId,
                            string.Join(",", lstStrPhysicalDiskObjectIds),
                            ex.Message);
            }

            return uiResult;
        }

        /// <summary>
        /// Migrates a virtual disk.
        /// </summary>
        /// <param name="subsystem">The storage subsystem cim element associated with virtual disk.</param>
        /// <param name="strVDObjectId">The object id of the virtual disk to migrate.</param>
        /// <param name="lstStrPhysicalDiskObjectIds">The list of physical disk object ids used to migrate the virtual disk.</param>
        /// <param name="rsName">The name of the resiliency setting to apply to the virtual disk.</param>
        /// <returns>MigrateVirtualDisk error code.</returns>
        public static uint MigrateVirtualDisk(StorageSubsystemCimElement subsystem, string strVDObjectId, string[] lstStrPhysicalDiskObjectIds, string rsName)
        {
            uint uiResult = 99;

            // A migrate needs a virtual disk id, at least one physical disk id and a resiliency
            // setting name; if any is missing it returns 99.
            if (subsystem == null || subsystem.Object == null || string.IsNullOrEmpty(strVDObjectId) || lstStrPhysicalDiskObjectIds == null || lstStrPhysicalDiskObjectIds.Length == 0 || string.IsNullOrEmpty(rsName))
            {
                return uiResult;
            }

            try
            {
                ManagementBaseObject methodParameter = subsystem.Object.GetMethodParameters("MigrateVirtualDisk");
                methodParameter["VirtualDiskObjectId"] = strVDObjectId;
                methodParameter["PhysicalDiskObjectIds"] = lstStrPhysicalDiskObjectIds;
                methodParameter["ResiliencySettingName"] = rsName;
                ManagementBaseObject methodResult = subsystem.Object.InvokeMethod("MigrateVirtualDisk", methodParameter, null);

                uiResult = (uint)methodResult["ReturnValue"];
            }
            catch (Exception ex)
            {
                Log.Except("Exception in NORVENOR_StorageSubsystem.MigrateVirtualDisk(): VD={0}. PDs={1}. RS={2}. {3}",
                            strVDObjectId,
                            string.Join(",", lstStrPhysicalDiskObjectIds),
                            rsName,
                            ex.Message);
            }

            return uiResult;
        }

        /// <summary>
        /// Public, so callers can build their own list as well as share the GetInstance one.
        /// </summary>
        public NORVENOR_StorageSubsystem()
            : base(Namespace, Class)
        {
        }
    }
}
