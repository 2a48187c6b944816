/*
 * Exposes the enabled physical disks as one temperature sensor and checks each drive's temperature
 * against a thermal range. GetValues locks, rebuilds the drive list through GetDrives, converts
 * each enabled disk into a DriveInfo with a bay number taken from DriveMap, and rebuilds the
 * shared driveProfiles dictionary keyed by serial number. The other reading and Verify methods are
 * built on that cached list and dictionary. The profile dictionary, the refresh flag and the lock
 * are static, so every Drive instance shares them. GetValue(SensorInfo) and the serial-based
 * Verify need an earlier GetValues or GetDriveInfos call to have filled that state.
 */
using System;
using System.Collections.Generic;
using VelteDor;
using WDSoftwareServicesLib;
using WDSystemConfig;

namespace WDEnclosure
{
    public class Drive : ISensor, IDisposable
    {
        /// <summary>
        /// Maps drive serial number to its thermal profile; shared by all instances and recreated
        /// or cleared on each GetDriveInfos call.
        /// </summary>
        private static Dictionary<string, DriveProfile> driveProfiles = null;

        public ItemType Type { get; internal set; }

        public int Min { get; internal set; }

        public int Max { get; internal set; }

        public int MinDelta { get; internal set; }

        private string Name = string.Empty;

        /// <summary>
        /// Result of the last GetDrives call, in the same order as the temperature arrays built
        /// from it.
        /// </summary>
        private List<DriveInfo> driveInfos;

        /// <summary>
        /// When false, GetDrives iterates the current disk list without calling Load; static, so
        /// SetDrives on one instance affects all.
        /// </summary>
        private static bool refreshDriveInfos = true;

        /// <summary>
        /// Disk list supplied by SetDrives or created on demand in GetDrives.
        /// </summary>
        private NORVENOR_PhysicalDisk pdCimList;

        /// <summary>
        /// Static lock guarding the disk list and refresh flag across instances.
        /// </summary>
        private static object driveLockObj = new object();

        /// <summary>
        /// Stores the name and fixes the type to Drive; the disk list starts null so the first
        /// GetDrives creates and loads one.
        /// </summary>
        public Drive(string name, string profileName)
        {
            this.Name = name;
            this.Type = ItemType.Drive;
            this.MinDelta = 0;
            this.pdCimList = null;
        }

        public string GetSensorName()
        {
            return this.Name;
        }

        public ItemType GetSensorType()
        {
            return this.Type;
        }

        public int GetMin()
        {
            return this.Min;
        }

        public int GetMax()
        {
            return this.Max;
        }

        public int GetMinDelta()
        {
            return this.MinDelta;
        }

