/*
 * Wraps one hardware fan as both a sensor that reports RPM and an effector that changes its PWM
 * duty. The constructor looks up a named item profile and reads from it the PWM limits, the RPM
 * ceiling and floor, and the minimum delta. It then reads the fan once to seed lastPWM. GetValues
 * opens a hardware-library handle on each call, reads RPM with retries and closes the handle
 * again, and the Verify overloads compare those readings with named profile ranges. SetValue and
 * CalculateNewValue turn a named throttle action into a clamped PWM, and SetFanPWM writes it and
 * records it in lastPWM, which later delta actions build on.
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
    public class Fan : IEffector, ISensor, IDisposable
    {
        /// <summary>
        /// Number of reads tried per fan index in GetValues. A read is retried when it fails or
        /// when its RPM is not strictly between minRPM and maxRPM, with a 100 ms pause after each
        /// try.
        /// </summary>
        private const int MAX_RETRY = 3;
        /// <summary>
        /// GetValues queries fan indices FanIndex to FanIndex+MAX_COUNT-1 and reports the highest RPM.
        /// With 1, only this fan's index is read.
        /// </summary>
        private const int MAX_COUNT = 1;

        public string Name { get; internal set; }
        public ItemType Type { get; internal set; }
        public int Min { get; internal set; }
        public int Max { get; internal set; }
        public int MinDelta { get; internal set; }
        /// <summary>
        /// Last PWM percentage known for this fan, and the base that delta actions add to. It
        /// starts at 80, may be replaced in the constructor by an estimate from the current RPM,
        /// and afterwards changes only when SetFanPWM succeeds.
        /// </summary>
        private int lastPWM = 80;
        public int MinPWM { get { return minPWM; } }
        public int MaxPWM { get { return maxPWM; } }
        WDHWLib.FAN_TYPE FanType;
        int FanIndex;
        /// <summary>
        /// RPM ceiling used both to accept readings and to estimate lastPWM. It is replaced by the
        /// Min of the profile's "Max" range when that value is positive.
        /// </summary>
        int maxRPM = 9500;
        /// <summary>
        /// Upper and lower bounds for every PWM that SetValue and CalculateNewValue compute. They
        /// are overwritten by the profile's "Max" and "Min" throttle values when those parse as
        /// integers.
        /// </summary>
        int maxPWM = 100;
        int minPWM = 10;

        /// <summary>
        /// Static, so one flag is shared by every Fan instance rather than kept per object.
        /// </summary>
        static bool _disposed;
        ItemProfile itemProfile;
        /// <summary>
        /// A reading must exceed this RPM to end the retry loop early. It stays 0 unless the
        /// profile's "NonFunctional" range has a positive Max.
        /// </summary>
        int minRPM;

        public Fan(string name, int fanIndex, WDHWLib.FAN_TYPE fanType, ItemType type, string profileName)
        {
            this.Name = name;
            this.FanIndex = fanIndex;
            this.FanType = fanType;
            this.Type = type;

            if (!String.IsNullOrEmpty(profileName))       // check to see if profile exists
            {
                ItemProfiles itemProfiles = ItemProfiles.GetInstance();
                if (!itemProfiles.TryGetValue(profileName, out itemProfile))      //check if profile is not null     
                    Log.Debug("Unable to find profile {0} for {1}", profileName, Name);    
            }

            // Without a profile, all limits keep their field defaults and lastPWM stays 80.
            // SetValue, CalculateNewValue and Verify then report failure.
            if (itemProfile == null)
                return;

            // populate the default PWM ranges from the config
            FanThrottle fanThrottle = null;
            if (itemProfile.ThrottleProfile.TryGetValue("Max", out fanThrottle))
            {
                int intValue = 100;
                // A missing or non-numeric value leaves the default in place, because ConvertToInt
                // returns false.
                if (ConvertToInt( fanThrottle.Value, out intValue))                
                    this.maxPWM = intValue;                
            }

            if (itemProfile.ThrottleProfile.TryGetValue("Min", out fanThrottle))
            {
                int intValue = 10;
                if (ConvertToInt(fanThrottle.Value, out intValue))
                    this.minPWM = intValue;
            }

            // populate the max RPM from the config
            Range range;
            if (itemProfile.RangeProfile.TryGetValue("Max", out range))
            {
                if (range.Min > 0)
                {
                    maxRPM = range.Min;

                    int value;
                    // Reads the fan once to estimate the current duty as a percentage of maxRPM:
                    // 4750 RPM with maxRPM 9500 gives 4750*100/9500 = 50. Multiplying before
                    // dividing keeps integer division from truncating to 0. This read happens
                    // before minRPM is loaded below, so the retry loop only needs a value above 0
                    // and below maxRPM. If the read fails, lastPWM keeps 80.
                    if (GetValue(new SensorInfo(), out value))
                        lastPWM = (value * 100 / maxRPM);
                }
            }
            // populate the min RPM from the config
            if (itemProfile.RangeProfile.TryGetValue("NonFunctional", out range))
            {
                if (range.Max > 0)
                    minRPM = range.Max;
            }

            if (itemProfile.RangeProfile.TryGetValue("MinDelta", out range))
            {
                if (range.Min > 0)
                    this.MinDelta = range.Min;
            }
        }

        public string GetSensorName() { return Name; }
        public ItemType GetSensorType() { return Type; }
        public int GetMin() { return Min; }
        public int GetMax() { return Max; }
        public int GetMinDelta() { return MinDelta; }

        /// <summary>
        /// Returns the single combined RPM from GetValues; value stays -1 when no reading succeeds.
        /// The info argument is not consulted.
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
        /// Get RPM value for this fan
        /// If there are multiple fans combined; will return max RPM among the fans
        /// </summary>
        /// <param name="infoList"></param>
        /// <returns></returns>
        public bool GetValues(out List<SensorInfo> infoList)
        {
            infoList = new List<SensorInfo>();
            bool outcome = false;

            // open handle to the hardware library
            IntPtr hHW = WDHWLib.HWOpenHandle();
            if (hHW == (System.IntPtr)0)
            {
                Log.Debug("GetValues: Failed to open HW lib handle!");
            }
            else
            {
                int rpmValue = -1;
                // Reads MAX_COUNT consecutive indices starting at FanIndex and keeps the highest
                // successful reading in rpmValue.
                for (int i = 0; i < MAX_COUNT; i++)
                {
                    int fanRPM = 0;
                    WDHWLib.HWStatus hwStatus = WDHWLib.HWStatus.HWERROR;
                    for (int j = 0; j < MAX_RETRY; j++)
                    {
                        hwStatus = WDHWLib.HWGetFanRPM(hHW, FanIndex + i, FanType, ref fanRPM);
                        // A successful read outside the open range (minRPM, maxRPM) is retried. If
                        // the last of the MAX_RETRY tries succeeds, its value is used below even
                        // when it is still outside that range.
                        if (hwStatus == WDHWLib.HWStatus.HWSUCCESS && minRPM < fanRPM && fanRPM < maxRPM)
                            break;

                        Log.Debug("GetValues retry #{0} min={1} max={2} value={3}", j + 1, minRPM, maxRPM, fanRPM);
                        Thread.Sleep(100);
                    }
                    
                    // Only the status of the final try counts here; earlier successful reads that
                    // were out of range are discarded.
                    if (hwStatus == WDHWLib.HWStatus.HWSUCCESS)
                    {
                        if (rpmValue < fanRPM)
                            rpmValue = fanRPM;
                        outcome = true;
                    }
                }

                if (outcome)
                {
                    // However many indices were read, the list gets one entry carrying the highest
                    // RPM.
                    SensorInfo inf = new SensorInfo(id: 0
                                                    , name: Name
                                                    , model: String.Empty
                                                    , serialNum: String.Empty
                                                    , value: rpmValue
                                                   );
                    infoList.Add(inf);
                }
 
                // The handle is opened and closed on every call, so no hardware state is held
                // between calls.
                WDHWLib.HWCloseHandle(hHW);
            }
            if (!outcome)
                Log.Debug("Unable to get current fan RPM for {0}", Name);

            return outcome;
        }

        /// <summary>
        /// Calculate the new value based on action
        /// Usefull when the throttling needs to be bulk executed for all fans
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="newPWM"></param>
        /// <returns></returns>
        public bool CalculateNewValue(string actionName, out int newPWM)
        {
            // Computes the same clamped PWM as SetValue, but neither writes it to hardware nor
            // changes lastPWM. A caller can therefore gather values for several fans and apply
            // them later through SetFanPWM.
            bool outcome = false;
            newPWM = lastPWM;
            FanThrottle fanThrottle = null;
            if (itemProfile != null && itemProfile.ThrottleProfile.TryGetValue(actionName, out fanThrottle))
            {
                int value = 0;
                // A non-empty Value is an absolute PWM and takes priority; otherwise Delta is
                // added to lastPWM. For example, lastPWM 80 with Delta "30" gives 110, which is
                // clamped to maxPWM 100. If the chosen string does not parse, newPWM stays at
                // lastPWM.
                if (String.IsNullOrEmpty(fanThrottle.Value))
                {
                    if (ConvertToInt(fanThrottle.Delta, out value))
                        newPWM = lastPWM + value;
                }
                else
                {
                    if (ConvertToInt( fanThrottle.Value, out value))
                        newPWM = value;
                }

                if (newPWM > maxPWM)                
                    newPWM = maxPWM;
                else if (newPWM < minPWM)
                    newPWM = minPWM;

                // Reports success once the action is found, even if its number failed to parse.
                outcome = true;
            }
            else
                Log.Debug("SetValue: Unable to find action for item={0} action={1}", Name, actionName);

            return outcome;
        }

        /// <summary>
        /// Sets the RPM value for this fan
        /// If there are multiple fans combined; it will apply change to all fans
        /// </summary>
        /// <param name="actionName"></param>
        public bool SetValue(string actionName)
        {
            bool outcome = false;
            FanThrottle fanThrottle = null;
            if (itemProfile != null && itemProfile.ThrottleProfile.TryGetValue(actionName, out fanThrottle))
            {
                // Same computation as CalculateNewValue. The result is written through SetFanPWM,
                // so success here also requires the hardware write to succeed.
                int pwmValue = lastPWM;
                int value = 0;
                if (String.IsNullOrEmpty(fanThrottle.Value))
                {
                    // if there is no preset value, then goes off delta
                    if (ConvertToInt(fanThrottle.Delta, out value))
                        pwmValue = lastPWM + value;
                }
                else
                {
                    if (ConvertToInt(fanThrottle.Value, out value))
                        pwmValue = value;
                }

                // check for limits
                if (pwmValue > maxPWM)
                    pwmValue = maxPWM;
                else if (pwmValue < minPWM)
                    pwmValue = minPWM;

                outcome = SetFanPWM(pwmValue);
            }
            else
                Log.Debug("SetValue: Unable to find action for item={0} action={1}", Name, actionName);

            return outcome;
        }

        /// <summary>
        /// Wraps int.Parse. A null, non-numeric or out-of-range string is caught, logged and
        /// reported as false with value 0. A leading sign is accepted, so a Delta such as "-10"
        /// lowers the PWM.
        /// </summary>
        private bool ConvertToInt(String strValue, out int value)
        {
            bool outcome = false;
            value = 0;

            try
            {
                value = int.Parse(strValue);
                outcome = true;
            }
            catch (Exception e)
            {
                Log.Debug("ConvertToInt Exception while convertion '{0}': {1}", strValue, e.ToString());
            }

            return outcome;
        }

        public bool SetFanPWM(int newPWM)
        {
            bool outcome = false;

            // open handle to the hardware library
            IntPtr hHW = WDHWLib.HWOpenHandle();
            if (hHW == (System.IntPtr)0)
            {
                Log.Debug("SetFanPWM: Failed to open HW lib handle");
            }
            else
            {
                // The PWM is narrowed to a byte; SetValue passes only values already clamped to
                // minPWM..maxPWM.
                WDHWLib.HWStatus hwStatus = WDHWLib.HWSetFanSpeed(hHW,
                                                            FanIndex,
                                                            FanType,
                                                            (byte)newPWM);
                if (hwStatus == WDHWLib.HWStatus.HWSUCCESS)
                {
                    Log.Debug("SetFanPWM: Set fan {0} to {1} PWM", Name, newPWM);
                    // lastPWM changes only after a successful write, so later delta actions start
                    // from the duty actually applied.
                    lastPWM = newPWM;
                    outcome = true;
                }
                else
                {
                    Log.Debug("SetFanPWM: Unable to set fan {0} to {1} PWM", Name, newPWM);
                }

                WDHWLib.HWCloseHandle(hHW);
            }

            return outcome;
        }

        /// <summary>
        /// Returns whether the named range exists in the profile, and sets outcome to whether rpm
        /// lies inside it. "Is" and "Less" use the same inclusive check, where a bound of -1 leaves
        /// that side open: Min 500 with Max -1 accepts any rpm from 500 up. Any other action name
        /// returns true with outcome false.
        /// </summary>
        public bool Verify(string itemName, int rpm, string actionName, string rangeName, out bool outcome)
        {
            outcome = false;
            bool isSuccessful = false;
            Range range;

            if (itemProfile == null)
            {
                Log.Debug("Verify: {0} does not have Profile", Name);
                return false;
            }

            ItemProfiles itemProfiles = ItemProfiles.GetInstance();
            range = null;
            if (itemProfile.RangeProfile.TryGetValue(rangeName, out range))
            {
                isSuccessful = true;
                switch (actionName)
                {
                    case "Is":
                    case "Less":
                        {
                            outcome = ((range.Min == -1 || range.Min <= rpm)
                               && (range.Max == -1 || rpm <= range.Max));
                        }
                        break;
                    default:
                        {
                            Log.Debug("Verify: Unable to find range/action for item={0} action={1} range={2}", itemName, actionName, rangeName);
                        }
                        break; 
                }
            }
            else
                Log.Debug("Verify: Unable to find range/action for item={0} action={1} range={2}", itemName, actionName, rangeName);

            return isSuccessful;
        }

        /// <summary>
        /// Reads the fan, then checks each returned entry against the range. The return value
        /// reflects only whether the read succeeded, and outcomeList stays empty when it fails.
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
        /// Builds one outcome per entry, in infoList order. Whether each range lookup succeeded is
        /// not collected, and the method returns true.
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
        /// Only sets the shared static flag; no handle is held between calls, so nothing else is
        /// released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Fan._disposed)
            {
                _disposed = true;
            }
        }
    }
}
