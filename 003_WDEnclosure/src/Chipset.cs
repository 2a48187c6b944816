/*
 * Reads the chipset temperature through the WDHWLib driver and checks it against named ranges from
 * an item profile, implementing ISensor. The constructor loads the profile only when a name is
 * given and takes Min, Max and MinDelta from it. GetValues opens a driver handle, reads a relative
 * temperature for each of the MAX_COUNT chips with retries, rounds it to whole degrees, reports
 * the highest value and closes the handle. The Verify overloads read values through GetValues and
 * test each one against a profile range.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WDHWLibDn;
using WDSoftwareServicesLib;
using WDSystemConfig;

namespace WDEnclosure
{
    public class Chipset : ISensor, IDisposable
    {
        /// <summary>
        /// Each chip is read up to this many times; every failed or out-of-range read is followed
        /// by a 100 ms sleep.
        /// </summary>
        private const int MAX_RETRY = 3;
        /// <summary>
        /// Only chip index 0 is read.
        /// </summary>
        private const int MAX_COUNT = 1;

        public string Name { get; set; }
        public ItemType Type { get; internal set; }
        public int Min { get; internal set; }
        public int Max { get; internal set; }
        public int MinDelta { get; internal set; }

        /// <summary>
        /// Null when no profile name is given or the name is not found; Verify then returns false.
        /// </summary>
        private ItemProfile itemProfile = null;

        public Chipset(string name, string profileName)
        {
            Name = name;
            Type = ItemType.TYPE_CHIPSET;

            if (!string.IsNullOrEmpty(profileName))
            {
                ItemProfiles itemProfiles = ItemProfiles.GetInstance();
                if (itemProfiles.TryGetValue(profileName, out itemProfile))
                {
                    // Min and Max are set only when the profile is found. Otherwise both stay 0,
                    // the plausibility test in GetValues can never pass, and every read uses all
                    // retries.
                    Min = 0;
                    Range range = null;
                    if (itemProfile.RangeProfile.TryGetValue("Warning", out range))
                    {
                        // Max is the lower bound of the "Warning" range.
                        Max = range.Min;
                    }
                    if (itemProfile.RangeProfile.TryGetValue("MinDelta", out range))
                    {
                        MinDelta = range.Min;
                    }
                }
                else
                {
                    Log.Debug("Unable to find profile {0} for {1}", profileName, Name);
                }
            }
        }

        public string GetSensorName()
        {
            return Name;
        }

        public ItemType GetSensorType()
        {
            return Type;
        }

        public int GetMin()
        {
            return Min;
        }

        public int GetMax()
        {
            return Max;
        }

        public int GetMinDelta()
        {
            return MinDelta;
        }

        /// <summary>
        /// Returns -1 on failure; otherwise the single rounded value produced by GetValues.
        /// </summary>
        public bool GetValue(SensorInfo info, out int value)
        {
            value = -1;
            List<SensorInfo> infoList;
            bool ret = GetValues(out infoList);
            if (ret && infoList.Count > 0)
            {
                value = infoList[0].Value;
            }
            return ret;
        }

        /// <summary>
        /// Returns true if a chip was read successfully and then adds one SensorInfo with id 0
        /// holding the highest rounded value. The driver handle is opened and closed within each
        /// call.
        /// </summary>
        public bool GetValues(out List<SensorInfo> infoList)
        {
            bool retVal = false;
            infoList = new List<SensorInfo>();

            var fp = WDHWLib.HWOpenHandle();
            if (fp == IntPtr.Zero)
            {
                Log.Debug("Failed to open HW lib handle!");
                Log.Debug("Unable to get current temperature for {0}", Name);
                return retVal;
            }

            int maxCelsius = -1;
            for (int chip = 0; chip < MAX_COUNT; chip++)
            {
                float value = -1;
                WDHWLib.HWStatus status = WDHWLib.HWStatus.Fail;
                for (int i = 0; i < MAX_RETRY; i++)
                {
                    // After the retry loop, status and value come from the last attempt, so an
                    // out-of-range but successful reading is still reported.
                    status = WDHWLib.HWGetTemperature(fp, chip, WDHWLib.TEMPERATURE_TYPE.Relative, ref value);
                    if (status == WDHWLib.HWStatus.Succeeded)
                    {
                        if(Min < value && value < Max)
                        {
                            break;
                        }
                    }
                    Log.Debug("Retry #{0} min={1} max={2} value={3}", i + 1, Min, Max, value);
                    System.Threading.Thread.Sleep(100);
                }

                if (status == WDHWLib.HWStatus.Succeeded)
                {
                    // Rounds by adding 0.5 and truncating toward zero: 47.6 becomes 48 and 47.4
                    // becomes 47, while -0.7 becomes 0 because truncation moves toward zero.
                    int curCelsius = (int)(value + 0.5f);
                    if (maxCelsius < curCelsius)
                    {
                        maxCelsius = curCelsius;
                    }

                    retVal = true;
                }
                else
                {
                    Log.Debug("Unable to get temperature for {0}. {1}", Name, GetError(status));
                }
            }

            if (retVal)
            {
                SensorInfo info = new SensorInfo(0, Name, string.Empty, string.Empty, maxCelsius);
                infoList.Add(info);
            }

            WDHWLib.HWCloseHandle(fp);

            if (!retVal)
            {
                Log.Debug("Unable to get current temperature for {0}", Name);
            }
            return retVal;
        }

        /// <summary>
        /// The return value says whether the range exists, not whether the temperature fits it. For
        /// "Is", a bound of -1 leaves that side open and both bounds are inclusive: range Min -1,
        /// Max 90 accepts 90 and rejects 91. Unknown actions return true with outcome false.
        /// </summary>
        public bool Verify(string itemName, int temperature, string actionName, string rangeName, out bool outcome)
        {
            outcome = false;
            bool foundOutcome = false;

            if (itemProfile == null)
            {
                Log.Debug("Verify: {0} does not have Profile", Name);
                return false;
            }

            Range range = null;
            if (itemProfile.RangeProfile.TryGetValue(rangeName, out range))
            {
                foundOutcome = true;
                switch (actionName)
                {
                    case "Is":
                        outcome = ((range.Min == -1) || (range.Min <= temperature))
                                    && ((range.Max == -1) || (temperature <= range.Max));
                        break;
                    default:
                        Log.Debug("Verify: Unable to find range/action for item={0} action={1} range={2}", itemName, actionName, rangeName);
                        break;
                }
            }
            else
            {
                Log.Debug("Verify: Unable to find range/action for item={0} action={1} range={2}", itemName, actionName, rangeName);
            }

            return foundOutcome;
        }

        /// <summary>
        /// When reading fails, outcomeList is empty and the method returns false.
        /// </summary>
        public bool Verify(string itemName, string actionName, string rangeName, out List<bool> outcomeList, out List<SensorInfo> infoList)
        {
            outcomeList = new List<bool>();

            bool ret = GetValues(out infoList);
            if (ret)
            {
                Verify(itemName, infoList, actionName, rangeName, out outcomeList);
            }

            return ret;
        }

        /// <summary>
        /// Always returns true; outcomes are added in the same order as infoList.
        /// </summary>
        public bool Verify(string itemName, List<SensorInfo> infoList, string actionName, string rangeName, out List<bool> outcomeList)
        {
            bool ret = true;
            outcomeList = new List<bool>();
            for (int i = 0; i < infoList.Count; i++)
            {
                bool outcome = false;
                Verify(itemName, infoList[i].Value, actionName, rangeName, out outcome);
                outcomeList.Add(outcome);
            }
            return ret;
        }

        /// <summary>
        /// Statuses not listed, including Succeeded, map to "Unknown error".
        /// </summary>
        private string GetError(WDHWLib.HWStatus status)
        {
            switch (status)
            {
                case WDHWLib.HWStatus.Fail:
                    return "Driver error";
                case WDHWLib.HWStatus.FailToOpenHandle:
                    return "Failed to open driver";
                case WDHWLib.HWStatus.InvalidHandle:
                    return "Invalid HWLib API handle";
                case WDHWLib.HWStatus.InvalidParameter:
                    return "Invalid parameter";
                case WDHWLib.HWStatus.TimeOut:
                    return "Timed out";
                default:
                    return "Unknown error";
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Static, so all Chipset instances share this flag; disposing releases nothing, since
        /// handles are closed inside each read.
        /// </summary>
        private static bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #endregion
    }
}
