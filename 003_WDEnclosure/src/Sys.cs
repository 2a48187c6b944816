using System;
using System.Collections.Generic;
using System.Threading;
using WDHWLib = WDHWLibDn.WDHWLib;
/** @addtogroup WDEnclosure
 *      @{
 *      @file Sys.cs
 *      @brief Implementation for system (local enclosure) temperature retrieval
 */
namespace WDEnclosure {
    /**
     * @addtogroup WDEnclosure_Sys
     * @{
     */
    /// Temperature instance for system
    public class Sys : ISensor, IDisposable {
        /// Maximum number of retry operations
        private const int MAX_RETRY = 3;

        /// Expected number of sensors
        private const int MAX_COUNT = 4;

        /// <summary>
        /// Stays null when no profile is found, and Verify then reports no check made.
        /// </summary>
        private WDSystemConfig.ItemProfile itemProfile;


        /// Name of temperature instance for system
        public string Name { get; set; }

        /// Type of temperature instance for system
        public WDSystemConfig.ItemType Type { get; internal set; }

        /// Minimum acceptable value for temperature.  Implemented for ISensor interface
        public int Min { get; internal set; }

        /// Maximum acceptable value for temperature.  Implemented for ISensor interface
        public int Max { get; internal set; }
        /** @cond */

        /// MinDelta info.
        public int MinDelta { get; internal set; }
        /** @endcond */

        /** @brief Create temperature instance for system profile
         * 
         * @param[in] name Name for temperature instance
         * @param[in] profileName Name of profile tied to temperature instance
         */
        public Sys(string name, string profileName) {
            Name = name;
            Type = WDSystemConfig.ItemType.ITEM_SYS;

            // With no profile Max stays 0, so no reading passes the in-range test and every sensor
            // uses all MAX_RETRY attempts.
            if (!string.IsNullOrEmpty(profileName)) {
                var instance = WDSystemConfig.ItemProfiles.GetInstance();
                if (instance.TryGetValue(profileName, out itemProfile)) {
                    Min = 0;
                    WDSystemConfig.Range range = null;
                    if (itemProfile.RangeProfile.TryGetValue("Warning", out range))
                        Max = range.Min;
                    if (itemProfile.RangeProfile.TryGetValue("MinDelta", out range))
                        MinDelta = range.Min;
                } else {
                    WDSoftwareServicesLib.Log.Debug("Unable to find profile {0} for {1}", profileName, Name);
                }
            }
        }

        /** @cond */
        #region Public methods

        /** @brief Get sensor name 
         * 
         * Implemented for ISensor interface
         * 
         *  @return Name of sensor
         */
        public string GetSensorName() { return Name; }

        /** @brief Get sensor type
         * 
         * Implemented for ISensor interface
         * 
         *  @return Type of sensor
         */
        public WDSystemConfig.ItemType GetSensorType() { return Type; }

        /** @brief Get currently configured minimum value
         * 
         * Implemented for ISensor interface
         * 
         *  @return Minimum value
         */
        public int GetMin() { return Min; }

        /** @brief Get currently configured maximum value
         * 
         * Implemented for ISensor interface
         * 
         *  @return Maximum value
         */
        public int GetMax() { return Max; }

        /** @brief Get currently configured minimum value change
         * 
         *  @return Minimum value change
         */
        public int GetMinDelta() { return MinDelta; }
        /** @endcond */

        /** @brief Retrieve latest temperature reading for system instance
         * 
         * Implemented for ISensor interface
         * 
         * @param[in, out] info Temperature instance for system information
         * @param[out] value Highest recorded temperature for system
         * 
         * @return Success/failure outcome
         */
        public bool GetValue(SensorInfo info, out int value) {
            // -1 is returned when no sensor could be read.
            value = -1;
            List<SensorInfo> infoList;
            bool result = GetValues(out infoList);
            if (result && infoList.Count > 0) {
                value = infoList[0].Value;
            }
            return result;
        } /* GetValue */

