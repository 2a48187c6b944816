/*
 * Reports the hottest of several memory temperature sensors as one reading. The constructor loads
 * a named profile, takes Max from the Min of the "Warning" range and MinDelta from the "MinDelta"
 * range, and leaves Min at 0. Both GetValues overloads open a hardware-library handle, read
 * MAX_COUNT sensor indices with retries, round each reading to an integer and keep the highest,
 * then close the handle. The Verify overloads read through the list overload and compare each
 * entry with a named profile range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WDHWLibDn;
using WDSoftwareServicesLib;
using WDSystemConfig;
using System.Threading;

namespace WDEnclosure
{
    public class Memory : ISensor, IDisposable
    {
        /// <summary>
        /// Reads tried per sensor. A read is retried when it fails or when it is not strictly
        /// between Min and Max, with a 100 ms pause after each try.
        /// </summary>
        private const int MAX_RETRY = 3;
        /// <summary>
        /// Number of memory sensor indices read, from 0 through 3.
        /// </summary>
        private const int MAX_COUNT = 4;
        public string Name { get; set; }
        public ItemType Type { get; internal set; }
        public int Min { get; internal set; }
        public int Max { get; internal set; }
        public int MinDelta { get; internal set; }

        ItemProfile itemProfile;
        /// <summary>
        /// Static, so the flag is shared by every Memory instance.
        /// </summary>
        static bool _disposed;

        public Memory(string name, string profileName)
        {
            this.Name = name;
            this.Type = ItemType.TemperatureMemory;

            if (!String.IsNullOrEmpty(profileName))       // check to see if profile exists
            {
                ItemProfiles itemProfiles = ItemProfiles.GetInstance();
                // When the profile is missing, Min, Max and MinDelta stay 0. With Max at 0 no
                // reading can satisfy Min < value < Max, so each sensor is read MAX_RETRY times
                // with the pauses, and the last successful value is still used.
                if (itemProfiles.TryGetValue(profileName, out itemProfile))      //check if profile is not null     
                {
                    this.Min = 0;
                    Range range = null;
                    // The lower bound of the Warning range becomes the upper limit for accepted
                    // readings.
                    if (itemProfile.RangeProfile.TryGetValue("Warning", out range))
                        this.Max = range.Min;

                    if (itemProfile.RangeProfile.TryGetValue("MinDelta", out range))
                        this.MinDelta = range.Min;
                    return;
                }
                else
                    Log.Debug("Unable to find profile {0} for {1}", profileName, Name);                
            }
        }

        public string GetSensorName() { return Name; }
        public ItemType GetSensorType() { return Type; }
        public int GetMin() { return Min; }
        public int GetMax() { return Max; }
        public int GetMinDelta() { return MinDelta; }

        /// <summary>
        /// Uses the List overload of GetValues, so value is the hottest rounded reading, or -1 when
        /// none succeeds.
        /// </summary>
        public bool GetValue(SensorInfo info, out int value)
        {
            value = -1;
            List<SensorInfo> infoList;
            bool result = GetValues(out infoList);
            if (result && infoList.Count > 0)
                value = infoList[0].Value;

            return result;
        }

        /// <summary>
        /// Array form of the read. It returns a one-element array holding the highest rounded
        /// temperature, or -1 when every sensor fails or the handle cannot be opened. Success means
        /// at least one sensor read succeeded.
        /// </summary>
        public bool GetValues(out int[] value)
        {
            value = new int[] { -1 };
            bool outcome = false;

            // open handle to the hardware library
            IntPtr hHW = WDHWLib.HWOpenHandle();
            if (hHW == (System.IntPtr)0)
            {
                Log.Debug("GetValues: Failed to open HW lib handle!");
                return outcome;
            }

            int[] degrees = new int[MAX_COUNT];
            for (int i = 0; i < degrees.Length; i++)
            {
                float dbValue = -1;
                WDHWLib.HWStatus hwStatus = WDHWLib.HWStatus.HWERROR;
                for (int j = 0; j < MAX_RETRY; ++j)
                {
                    hwStatus = WDHWLib.HWGetTemperature(hHW,
                                                            i,
                                                            WDHWLib.TEMPERATURE_TYPE.HWWDRC_THERMAL_MEMORY,
                                                            ref dbValue);
                    if (hwStatus == WDHWLib.HWStatus.HWSUCCESS && Min < dbValue && dbValue < Max)
                        break;

                    Log.Debug("GetValues retry #{0} min={1} max={2} value={3}", j + 1, Min, Max, dbValue);
                    Thread.Sleep(100);
                }

                if (hwStatus == WDHWLib.HWStatus.HWSUCCESS)
                {
                    // Rounds half up for positive readings: 41.6 becomes (int)42.1 = 42, and 41.4
                    // becomes 41.
                    degrees[i] = (int)(dbValue + 0.5f);            // get rounded integer value
                    outcome = true;
                }
                else
                {
                    // A failed sensor is stored as -1, which never raises the maximum above its
                    // starting value of -1.
                    degrees[i] = -1;
                    Log.Debug("GetValues: Unable to get temperature {0} {1}. {2}", Name, i, GetError(hwStatus));
                }

                // if multiple memory exists, then return the highest degree
                if (value[0] < degrees[i])
                    value[0] = degrees[i];
            }

            WDHWLib.HWCloseHandle(hHW);
            return outcome;
        }

        /// <summary>
        /// Returns whether the range exists, and sets outcome to whether the temperature lies
        /// inside it, inclusive of both bounds, with -1 on either bound meaning that side is open.
        /// Only "Is" is handled here; any other action, including "Less", returns true with outcome
        /// false.
        /// </summary>
        public bool Verify(string itemName, int temperature, string actionName, string rangeName, out bool outcome)
        {
            outcome = false;
            bool isSuccessful = false;

            if (itemProfile == null)
            {
                Log.Debug("Verify: {0} does not have Profile", Name);
                return false;
            }

            Range range = null;
            if (itemProfile.RangeProfile.TryGetValue(rangeName, out range))
            {
                isSuccessful = true;
                switch (actionName)
                {
                    case "Is":
                        {
                            outcome = ((range.Min == -1 || range.Min <= temperature)
                               && (range.Max == -1 || temperature <= range.Max));
                        }
                        break;
                    default:
                        {
                            Log.Debug("Verify: {0} does not have Profile {1}", Name, rangeName);
                        }
                        break;
                }
            }
            else
                Log.Debug("Verify: Unable to find range for item={0} action={1} range={2}", itemName, actionName, rangeName);

            return isSuccessful;
        }

        public bool GetValues(out List<SensorInfo> infoList) {
            bool outcome = false;
            infoList = new List<SensorInfo>();

            // open handle to the hardware library
            IntPtr hHW = WDHWLib.HWOpenHandle();
            if (hHW == (System.IntPtr)0)
                Log.Debug("Failed to open HW lib handle!");
            else
            {
                // Running maximum across sensors. If no read succeeds, no entry is added.
                int gDegree = -1;       // max degree among memories connected
                for (int i = 0; i < MAX_COUNT; ++i)
                {
                    float dbValue = -1;
                    WDHWLib.HWStatus hwStatus = WDHWLib.HWStatus.HWERROR;
                    for (int j = 0; j < MAX_RETRY; j++)
                    {
                        hwStatus = WDHWLib.HWGetTemperature(hHW,
                                                                i,
                                                                WDHWLib.TEMPERATURE_TYPE.HWWDRC_THERMAL_MEMORY,
                                                                ref dbValue);
                        // If the final try succeeds but is still outside (Min, Max), that value is
                        // kept below.
                        if (hwStatus == WDHWLib.HWStatus.HWSUCCESS && Min < dbValue && dbValue < Max)
                            break;

                        Log.Debug("Retry #{0} min={1} max={2} value={3}", j + 1, Min, Max, dbValue);
                        Thread.Sleep(100);
                    }

                    if (hwStatus == WDHWLib.HWStatus.HWSUCCESS)
                    {
                        int value = (int)(dbValue + 0.5f);                 // get rounded integer value
                        if (gDegree < value)
                            gDegree = value;
                        outcome = true;
                    }
                    else
                        Log.Debug("Unable to get temperature {0} {1}. {2}", Name, i, GetError(hwStatus));

                }

                if (outcome)
                {
                    // One entry carries the maximum over all sensors that answered; failed sensors
                    // are only logged.
                    SensorInfo inf = new SensorInfo(id: 0
                                                    , name: Name
                                                    , model: String.Empty
                                                    , serialNum: String.Empty
                                                    , value: gDegree
                                                   );
                    infoList.Add(inf);
                }

                WDHWLib.HWCloseHandle(hHW);
            }
            if (!outcome)
                Log.Debug("Unable to get current temperature for {0}", Name);
            
            return outcome;
        }

        /// <summary>
        /// The return value reflects only the read. outcomeList is empty when the read fails, and
        /// otherwise holds one result for the single combined entry.
        /// </summary>
        public bool Verify(string itemName, string actionName, string rangeName, out List<bool> outcomeList, out List<SensorInfo> infoList)
        {
            outcomeList = new List<bool>();
            bool isSuccessful = GetValues(out infoList);
            if (isSuccessful)
                Verify(itemName, infoList, actionName, rangeName, out outcomeList);

            return isSuccessful;
        }

        /// <summary>
        /// Builds one outcome per entry, in order, and returns true.
        /// </summary>
        public bool Verify(string itemName, List<SensorInfo> infoList, string actionName, string rangeName, out List<bool> outcomeList)
        {
            bool isSuccessful = true;
            outcomeList = new List<bool>();
            for (int i = 0; i < infoList.Count; ++i)
            {
                bool outcome = false;
                Verify(itemName, infoList[i].Value, actionName, rangeName, out outcome);
                outcomeList.Add(outcome);
            }

            return isSuccessful;
        }

        private string GetError(WDHWLib.HWStatus status)
        {
            switch (status)
            {
                case WDHWLib.HWStatus.HWINVALID_ARGUMENT:
                    return "Invalid parameter";

                case WDHWLib.HWStatus.HWINVALID_HANDLE:
                    return "Invalid HWLib API handle";

                case WDHWLib.HWStatus.HWERROR:
                    return "Driver error";

                case WDHWLib.HWStatus.HWFAILURE:
                    return "Failed to open driver";

                case WDHWLib.HWStatus.HWOPEN_TIMEOUT:
                    return "Timed out";

                default:
                    return "Unknown error";
            }
        }

        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets the shared static flag; handles are already closed inside each read.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            { 
                _disposed = true;
            }        
        }
    }
}
