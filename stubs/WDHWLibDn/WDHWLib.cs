// Stand-in for the maker's hardware library WDHWLibDn (static class WDHWLib): the enclosure's sensors, fans,
// LEDs, LCD backlight, beeper, front buttons, power button and drive-bay presence.
// Everything lives in one folder (env SENTINEL_HW_DIR, default /tmp/sentinel-hw):
//   readings.ini  key=value readings a person can edit (created with defaults on first use)
//   state.ini     what the software set: LEDs, blinks, fan speeds, backlight, beeps
//   buttons       a word (up, down) is a front-button press; the wait consumes it
//   powerbutton   present = the power button was pressed (consumed when read)
//   baychange     present = a drive was inserted or removed (consumed by the wait)
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace WDHWLibDn
{
    public static class WDHWLib
    {
        /// <summary>
        /// One status type; each family of names the callers use shares the same values.
        /// </summary>
        public enum HWStatus
        {
            HW_STATUS_SUCCESS = 0,
            HW_STATUS_ERROR_NONE = 0,
            HW_LIB_SUCCESS = 0,
            HWSUCCESS = 0,
            Succeeded = 0,
            HW_OK = 0,
            eNoErr = 0,

            HW_STATUS_ERROR_DRIVER = 1,
            HW_LIB_DRIVER_ERROR = 1,
            HWERROR = 1,
            Fail = 1,

            HW_STATUS_ERROR_FAILED_TO_OPEN_DRIVER = 2,
            HW_LIB_DRIVER_FAILED_TO_OPEN = 2,
            HWFAILURE = 2,
            FailToOpenHandle = 2,

            HW_STATUS_ERROR_INVALID_HANDLE = 3,
            HW_LIB_INVALID_API_HANDLE = 3,
            HWINVALID_HANDLE = 3,
            InvalidHandle = 3,

            HW_STATUS_ERROR_INVALID_PARAMETER = 4,
            HW_LIB_INVALID_PARAMETER = 4,
            HWINVALID_ARGUMENT = 4,
            InvalidParameter = 4,

            HW_STATUS_ERROR_TIMED_OUT = 5,
            HW_LIB_TIMED_OUT = 5,
            HWOPEN_TIMEOUT = 5,
            TimeOut = 5,
        }

        public enum TEMPERATURE_TYPE { Relative, LM87, HDD, HWWDRC_THERMAL_MEMORY }
        public enum FAN_TYPE { FAN_TYPE_CPU, FAN_TYPE_SYSTEM }
        public enum POWER_SUPPLY_TYPE { POWER_SUPPLY_1, POWER_SUPPLY_2 }
        public enum LED_TYPE { LED_TYPE_SYSTEM, LED_TYPE_DRIVE }
        public enum LED_COLOR { LED_COLOR_BLUE, LED_COLOR_AMBER }
        public enum BUTTON_TYPE { BUTTON_SCROLL_UP, BUTTON_SCROLL_DOWN }

        public struct DTS_DATA
        {
            public uint rawValue;
            public int valid;
            public int dtsValue;
            public int interprettedDtsValue;
            public int critTempStatus;
            public int tempStatus;
        }

        public struct READ_BUTTON_DATA
        {
            public BUTTON_TYPE button;
        }

        public struct DRIVE_BAY_PRESENCE_DATA
        {
            public uint presenceChanged;
        }

        /// <summary>DTS counts down from this junction temperature.</summary>
        private const int TJMAX = 100;
        private const int WAIT_POLL_MS = 100;

        private static readonly object fileLock = new object();
        private static readonly HashSet<long> openHandles = new HashSet<long>();
        private static readonly HashSet<long> cancelButton = new HashSet<long>();
        private static readonly HashSet<long> cancelBay = new HashSet<long>();
        private static long nextHandle = 0;

        private static readonly string[] defaultReadings =
        {
            "# Readings of the hardware stand-in; edit and save, they are read again on every call.",
            "# Temperatures in degrees C: temperature.<TEMPERATURE_TYPE>.<index>",
            "temperature.Relative.0=42",
            "temperature.LM87.0=35",
            "temperature.LM87.1=36",
            "temperature.LM87.2=34",
            "temperature.LM87.3=35",
            "temperature.HDD.0=38",
            "temperature.HWWDRC_THERMAL_MEMORY.0=40",
            "temperature.HWWDRC_THERMAL_MEMORY.1=41",
            "temperature.HWWDRC_THERMAL_MEMORY.2=40",
            "temperature.HWWDRC_THERMAL_MEMORY.3=39",
            "# CPUs: count, temperature of each, and its critical flag (1 = set)",
            "cpu.count=1",
            "cpu.0=48",
            "cpu.0.critical=0",
            "# Fan speed in RPM: fan.<FAN_TYPE>.<index>",
            "fan.FAN_TYPE_CPU.0=2400",
            "fan.FAN_TYPE_SYSTEM.0=1800",
            "# Power supplies: 1 = on, 0 = off",
            "powersupply.POWER_SUPPLY_1=1",
            "powersupply.POWER_SUPPLY_2=1",
        };

        public static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SENTINEL_HW_DIR");
                return string.IsNullOrEmpty(dir) ? "/tmp/sentinel-hw" : dir;
            }
        }

        #region handles

        public static IntPtr HWOpenHandle()
        {
            lock (fileLock)
            {
                Directory.CreateDirectory(Folder);
                long h = ++nextHandle;
                openHandles.Add(h);
                return new IntPtr(h);
            }
        }

        public static HWStatus HWCloseHandle(IntPtr h)
        {
            lock (fileLock)
            {
                cancelButton.Remove(h.ToInt64());
                cancelBay.Remove(h.ToInt64());
                return openHandles.Remove(h.ToInt64()) ? HWStatus.HW_STATUS_SUCCESS : HWStatus.HW_STATUS_ERROR_INVALID_HANDLE;
            }
        }

        private static bool IsOpen(IntPtr h)
        {
            lock (fileLock)
            {
                return openHandles.Contains(h.ToInt64());
            }
        }

        #endregion
        #region readings

        public static HWStatus HWGetNumCpu(IntPtr h, ref int numCpu)
        {
            return ReadInt(h, "cpu.count", ref numCpu);
        }

        public static HWStatus HWGetCpuDTS(IntPtr h, int cpu, ref DTS_DATA dts)
        {
            int celsius = 0;
            int critical = 0;
            HWStatus status = ReadInt(h, "cpu." + cpu, ref celsius);
            if (status != HWStatus.HW_STATUS_SUCCESS)
                return status;
            ReadInt(h, "cpu." + cpu + ".critical", ref critical);

            dts.dtsValue = TJMAX - celsius;
            dts.rawValue = (uint)dts.dtsValue;
            dts.valid = 1;
            dts.interprettedDtsValue = celsius;
            dts.critTempStatus = critical;
            dts.tempStatus = critical;
            return status;
        }

        public static HWStatus HWGetTemperature(IntPtr h, int index, TEMPERATURE_TYPE type, ref float value)
        {
            int celsius = 0;
            HWStatus status = ReadInt(h, "temperature." + type + "." + index, ref celsius);
            if (status == HWStatus.HW_STATUS_SUCCESS)
                value = celsius;
            return status;
        }

        public static HWStatus HWGetFanRPM(IntPtr h, int index, FAN_TYPE type, ref int rpm)
        {
            return ReadInt(h, "fan." + type + "." + index, ref rpm);
        }

        public static HWStatus HWGetPowerSupplyStatus(IntPtr h, POWER_SUPPLY_TYPE ps, ref bool on)
        {
            int value = 0;
            HWStatus status = ReadInt(h, "powersupply." + ps, ref value);
            if (status == HWStatus.HW_STATUS_SUCCESS)
                on = value != 0;
            return status;
        }

        /// <summary>
        /// A missing or non-numeric key reads as a driver error.
        /// </summary>
        private static HWStatus ReadInt(IntPtr h, string key, ref int value)
        {
            if (!IsOpen(h))
                return HWStatus.HW_STATUS_ERROR_INVALID_HANDLE;

            string path = Path.Combine(Folder, "readings.ini");
            Dictionary<string, string> readings;
            lock (fileLock)
            {
                if (!File.Exists(path))
                    File.WriteAllLines(path, defaultReadings);
                readings = ReadIni(path);
            }

            string text;
            int result;
            if (readings.TryGetValue(key, out text) && int.TryParse(text, out result))
            {
                value = result;
                return HWStatus.HW_STATUS_SUCCESS;
            }
            return HWStatus.HW_STATUS_ERROR_DRIVER;
        }

        #endregion
        #region settings

        public static HWStatus HWSetFanSpeed(IntPtr h, int index, FAN_TYPE type, byte pwm)
        {
            return WriteState(h, "fan." + type + "." + index, pwm.ToString());
        }

        public static HWStatus HWSetLed(IntPtr h, int index, LED_TYPE type, LED_COLOR color, bool on)
        {
            return WriteState(h, "led." + type + "." + index + "." + color, on ? "on" : "off");
        }

        public static HWStatus HWSetLedBlink(IntPtr h, int index, LED_TYPE type, LED_COLOR color, bool on)
        {
            return WriteState(h, "blink." + type + "." + index + "." + color, on ? "on" : "off");
        }

        public static HWStatus HWSetLcdBacklit(IntPtr h, byte brightness)
        {
            if (brightness > 100)
                return HWStatus.HW_STATUS_ERROR_INVALID_PARAMETER;
            return WriteState(h, "lcd.backlight", brightness.ToString());
        }

        public static HWStatus HWBeep(IntPtr h, uint freq, uint ms)
        {
            HWStatus status = WriteState(h, "beep.last", freq + "Hz " + ms + "ms");
            if (status == HWStatus.HW_STATUS_SUCCESS)
            {
                lock (fileLock)
                {
                    string text;
                    int count = 0;
                    if (ReadIni(Path.Combine(Folder, "state.ini")).TryGetValue("beep.count", out text))
                        int.TryParse(text, out count);
                    status = WriteState(h, "beep.count", (count + 1).ToString());
                }
            }
            return status;
        }

        /// <summary>
        /// Rewrites one key of state.ini, keeping the others.
        /// </summary>
        private static HWStatus WriteState(IntPtr h, string key, string value)
        {
            if (!IsOpen(h))
                return HWStatus.HW_STATUS_ERROR_INVALID_HANDLE;

            string path = Path.Combine(Folder, "state.ini");
            lock (fileLock)
            {
                Dictionary<string, string> state = ReadIni(path);
                state[key] = value;
                List<string> lines = new List<string>();
                foreach (KeyValuePair<string, string> kv in state)
                    lines.Add(kv.Key + "=" + kv.Value);
                lines.Sort(StringComparer.Ordinal);
                File.WriteAllLines(path, lines);
            }
            return HWStatus.HW_STATUS_SUCCESS;
        }

        private static Dictionary<string, string> ReadIni(string path)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int eq = line.IndexOf('=');
                    if (line.TrimStart().StartsWith("#") || eq <= 0)
                        continue;
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return values;
        }

        #endregion
        #region buttons and bays

        /// <summary>
        /// Blocks until the file "buttons" holds a word naming a button (up, down or a BUTTON_TYPE
        /// name); the word is consumed. A cancel or a closed handle ends the wait with a time-out.
        /// </summary>
        public static HWStatus HWWaitForButtonChange(IntPtr h, ref READ_BUTTON_DATA data)
        {
            string path = Path.Combine(Folder, "buttons");
            while (true)
            {
                lock (fileLock)
                {
                    if (!openHandles.Contains(h.ToInt64()))
                        return HWStatus.HW_STATUS_ERROR_INVALID_HANDLE;
                    if (cancelButton.Remove(h.ToInt64()))
                        return HWStatus.HW_STATUS_ERROR_TIMED_OUT;

                    string word = TakeFile(path);
                    if (word != null)
                    {
                        word = word.Trim().ToUpperInvariant();
                        foreach (BUTTON_TYPE button in Enum.GetValues(typeof(BUTTON_TYPE)))
                        {
                            string name = button.ToString();
                            if (word.Length > 0 && (name == word || name.EndsWith("_" + word)))
                            {
                                data.button = button;
                                return HWStatus.HW_STATUS_SUCCESS;
                            }
                        }
                    }
                }
                Thread.Sleep(WAIT_POLL_MS);
            }
        }

        public static HWStatus HWCancelWaitForButtonChange(IntPtr h)
        {
            lock (fileLock)
            {
                if (!openHandles.Contains(h.ToInt64()))
                    return HWStatus.HW_STATUS_ERROR_INVALID_HANDLE;
                cancelButton.Add(h.ToInt64());
                return HWStatus.HW_STATUS_SUCCESS;
            }
        }

        public static HWStatus HWIsPowerButtonPressed(IntPtr h, ref bool pressed)
        {
            lock (fileLock)
            {
                if (!openHandles.Contains(h.ToInt64()))
                    return HWStatus.HW_STATUS_ERROR_INVALID_HANDLE;
                pressed = TakeFile(Path.Combine(Folder, "powerbutton")) != null;
                return HWStatus.HW_STATUS_SUCCESS;
            }
        }

        /// <summary>
        /// Blocks until the file "baychange" appears (it is consumed). A cancel or a closed handle
        /// ends the wait with a time-out.
        /// </summary>
        public static HWStatus HWWaitForDriveBayChange(IntPtr h, ref DRIVE_BAY_PRESENCE_DATA data)
        {
            string path = Path.Combine(Folder, "baychange");
            while (true)
            {
                lock (fileLock)
                {
                    if (!openHandles.Contains(h.ToInt64()))
                        return HWStatus.HW_STATUS_ERROR_INVALID_HANDLE;
                    if (cancelBay.Remove(h.ToInt64()))
                        return HWStatus.HW_STATUS_ERROR_TIMED_OUT;
                    if (TakeFile(path) != null)
                    {
                        data.presenceChanged = 1;
                        return HWStatus.HW_STATUS_SUCCESS;
                    }
                }
                Thread.Sleep(WAIT_POLL_MS);
            }
        }

        public static HWStatus HWCancelWaitForDriveBayChange(IntPtr h)
        {
            lock (fileLock)
            {
                if (!openHandles.Contains(h.ToInt64()))
                    return HWStatus.HW_STATUS_ERROR_INVALID_HANDLE;
                cancelBay.Add(h.ToInt64());
                return HWStatus.HW_STATUS_SUCCESS;
            }
        }

        /// <summary>
        /// Returns the file's text and deletes it, or null when it does not exist.
        /// </summary>
        private static string TakeFile(string path)
        {
            if (!File.Exists(path))
                return null;
            try
            {
                string text = File.ReadAllText(path);
                File.Delete(path);
                return text;
            }
            catch (IOException)
            {
                return null;
            }
        }

        #endregion
    }
}