        /// <summary>
        /// Looks the port number up as text in DriveMap, from the database index to the
        /// device-based storage index, and parses the result; returns -1 when there is no map, no
        /// entry, or a non-integer entry, since parse errors are swallowed.
        /// </summary>
        public static int ConvertDataPortToBay(int dataPort)
        {
            int driveBay = -1;

            DriveMap _map = DriveMap.GetInstance();
            if (_map != null)
            {
                string srcIndex = string.Format("{0}", dataPort);
                string index = _map.GetIndex(srcIndex, MapIndexType.ByDatabase, MapIndexType.ByDeviceBasedStorage);
                if (!string.IsNullOrEmpty(index))
                {
                    try
                    {
                        driveBay = Int32.Parse(index);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return driveBay;
        }

        /// <summary>
        /// Uses the text after the first colon as the lookup key: "abc:2" gives "2", and "a:b:c"
        /// gives "b". With no colon, no map, no match or an unparsable result, it returns -1.
        /// </summary>
        public static int ConvertDeviceIdToBay(string deviceId)
        {
            int driveBay = -1;

            string[] strval = deviceId.Split(new char[] { ':' });
            if (strval.Length > 1)
            {
                DriveMap _map = DriveMap.GetInstance();
                if (_map != null)
                {
                    string srcIndex = string.Format("{0}", strval[1]);
                    string index = _map.GetIndex(true, srcIndex, MapIndexType.ByDatabase, MapIndexType.ByDeviceName);
                    if (!string.IsNullOrEmpty(index))
                    {
                        try
                        {
                            driveBay = Int32.Parse(index);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return driveBay;
        }

        /// <summary>
        /// Installs a ready list and clears the refresh flag, so the next GetDrives reads it
        /// without reloading.
        /// </summary>
        public void SetDrives(NORVENOR_PhysicalDisk pdList)
        {
            lock (driveLockObj)
            {
                this.pdCimList = pdList;
                refreshDriveInfos = false;
            }
        }

        /// <summary>
        /// Builds a fresh DriveInfo list under the lock; an empty list comes back when no disk is
        /// enabled.
        /// </summary>
        public List<DriveInfo> GetDrives()
        {
            List<DriveInfo> infoList = new List<DriveInfo>();

            lock (driveLockObj)
            {
                if (this.pdCimList == null)
                {
                    this.pdCimList = new NORVENOR_PhysicalDisk();
                    refreshDriveInfos = true;
                }

                // A newly created list is always loaded here, while a list given to SetDrives is
                // used as it stands.
                if (refreshDriveInfos == true)
                {
                    this.pdCimList.Load();
                }

                foreach (var it in this.pdCimList)
                {
                    PhysicalDiskCimElement ci = (PhysicalDiskCimElement)it.Value;
                    // Disks whose requested state is anything other than Enabled are left out of
                    // the result entirely.
                    if (ci.RequestedState == PhysicalDiskCimElement.RequestedStateEnum.Enabled)
                    {
                        DriveInfo info = new DriveInfo();

                        info.Capacity = ci.Size;
                        info.Category = ci.Category;
                        info.DataPort = ci.DataPort;

                        // Data drives get their bay from the data port and other drives from the
                        // device id, so either path may yield bay -1.
                        if (ci.IsData)
                        {
                            info.Name = "DataDrive";
                            info.Bay = Drive.ConvertDataPortToBay(ci.DataPort);
                        }
                        else
                        {
                            info.Name = "BootDrive";
                            info.Bay = Drive.ConvertDeviceIdToBay(ci.DeviceId);
                        }

                        info.Model = ci.Model;
                        info.SerialNumber = ci.SerialNumber;
                        info.Status = ci.HealthStatus;
                        info.Temperature = ci.Temperature;
                        info.IsData = ci.IsData;

                        infoList.Add(info);
                    }
                }
            }

            return infoList;
        }

        /// <summary>
        /// Replaces the cached drive list and rebuilds all profiles from scratch, so profiles for
        /// drives no longer present disappear.
        /// </summary>
        public List<DriveInfo> GetDriveInfos()
        {
            this.driveInfos = GetDrives();

            if (driveProfiles == null)
            {
                driveProfiles = new Dictionary<string, DriveProfile>();
            }
            else
            {
                driveProfiles.Clear();
            }

            foreach (DriveInfo info in this.driveInfos)
            {
                AddDriveProfile(info);
            }

            return this.driveInfos;
        }

        /// <summary>
        /// Returns true only when a new profile was added; false for a serial already present or
        /// when neither the drive list nor the default supplies a profile name.
        /// </summary>
        public bool AddDriveProfile(DriveInfo info)
        {
            bool bStatus = false;

            // check if profile already exists.
            DriveProfile profile;
            // A second drive reporting the same serial number in one rebuild is skipped here.
            if (!driveProfiles.TryGetValue(info.SerialNumber, out profile))
            {
                string profileName = string.Empty;

                Drivelist drivelist = Drivelist.GetInstance();

                // Search the product category. If the information is not found, search the model category.
                // If the information is not found again, search the interface category.
                DrivelistEntry entry = drivelist.Match(info.Model, DrivelistEntryCategory.ByProductModelNumber);
                if (entry == null)
                {
                    entry = drivelist.Match(info.Model, DrivelistEntryCategory.ByModel);

                }
                if (entry == null)
                {
                    entry = drivelist.Match(info.Model, DrivelistEntryCategory.ByInterface);
                }

                if (entry != null)
                {
                    // found the model/product = get thermal profile 
                    profileName = entry.Profile;
                }
                else
                {
                    // did not find model/product in drive list, look for default thermal profile
                    ItemProfiles itemProfiles = ItemProfiles.GetInstance();
                    profileName = itemProfiles.GetDefaultItemProfile();
                }

                // An empty profile name leaves the drive without a profile, so the serial-based
                // Verify later logs that none was found.
                if (!string.IsNullOrEmpty(profileName))
                {
                    // setup thermal profile for drive.
                    DriveProfile dp = new DriveProfile(info.SerialNumber, info.Model, profileName, info.DataPort);
                    driveProfiles.Add(info.SerialNumber, dp);
                    bStatus = true;
                }
            }
            return bStatus;
        }

        /// <summary>
        /// Removes the serial's entry from the shared dictionary and logs only when one was
        /// actually there.
        /// </summary>
        public bool RemoveDriveProfile(string serial)
        {
            bool bStatus = false;

            if (driveProfiles.Remove(serial))
            {
                Log.Debug("Removed thermal profile for Drive serial={0}", serial);
            }

            return bStatus;
        }

        /// <summary>
        /// Array element i is the temperature of driveInfos[i], so indexes line up with the cached
        /// list.
        /// </summary>
        public bool GetValues(out int[] value)
        {
            bool bStatus = false;
            value = null;

            lock (driveLockObj)
            {
                // GetDrives takes the same lock again, which Monitor allows on the owning thread.
                this.GetDriveInfos();

                value = new int[this.driveInfos.Count];
                for (int i = 0; i < this.driveInfos.Count; i++)
                {
                    value[i] = this.driveInfos[i].Temperature;
                }

                bStatus = true;
            }

            return bStatus;
        }

        /// <summary>
        /// Searches the cached list by serial without reloading; returns false and -1 when the
        /// serial is absent.
        /// </summary>
        public bool GetValue(SensorInfo info, out int value)
        {
            value = -1;
            bool bStatus = false;

            for (int i = 0; i < this.driveInfos.Count; i++)
            {
                if (info.SerialNum == this.driveInfos[i].SerialNumber)
                {
                    value = this.driveInfos[i].Temperature;
                    bStatus = true;

                    break;
                }
            }

            return bStatus;
        }

        /// <summary>
        /// Reports the hottest drive: temperatures 35, 42 and 38 give 42, and no drives gives -1
        /// with success still true.
        /// </summary>
        public bool GetValue(out int value)
        {
            value = -1;

            int[] sensorValues;
            bool bStatus = GetValues(out sensorValues);
            if (bStatus == true)
            {
                foreach (int sensorValue in sensorValues)
                {
                    if (value < sensorValue)
                    {
                        value = sensorValue;
                    }
                }
            }

            return bStatus;
        }

        /// <summary>
        /// Status is true only when both the drive's profile and the named range exist; outcome
        /// stays false otherwise or for an unknown action.
        /// </summary>
        public bool Verify(string serial, int temperature, string actionName, string rangeName, out bool outcome)
        {
            bool bStatus = false;
            outcome = false;

            string profileName = string.Empty;

            DriveProfile profile = null;
            if (driveProfiles.TryGetValue(serial, out profile))
            {
                profileName = profile.Profile;
            }

            if (string.IsNullOrEmpty(profileName))
            {
                Log.Debug("Unable to find profile for drive {0} serial={1}", this.Name, serial);
            }
            else
            {
                ItemProfiles sensors = ItemProfiles.GetInstance();

                Range range = sensors.GetRange(profileName, rangeName);
                if (range != null)
                {
                    bStatus = true;

                    switch (actionName)
                    {
                        case "Is":
                            // A bound of -1 is open: with Min -1 and Max 50, 45 passes and 55
                            // fails; with Min 40 and Max -1, 30 fails.
                            outcome = ((range.Min == -1 || range.Min <= temperature) &&
                                       (range.Max == -1 || temperature <= range.Max));
                            break;

                        default:
                            Log.Debug("Unable to find range/action for item={0} action={1} range={2} serial={3}",
                                      this.Name, actionName, rangeName, serial);
                            break;
                    }
                }
                else
                {
                    Log.Debug("Unable to find range/action for item={0} action={1} range={2} serial={3}",
                              this.Name, actionName, rangeName, serial);
                }
            }

            return bStatus;
        }

        public bool GetValues(out List<SensorInfo> infoList)
        {
            int[] value;
            bool bStatus = this.GetValues(out value);
            infoList = new List<SensorInfo>();

            if (bStatus == true)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    // Position i pairs value[i] with driveInfos[i], both coming from the same
                    // GetValues refresh.
                    SensorInfo info = new SensorInfo(this.driveInfos[i].Bay, this.driveInfos[i].Name,
                                                     this.driveInfos[i].Model,
                                                     this.driveInfos[i].SerialNumber, value[i]);
                    infoList.Add(info);
                }
            }

            return bStatus;
        }

        /// <summary>
        /// Reads fresh values and then checks each one; the outcome list stays empty when reading
        /// fails.
        /// </summary>
        public bool Verify(string itemName, string actionName, string rangeName, out List<bool> outcomeList,
                           out List<SensorInfo> infoList)
        {
            outcomeList = new List<bool>();

            bool bStatus = this.GetValues(out infoList);
            if (bStatus == true)
            {
                this.Verify(itemName, infoList, actionName, rangeName, out outcomeList);
            }

            return bStatus;
        }

        /// <summary>
        /// Always returns true; outcomeList gets one entry per infoList element in the same order,
        /// false where a check could not run.
        /// </summary>
        public bool Verify(string itemName, List<SensorInfo> infoList, string actionName, string rangeName,
                           out List<bool> outcomeList)
        {
            bool bStatus = true;

            outcomeList = new List<bool>();
            for (int i = 0; i < infoList.Count; i++)
            {
                bool outcome;
                Verify(infoList[i].SerialNum, infoList[i].Value, actionName, rangeName, out outcome);
                outcomeList.Add(outcome);
            }

            return bStatus;
        }

        //Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            //The Garbage Collector may no longer require the Finalize
            //method to be called for this object.
            GC.SuppressFinalize(this);
        }

        private static bool _disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }
    }
}