        /** @brief Retrieve temperature for all system instances
         * 
         * Implemented for ISensor interface
         * 
         * @note Only returns one entry with highest recorded temperature, but still inside a list container
         * 
         * @param[out] infoList List containing single entry with highest recorded temperature for local sensors
         * 
         * @return Success/failure outcome
         */
        public bool GetValues(out List<SensorInfo> infoList) {
            bool result = false;
            infoList = new List<SensorInfo>();

            IntPtr hwHandle = WDHWLib.HWOpenHandle();
            if (hwHandle == IntPtr.Zero) {
                WDSoftwareServicesLib.Log.Debug("Failed to open HW lib handle!");
            } else {
                // Starting at -1 lets the first successful reading replace it whenever that
                // reading rounds to 0 or more.
                int temperature = -1;
                // The sensors are read one after another, and one that fails is skipped. Each
                // needs up to 3 attempts with a 100 ms sleep after every failed one, so four
                // failing sensors add about 1.2 s.
                for (int index = 0; index < MAX_COUNT; index++) {
                    float tempReading = -1;
                    WDHWLib.HWStatus hwStatus = WDHWLib.HWStatus.HW_LIB_DRIVER_ERROR;
                    for (int retry = 0; retry < MAX_RETRY; retry++) {
                        hwStatus = WDHWLib.HWGetTemperature(hwHandle, index, WDHWLib.TEMPERATURE_TYPE.LM87, ref tempReading);
                        // Both bounds are exclusive: a reading equal to Min or Max triggers a
                        // retry.
                        if ((hwStatus == WDHWLib.HWStatus.HW_LIB_SUCCESS) && (Min < tempReading) && (tempReading < Max))
                            break;
                        WDSoftwareServicesLib.Log.Debug("Retry #{0} min={1} max={2} value={3}", (retry + 1), Min, Max, tempReading);
                        Thread.Sleep(100);
                    } /* for (retry) */

                    // After retrying, only the call status decides acceptance, so a successful but
                    // out-of-range last reading is still used.
                    if (hwStatus == (WDHWLib.HWStatus.HW_LIB_SUCCESS)) {
                        /* temperature readings are stored in INT format */
                        int value = (int)(tempReading + 0.5f);
                        if (temperature < value)
                            temperature = value;
                        // One successful sensor out of four is enough for the call to succeed.
                        result = true;
                    } else {
                        WDSoftwareServicesLib.Log.Debug("Unable to get temperature {0} {1}. {2}", Name, index, GetError(hwStatus));
                    } /* if (hwStatus) */
                } /* for (index) */

                if (result) {
                    /* return highest recorded temperature of all sensors */
                    SensorInfo info = new SensorInfo(0, Name, string.Empty, string.Empty, temperature);
                    infoList.Add(info);
                }

                // The handle is closed once, after all sensors have been read.
                WDHWLib.HWCloseHandle(hwHandle);
            }

            if (!result) {
                WDSoftwareServicesLib.Log.Debug("Unable to get current temperature for {0}", Name);
            }

            return result;
        } /* GetValues */

        /** @brief Verify specified temperature against profile
         * 
         * Implemented for ISensor interface
         * 
         * @param[in] itemName Source name of temperature request
         * @param[in] temperature Source value to be validated against profile
         * @param[in] actionName Action to verify (e.g. Is)
         * @param[in] rangeName Section of profile to check
         * @param[out] outcome Success/failure verification report 
         * 
         * @return True when temperature instance has been found
         */
        public bool Verify(string itemName, int temperature, string actionName, string rangeName, out bool outcome) {
            outcome = false;
            bool result = false;

            // Without a profile no range can be checked, so the call returns false and the outcome
            // stays false.
            if (itemProfile == null) {
                WDSoftwareServicesLib.Log.Debug("{0} does not have Profile", Name);
                return false;
            }

            WDSystemConfig.Range range = null;
            if (itemProfile.RangeProfile.TryGetValue(rangeName, out range)) {
                result = true;
                // Only "Is" is evaluated. Any other action leaves the outcome false but still
                // returns true, because the range was found.
                switch (actionName) {
                    case ("Is"):
                        // A bound of -1 means no limit on that side, and both bounds are
                        // inclusive. For example, with Min -1 and Max 50, 50 passes and 51 fails.
                        outcome = ((range.Min == -1) || (range.Min <= temperature)) 
                            && ((range.Max == -1) || (temperature <= range.Max));
                        break;
                    default:
                        WDSoftwareServicesLib.Log.Debug("{0} does not have Profile {1}", Name, rangeName);
                        break;
                }
            } else {
                WDSoftwareServicesLib.Log.Debug("Unable to find range for item={0} action={1} range={2}", itemName, actionName, rangeName);
            }

            return result;
        }

