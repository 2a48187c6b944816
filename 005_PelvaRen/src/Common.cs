/*
 * Helper checks on physical-disk CIM elements: resolving a disk's item profile and its ranges,
 * classifying temperature, SMART, category and failure conditions, and mapping data-drive ports to
 * LED ports through the drive map. GetDriveProfileRange builds on GetDriveProfileName, and
 * IsDriveOvertemp builds on both. The only shared state is a lazily computed count of non-boot
 * drive-map entries, guarded by a static lock.
 */
using System;
using System.Linq;

using WDSoftwareServicesLib;
using VelteDor;
using WDSystemConfig;



namespace PelvaRen
{
    public class Common
    {

        /// <summary>
        /// Returns null when the disk has no model or there is no drive list. When the trimmed
        /// model has no entry in the drive list, it falls back to the default item profile.
        /// </summary>
        public static String GetDriveProfileName(PhysicalDiskCimElement pd)
        {
            Drivelist dl = null;
            DrivelistEntry match = null;
            String pfname = null;
            
            if (string.IsNullOrEmpty(pd.Model)) return null;
            dl = Drivelist.GetInstance();
            if (dl == null) return null;
            match = dl.Match(pd.Model.Trim());
            if (match == null)
            {
                // load default profile instead
                WDSystemConfig.ItemProfiles itemProfiles = WDSystemConfig.ItemProfiles.GetInstance();
                pfname = itemProfiles.GetDefaultItemProfile();
            }
            else
            {
                pfname = match.Profile;
            }
            return pfname;
        }

        /// <summary>
        /// Looks up the named range in the disk's profile. It returns null when no profile name can
        /// be resolved, so callers must null-check the result.
        /// </summary>
        public static Range GetDriveProfileRange(PhysicalDiskCimElement pd, String name)
        {
            String pfname = "";
            pfname = GetDriveProfileName(pd);
            if (!String.IsNullOrEmpty(pfname))
            {
                ItemProfiles profiles = ItemProfiles.GetInstance();
                return profiles.GetRange(pfname, name);
            }

            return null;
        }

