/*
 * Reads CPU temperatures from the WDHWLib driver and checks them against named ranges from an item
 * profile, implementing ISensor. The constructor picks the profile, either by the given name or by
 * looking up the processor name reported by Win32_Processor in CpuList, then takes Max and
 * MinDelta from it and asks the driver for the CPU count. GetValues opens a driver handle, reads
 * every CPU's DTS data with retries, reports only the hottest value and closes the handle again.
 * The Verify overloads layer on top of that: they read values and test each one against a profile
 * range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VelteDor;
using WDHWLibDn;
using WDSoftwareServicesLib;
using WDSystemConfig;

namespace WDEnclosure
{
    public class CPU : ISensor, IDisposable
    {
        /// <summary>
        /// Number of driver reads per chip before the last result is accepted; each read that fails
        /// or falls outside (Min, Max) is followed by a 100 ms sleep, so a chip can add up to 300
        /// ms per call.
        /// </summary>
        private const int MAX_RETRY = 3;

        public string Name { get; set; }
        public ItemType Type { get; internal set; }
        public int Min { get; internal set; }
        public int Max { get; internal set; }
        public int MinDelta { get; internal set; }

        /// <summary>
        /// Overwritten by GetMaxCPUNum in the constructor, so this starting value is not what the
        /// read loops use.
        /// </summary>
        private int maxCPUNum = 2;

        /// <summary>
        /// Stays null when no profile name is given and the processor is not in CpuList, or when
        /// the named profile is missing; Verify then returns false.
        /// </summary>
        private ItemProfile itemProfile = null;

        public CPU(string name, string profileName)
        {
            Name = name;
            Type = ItemType.TYPE_CPU;

            // The processor name is only needed as the CpuList key below and in log text.
            string cname = GetCPUName();

            if (!string.IsNullOrEmpty(profileName))
            {
                ItemProfiles itemProfiles = ItemProfiles.GetInstance();
                if (!itemProfiles.TryGetValue(profileName, out itemProfile))
                {
                    Log.Debug("Unable to find profile {0} for cpu {1}", profileName, cname);
                }
            }
            else
            {
                // With no explicit profile name, the profile comes from the CpuList entry whose
                // key is the processor name; an unknown processor leaves itemProfile null without
                // logging.
                CpuList cpuList = CpuList.GetInstance();
                CpuItem cpu;
                if (cpuList.TryGetValue(cname, out cpu))
                {
                    ItemProfiles itemProfiles = ItemProfiles.GetInstance();
                    if (!itemProfiles.TryGetValue(cpu.ItemProfile, out itemProfile))
                    {
                        Log.Debug("Unable to find profile {0} for cpu {1}", cpu.ItemProfile, cname);
                    }
                }
            }

            if (itemProfile != null)
            {
                Range range = null;
                // Max is the lower bound of the "Warning" range; without that range Max stays 0,
                // the (Min, Max) plausibility test in the read loops can never pass, and every
                // read uses all retries.
                if (itemProfile.RangeProfile.TryGetValue("Warning", out range))
                {
                    Max = range.Min;
                }
            }

            if (itemProfile != null)
            {
                Range range = null;
                if (itemProfile.RangeProfile.TryGetValue("MinDelta", out range))
                {
                    MinDelta = range.Min;
                }
            }

            // Opens its own driver handle; a result of 0 makes GetValues and IsCritical skip every
            // chip and report failure.
            maxCPUNum = GetMaxCPUNum();
        }

        /// <summary>
        /// Returns the first non-empty processor name from a fresh Win32_Processor load, or an
        /// empty string when none has a name.
        /// </summary>
        public static string GetCPUName()
        {
            Win32_Processor cim = Win32_Processor.GetInstance();
            cim.Load();
            foreach (KeyValuePair<object, CimElement> item in cim)
            {
                ProcessorCimElement cpu = (ProcessorCimElement)item.Value;
                string name = cpu.Name;
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
            }
            return string.Empty;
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
        /// Returns true as soon as one chip is critical, meaning its critical status flag is set or
        /// its value reaches the lower bound of the "Shutdown" range; dtsId and dts then describe
        /// that chip. If no chip is critical, dtsId ends equal to maxCPUNum. Without a "Shutdown"
        /// range no chip is read and the result is false.
        /// </summary>
        private bool IsCritical(out int dtsId, out WDHWLib.DTS_DATA dts)
        {
            bool valid = false;
            // Records whether any chip was read successfully, so the failure message is logged
            // only when none was.
            bool validDTS = false;

            dtsId = -1;
            dts = new WDHWLib.DTS_DATA();
            var fp = WDHWLib.HWOpenHandle();
            if (fp == IntPtr.Zero)
            {
                Log.Debug("Failed to open HW lib handle!");
                Log.Debug("Unable to retrieve thermal status for {0}", Name);
                Log.Debug("index={0} value={1}: {2}", dtsId, dts.interprettedDtsValue, valid);
                return valid;
            }

            Range range = null;
            if (itemProfile.RangeProfile.TryGetValue("Shutdown", out range))
            {
                for (dtsId = 0; dtsId < maxCPUNum; dtsId++)
                {
                    WDHWLib.HWStatus status = WDHWLib.HWStatus.Fail;
                    for (int i = 0; i < MAX_RETRY; i++)
                    {
                        status = WDHWLib.HWGetCpuDTS(fp, dtsId, ref dts);
                        if (status == WDHWLib.HWStatus.Succeeded)
                        {
                            // A successful read is accepted at once only if it lies strictly
                            // between Min and Max; otherwise it is retried. The last attempt is
                            // still used even when it is out of range.
                            if(Min < dts.interprettedDtsValue && dts.interprettedDtsValue < Max)
                            {
                                break;
                            }
                        }
                        Log.Debug("Retry #{0} min={1} max={2} value={3}", i + 1, Min, Max, dts.interprettedDtsValue);
                        System.Threading.Thread.Sleep(100);
                    }

                    if (status == WDHWLib.HWStatus.Succeeded)
                    {
                        validDTS = true;

                        // Example: with Shutdown.Min = 100, a reading of 100 is critical and so is
                        // a reading of 60 with critTempStatus set; the break leaves the remaining
                        // chips unread.
                        if (dts.critTempStatus != 0 || range.Min <= dts.interprettedDtsValue)
                        {
                            LogDTS(dtsId, dts);
                            valid = true;
                            break;
                        }
                    }
                    else
                    {
                        Log.Debug("Unable to retrieve DTS information for {0} DTS {1}. {2}", Name, dtsId, GetError(status));
                    }
                }
            }
            // The handle is opened and closed within each call, so no driver handle outlives a
            // method.
            WDHWLib.HWCloseHandle(fp);

            if (!validDTS)
            {
                Log.Debug("Unable to retrieve thermal status for {0}", Name);
            }

            Log.Debug("index={0} value={1}: {2}", dtsId, dts.interprettedDtsValue, valid);
            return valid;
        }

        /// <summary>
        /// Produces at most one SensorInfo, with id 0, holding the highest value across all chips;
        /// e.g. chips reading 52 and 61 give a single entry of 61. Returns true if at least one
        /// chip was read successfully, and chips that fail are skipped.
        /// </summary>
        public bool GetValues(out List<SensorInfo> infoList)
        {
            infoList = new List<SensorInfo>();
            bool retVal = false;

            var fp = WDHWLib.HWOpenHandle();
            if (fp == IntPtr.Zero)
            {
                Log.Error("GetValues: Failed to open HW lib handle!");
                Log.Debug("Unable to get current temperature for {0}", Name);
                return retVal;
            }

            // Starts at -1 so the first successful reading always replaces it.
            int maxCelsius = -1;
            for (int chip = 0; chip < maxCPUNum; chip++)
            {
                WDHWLib.HWStatus status = WDHWLib.HWStatus.Fail;
                WDHWLib.DTS_DATA dts = new WDHWLib.DTS_DATA();
                // After this loop status holds the outcome of the last attempt only, and dts holds
                // that attempt's data.
                for (int i = 0; i < MAX_RETRY; i++)
                {
                    status = WDHWLib.HWGetCpuDTS(fp, chip, ref dts);
                    if (status == WDHWLib.HWStatus.Succeeded)
                    {
                        if(Min < dts.interprettedDtsValue && dts.interprettedDtsValue < Max)
                        {
                            break;
                        }
                    }
                    Log.Debug("retry #{0} min={1} max={2} value={3}", i + 1, Min, Max, dts.interprettedDtsValue);
                    System.Threading.Thread.Sleep(100);
                }

                if (status == WDHWLib.HWStatus.Succeeded)
                {
                    retVal = true;

                    LogDTS(chip, dts);

                    int curCelsius = dts.interprettedDtsValue;
                    if (maxCelsius < curCelsius)
                    {
                        maxCelsius = curCelsius;
                    }
                }
                else
                {
                    Log.Error("Unable to retrieve DTS information for {0} DTS {1}. {2}", Name, chip, GetError(status));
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

        public bool GetValue(SensorInfo info, out int value)
        {
            // Stays -1 when GetValues fails; otherwise it is the hottest-chip value, since
            // GetValues returns at most one entry.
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
        /// The return value says whether the range exists in the profile, not whether the
        /// temperature is inside it; an unknown action returns true with outcome false. For "Is", a
        /// bound of -1 means that side is open and both bounds are inclusive. Example: range Min
        /// 70, Max -1 gives true for 75 and false for 65.
        /// </summary>
        public bool Verify(string itemName, int temperature, string actionName, string rangeName, out bool outcome)
        {
            outcome = false;
            bool foundOutcome = false;

            if (itemProfile == null)
            {
                Log.Debug("{0} does not have Profile", Name);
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
                        Log.Debug("Unable to find range/action for item={0} action={1} range={2}", itemName, actionName, rangeName);
                        break;
                }
            }
            else
            {
                Log.Debug("Unable to find range/action for item={0} action={1} range={2}", itemName, actionName, rangeName);
            }

            return foundOutcome;
        }

        /// <summary>
        /// If reading fails, outcomeList stays empty and the method returns false; otherwise
        /// outcomeList lines up with infoList.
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
        /// Always returns true; each outcome is added at the same index as its SensorInfo, and a
        /// missing range or action yields false entries.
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
        /// Returns 0 if the handle cannot be opened; if the count query fails, whatever is in
        /// numCPU after the call is still returned.
        /// </summary>
        private int GetMaxCPUNum()
        {
            int numCPU = 0;
            var fp = WDHWLib.HWOpenHandle();
            if (fp == IntPtr.Zero)
            {
                Log.Debug("Failed to open HW lib handle!");
                Log.Debug("NumCPU={0}", numCPU);
                return numCPU;
            }

            WDHWLib.HWStatus status = WDHWLib.HWGetNumCpu(fp, ref numCPU);
            if (status != WDHWLib.HWStatus.Succeeded)
            {
                Log.Debug("Unable to retrieve the number of CPUs for {0}. {1}", Name, GetError(status));
            }
            WDHWLib.HWCloseHandle(fp);

            Log.Debug("NumCPU={0}", numCPU);
            return numCPU;
        }

        private void LogDTS(int cpu, WDHWLib.DTS_DATA dts)
        {
            // RAW is written in hexadecimal, and IntDTS is the value used for all comparisons and
            // reports.
            Log.Debug("CPU {0} DTS: RAW={1:X} Valid={2} DTS={3} IntDTS={4} Critical={5} Thermal={6}",
                cpu,
                dts.rawValue,
                dts.valid,
                dts.dtsValue,
                dts.interprettedDtsValue,
                dts.critTempStatus,
                dts.tempStatus);
        }

        /// <summary>
        /// Converts a driver status into log text; any status not listed, including Succeeded,
        /// gives "Unknown error".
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
        /// Static, so one flag is shared by every CPU instance; Dispose only sets it and releases
        /// nothing.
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