        /** @brief Verify present against profile
         * 
         * Implemented for ISensor interface
         * 
         * @param[in] itemName Source name of request
         * @param[in] actionName Action to verify (e.g. Is)
         * @param[in] rangeName Section of profile to check
         * @param[out] outcomeList Collection of sensor verification outcomes
         * @param[in,out] infoList Present temperature and verification outcome of all sensors
         * 
         * @return True when at least one verification has succeeded
         */
        public bool Verify(string itemName, string actionName, string rangeName, out List<bool> outcomeList, out List<SensorInfo> infoList) {
            outcomeList = new List<bool>();
            // When no reading is obtained, infoList is empty and outcomeList stays empty.
            bool status = GetValues(out infoList);
            if (status) {
                Verify(itemName, infoList, actionName, rangeName, out outcomeList);
            }
            return status;
        }

        /** @brief Verify sensor info against profile
         * 
         * Implemented for ISensor interface
         * 
         * @param[in] itemName Source name of request
         * @param[in,out] infoList Present temperature and verification outcome of all sensors
         * @param[in] actionName Action to verify (e.g. Is)
         * @param[in] rangeName Section of profile to check
         * @param[out] outcomeList Collection of sensor verification outcomes
         * 
         * @return True when at least one verification has succeeded
         */
        public bool Verify(string itemName, List<SensorInfo> infoList, string actionName, string rangeName, out List<bool> outcomeList) {
            bool result = true;
            outcomeList = new List<bool>();
            // One outcome is added per info entry, in the same order, so both lists can be read by
            // index.
            for (int index = 0; index < infoList.Count; index++) {
                bool outcome = false;
                // The per-entry return is dropped; a missing range or profile shows up only as a
                // false outcome.
                Verify(itemName, infoList[index].Value, actionName, rangeName, out outcome);
                outcomeList.Add(outcome);
            }
            return result;
        }
        #endregion
        /** @endcond */

        /** @brief Convert hardware error code to text description
         * 
         * @param[in] status Hardware library API outcome
         * 
         * @return Readable/user-friendly status
         */
        private string GetError(WDHWLib.HWStatus status) {
            switch (status) {
                case (WDHWLib.HWStatus.HW_LIB_DRIVER_ERROR):
                    return "Driver error";
                case (WDHWLib.HWStatus.HW_LIB_DRIVER_FAILED_TO_OPEN):
                    return "Failed to open driver";
                case (WDHWLib.HWStatus.HW_LIB_INVALID_API_HANDLE):
                    return "Invalid HWLib API handle";
                case (WDHWLib.HWStatus.HW_LIB_INVALID_PARAMETER):
                    return "Invalid parameter";
                case (WDHWLib.HWStatus.HW_LIB_TIMED_OUT):
                    return "Timed out";
                default:
                    break;
            }
            return "Unknown error";
        }
        #region IDisposable Support
        private static bool _disposed;

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool disposing) {
            // Repeat calls return here; nothing else is held because each read opens and closes
            // its own hardware handle.
            if (_disposed)
                return;
            _disposed = true;
        }
        #endregion
    }
    /** @} */
    /** @} */
}