        /// <summary>
        /// A temperature of 0 counts as no reading and is never overtemp. Otherwise, the reading is
        /// compared with the Min of the profile's Warning range. Example: with Min 55, a reading of
        /// 55 gives true and a reading of 54 gives false.
        /// </summary>
        public static Boolean IsDriveOvertemp(PhysicalDiskCimElement pd)
        {
            if (pd.Temperature != 0)
            {
                Range tr = null;
                tr = Common.GetDriveProfileRange(pd, "Warning");
                if (tr != null)
                {
                    return (pd.Temperature >= tr.Min);
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as any entry of OperationalStatus is PredictiveFailure; a null array gives
        /// false.
        /// </summary>
        public static Boolean IsDriveSMARTError(PhysicalDiskCimElement pd)
        {
            if (pd.OperationalStatus != null)
            {
                for (int i = 0; i < pd.OperationalStatus.Length; i++)
                {
                    if (pd.OperationalStatus[i] == PhysicalDiskCimElement.OperationalStatusEnum.PredictiveFailure)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// A wrong-format disk always warns, while an SMART-failed uninitialized disk warns only
        /// until consent to use it has been given.
        /// </summary>
        public static Boolean IsDriveCategoryWarning(PhysicalDiskCimElement pd)
        {
            if (pd.Category == PhysicalDiskCimElement.CategoryEnum.Uninitialized_WrongFormat ||
                ((pd.Category == PhysicalDiskCimElement.CategoryEnum.Uninitialized_SMARTFailed) && !pd.ConsentToUse))
                return true;

            return false;
        }

        /// <summary>
        /// Only data or boot disks can count as failed. For those, an Unhealthy health status is
        /// enough; otherwise any Degraded, Error, LostCommunication or NoContact operational status
        /// makes the disk failed.
        /// </summary>
        public static Boolean IsDriveFailed(PhysicalDiskCimElement pd)
        {
            if (pd.IsData || pd.BootFromDisk)
            {

                if (pd.HealthStatus == PhysicalDiskCimElement.HealthStatusEnum.Unhealthy)
                {
                    return true;
                }
                else
                {
                    if (pd.OperationalStatus != null)
                    {
                        for (int i = 0; i < pd.OperationalStatus.Length; i++)
                        {
                            if (pd.OperationalStatus[i] == PhysicalDiskCimElement.OperationalStatusEnum.Degraded ||
                                pd.OperationalStatus[i] == PhysicalDiskCimElement.OperationalStatusEnum.Error ||
                                pd.OperationalStatus[i] == PhysicalDiskCimElement.OperationalStatusEnum.LostCommunication ||
                                pd.OperationalStatus[i] == PhysicalDiskCimElement.OperationalStatusEnum.NoContact)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

	        return false;
        }

        /// <summary>
        /// Gives -1 for any disk that is not a data disk, so -1 means "no data port".
        /// </summary>
        public static int GetDataDrivePortIndex(PhysicalDiskCimElement pd)
        {
            if (pd.IsData)
                return pd.DataPort;

            return -1;
        }

        /// <summary>
        /// Counts drive-map entries that are not boot entries and caches the result. Because 0 also
        /// marks "not yet computed", a map with no non-boot entries, or no map at all, is scanned
        /// again on every call.
        /// </summary>
        public static int GetDataPortCount()
        {
            WDSystemConfig.DriveMap driveMap = null;
            // The double check under the lock stops two threads from both scanning the map; the
            // shared counter is only set once the scan is complete.
            if (DataPortCount == 0)
            {
                lock (DataPortCountLockObj)
                {
                    if (DataPortCount == 0)
                    {
                        int count = 0;
                        driveMap = null;
                        driveMap = WDSystemConfig.DriveMap.GetInstance();
                        if (driveMap != null)
                        {
                            foreach (WDSystemConfig.DriveMapEntry dm in driveMap.Entries)
                            {
                                if (!dm.IsBoot)
                                {
                                    count++;
                                }
                            }
                        }
                        DataPortCount = count;
                    }
                }
            }
            return DataPortCount;
        }

        /**
        *   @brief Convert port index of a data drive in the driver to port number of drive LED
        *
        *   @param drvport : data drive Port Index
        *   @return Port Number of Drive mapping LED
        */
        public static int GetLEDPortFromDataDrivePort(int drvport)
        {
            WDSystemConfig.DriveMap driveMap = null;
            // The drive map is keyed by strings, so the port is formatted first; for example, 3
            // becomes "3" and is then looked up from PORTINDEX to ENCLOSURE.
            String drvport_str = String.Format("{0}", drvport);
            
            driveMap = WDSystemConfig.DriveMap.GetInstance();
            if (driveMap != null)
            {
                String ledport_str = driveMap.GetIndex(drvport_str,
                    WDSystemConfig.MapIndexType.PORTINDEX,
                    WDSystemConfig.MapIndexType.ENCLOSURE);
                if (!String.IsNullOrEmpty(ledport_str))
                {
                    try
                    {
                        // A missing or non-numeric mapped value falls through to -1 instead of
                        // throwing.
                        return Int32.Parse(ledport_str);
                    }
                    catch (Exception) { }
                }
            }
            return -1;
        }

        /// <summary>
        /// Split the mvctrl and mvdrive index from DeviceId mvctrl:mvdrv - e.g. mv1:2
        /// </summary>
        /// <param name="pd">PhysicalDisk CIM element</param>
        /// <param name="ctrlid">mvctrl index</param>
        /// <param name="drvid">mvdrv index</param>
        /// <returns>true if success to parse</returns>
        public static bool GetMvPortData(PhysicalDiskCimElement pd, ref int ctrlid, ref int drvid)
        {
            if (pd != null && !String.IsNullOrEmpty(pd.DeviceId))
            {
                String[] mvdata = pd.DeviceId.Split(new char[] { ':' });
                if (mvdata.Length == 2)
                {
                    if (mvdata[0].StartsWith("mv"))
                    {
                        // Strips the two-character prefix, so "mv1" yields "1". A bare "mv" leaves
                        // an empty string, which fails to parse and gives false.
                        string trimId = mvdata[0].Substring(2);
                        try
                        {
                            // ctrlid is written before drvid is parsed, so input such as "mv1:x"
                            // returns false with ctrlid already set to 1.
                            ctrlid = Int32.Parse(trimId);
                            drvid = Int32.Parse(mvdata[1]);
                            return true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Cache read by GetDataPortCount; it is written only while DataPortCountLockObj is held.
        /// </summary>
        private static int DataPortCount = 0;
        private static Object DataPortCountLockObj = new Object();

    }
}
