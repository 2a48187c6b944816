using System;
using System.Collections.Generic;
using WDHWLib = WDHWLibDn.WDHWLib;

namespace WDEnclosure {
    /** @addtogroup WDEnclosure
     *      @{
     *      @file PowerSupply.cs
     *      @brief Implementation for Power Supply monitoring support
     */
    /**
     * @addtogroup WDEnclosure_PowerSupply
     * @{
     */
    /// Power Supply feed monitoring instance
    public class PowerSupply : ISensor, IDisposable {
        /// Expected number of power supply feeds
        private const int MAX_COUNT = 2;

        /// <summary>
        /// Stays null when the profile name is null or empty or is not found; Min, Max and MinDelta
        /// then keep their default of 0.
        /// </summary>
        private WDSystemConfig.ItemProfile itemProfile;
        private List<PowerSupplyMapEntry> psEntryList;

        /// Name of Power Supply instance
        public string Name { get; set; }

        /// Type of Power Supply instance
        public WDSystemConfig.ItemType Type { get; internal set; }

        /// Minimum acceptable value for Power Supply state.  Implemented for ISensor interface
        public int Min { get; internal set; }

        /// Maximum acceptable value for Power Supply state.  Implemented for ISensor interface
        public int Max { get; internal set; }
        /** @cond */

        /// MinDelta info.
        public int MinDelta { get; internal set; }
        /** @endcond */

        /** @brief Create Power Supply instance for profile
         * 
         * @param[in] name Name for Power Supply instance
         * @param[in] profileName Name of profile tied to Power Supply instance
         */
        public PowerSupply(string name, string profileName) {
            Name = name;
            Type = WDSystemConfig.ItemType.ITEM_POWERSUPPLY;

            // With no profile name no lookup is made, so this instance carries no profile and its
            // limits stay 0.
            if (!string.IsNullOrEmpty(profileName)) {
                var instance = WDSystemConfig.ItemProfiles.GetInstance();
                if (instance.TryGetValue(profileName, out itemProfile)) {
                    /* Power Supply readings are binary, but still cached in INT tuples */
                    WDSystemConfig.Range range = null;
                    // MinDelta takes the lower bound of the profile's "MinDelta" range and stays 0
                    // when that range is absent.
                    if (itemProfile.RangeProfile.TryGetValue("MinDelta", out range))
                        MinDelta = range.Min;
                    // A feed reading is only ever 0 (off) or 1 (on), so the limits are fixed to
                    // cover both states whatever ranges the profile holds.
                    Min = 0;
                    Max = 1;
                } else {
                    WDSoftwareServicesLib.Log.Error("Unable to find profile {0} for {1}", profileName, Name);
                }
            }

            /* Allocate entry(s) */
            psEntryList = new List<PowerSupplyMapEntry>();
            // Feeds are numbered from 1 while the loop counts from 0, so with MAX_COUNT of 2 the
            // map is asked for numbers 1 and 2.
            for (int index = 0; index < MAX_COUNT; index++) {
                int number = index + 1;
                WDSystemConfig.PowerSupplyMap map = WDSystemConfig.PowerSupplyMapProfiles.GetInstance().GetPort(number);
                // A number with no map entry is skipped, so the list may hold fewer than MAX_COUNT
                // entries.
                if (map != null) {
                    /* Since there is no enumeration, create individual entries for power supply instances */
                    PowerSupplyMapEntry item = new PowerSupplyMapEntry(number, map.Port);
                    psEntryList.Add(item);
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

        /** @brief Convert sensor index (1-based) to firmware port (0-based)
         * 
         * @param[in] number 1-based index
         * 
         * @return 0-based firmware port
         */
        public static int ConvertNumberToPort(int number) {
            // -1 means the number has no map entry; callers treat any negative port as unmapped.
            int port = -1;
            WDSystemConfig.PowerSupplyMap map = WDSystemConfig.PowerSupplyMapProfiles.GetInstance().GetPort(number);
            if (map != null)
                port = map.Port;
            return port;
        }
        /** @endcond */

        /** @brief Retrieve latest reading for Power Supply instance
         * 
         * Implemented for ISensor interface
         * 
         * @param[in, out] info Power Supply information
         * @param[out] value Present status.  True = on
         * 
         * @return Success/failure outcome
         */
        public bool GetValue(SensorInfo info, out int value) {
            // Every failure path leaves 0, the same value as a feed that is off.
            value = 0;  /* no connection */
            bool result = false;

            int port = ConvertNumberToPort(info.Id);
            // An unmapped id returns before a hardware handle is opened, so there is nothing to
            // close.
            if (port < 0) {
                return false;
            }

            IntPtr hwHandle = WDHWLib.HWOpenHandle();
            if (hwHandle == IntPtr.Zero) {
                WDSoftwareServicesLib.Log.Debug("Failed to open HW lib handle!");
            } else {
                // This flag first records whether the port maps to a feed, then is passed by ref
                // to receive the on/off state.
                bool status = true;
                WDHWLib.POWER_SUPPLY_TYPE ps = WDHWLib.POWER_SUPPLY_TYPE.POWER_SUPPLY_1;
                // Only ports 0 and 1 map to a feed; any other port is logged and no hardware read
                // is made.
                switch (port) {
                    case (0):
                        ps = WDHWLib.POWER_SUPPLY_TYPE.POWER_SUPPLY_1;
                        break;
                    case (1):
                        ps = WDHWLib.POWER_SUPPLY_TYPE.POWER_SUPPLY_2;
                        break;
                    default:
                        WDSoftwareServicesLib.Log.Debug("Unable to retrieve status for {0} PS {1} (port {2})", Name, info.Id, port);
                        status = false;
                        break;
                }

                if (status) {
                    WDHWLib.HWStatus hwStatus = WDHWLib.HWGetPowerSupplyStatus(hwHandle, ps, ref status);
                    if (hwStatus == WDHWLib.HWStatus.HW_LIB_SUCCESS) {
                        // On maps to 1 and off to 0, matching the fixed Min and Max.
                        value = (status) ? 1 : 0;
                        result = true;
                    } else {
                        WDSoftwareServicesLib.Log.Debug("Unable to retrieve status for {0} PS {1}. {2}", Name, port, GetError(hwStatus));
                    } /* if (hwStatus) */
                } /* if (status) */

                // Reached on every path once the handle opened, including an unmapped port, so the
                // handle is always released.
                WDHWLib.HWCloseHandle(hwHandle);
            }

            // Also reached when the handle could not be opened.
            if (!result) {
                WDSoftwareServicesLib.Log.Debug("Unable to get status for {0} PS {1}", Name, port);
            }

            return result;
        } /* GetValue */

        /** @brief Retrieve reading for all Power Supply instances
         * 
         * Implemented for ISensor interface
         * 
         * @param[out] infoList List of Power Supply information containing present status.  True = on
         * 
         * @return Success/failure outcome
         */
        public bool GetValues(out List<SensorInfo> infoList) {
            infoList = new List<SensorInfo>();
            bool result = false;

            IntPtr hwHandle = WDHWLib.HWOpenHandle();
            if (hwHandle == IntPtr.Zero) {
                WDSoftwareServicesLib.Log.Debug("Failed to open HW lib handle!");
            } else {
                // Readings come from every map entry in the profile, in its enumeration order, not
                // from the list built in the constructor.
                WDSystemConfig.PowerSupplyMapProfiles instance = WDSystemConfig.PowerSupplyMapProfiles.GetInstance();
                foreach (WDSystemConfig.PowerSupplyMap map in instance.Values) {
                    // Here the flag only records whether the port maps to a feed; the reading goes
                    // into a separate variable.
                    bool status = true;
                    WDHWLib.POWER_SUPPLY_TYPE ps = WDHWLib.POWER_SUPPLY_TYPE.POWER_SUPPLY_1;
                    switch (map.Port) {
                        case (0):
                            ps = WDHWLib.POWER_SUPPLY_TYPE.POWER_SUPPLY_1;
                            break;
                        case (1):
                            ps = WDHWLib.POWER_SUPPLY_TYPE.POWER_SUPPLY_2;
                            break;
                        default:
                            WDSoftwareServicesLib.Log.Debug("Unable to retrieve status for {0} PS {1} (port {2})", Name, map.Number, map.Port);
                            status = false;
                            break;
                    }

                    if (status) {
                        bool value = false;
                        // The value starts false, so 0 (off) is stored unless the call sets it to
                        // true.
                        WDHWLib.HWStatus hwStatus = WDHWLib.HWGetPowerSupplyStatus(hwHandle, ps, ref value);
                        if (hwStatus == WDHWLib.HWStatus.HW_LIB_SUCCESS) {
                            // The entry Id is the 1-based map number, the form GetValue expects in
                            // info.Id.
                            SensorInfo info = new SensorInfo(map.Number, Name, string.Empty, string.Empty, value ? 1 : 0);
                            infoList.Add(info);
                            // True once any entry on port 0 or 1 is read; entries on other ports or
                            // with a failed read are left out of the list.
                            result = true;
                        } else {
                            WDSoftwareServicesLib.Log.Debug("Unable to retrieve status for {0} PS {1}. {2}", Name, map.Number, GetError(hwStatus));
                        }
                    }
                }

                WDHWLib.HWCloseHandle(hwHandle);
            }

            if (!result) {
                WDSoftwareServicesLib.Log.Debug("Unable to get Power Supply status for {0}", Name);
            }

            return result;
        } /* GetValues */

        /** @brief Verify specified value against profile
         * 
         * Implemented for ISensor interface
         * 
         * @note Vestigial method
         * 
         * @param[in] itemName Source name of temperature request
         * @param[in] temperature Source value to be validated against profile
         * @param[in] actionName Action to verify (e.g. Is)
         * @param[in] rangeName Section of profile to check
         * @param[out] outcome Success/failure verification report 
         * 
         * @return True when Power Supply instance has been found and checked
         */
        public bool Verify(string itemName, int temperature, string actionName, string rangeName, out bool outcome) {
            // Single readings are never checked here: the outcome is always false and the call
            // always reports no check made.
            outcome = false;
            return false;     /* not implemented */
        }

        /** @brief Verify present against profile
         * 
         * Implemented for ISensor interface
         * 
         * @param[in] itemName Source name of request
         * @param[in] actionName Action to verify (e.g. Is)
         * @param[in] rangeName Section of profile to check
         * @param[out] outcomeList Collection of Power Supply instance verification outcomes
         * @param[in,out] infoList Status and verification outcome of all Power Supply instances
         * 
         * @return True when at least one verification has succeeded
         */
        public bool Verify(string itemName, string actionName, string rangeName, out List<bool> outcomeList, out List<SensorInfo> infoList) {
            outcomeList = new List<bool>();
            // When no reading is obtained, infoList is empty and outcomeList stays empty.
            bool status = GetValues(out infoList);
            if (status) {
                // The returned status reflects only whether readings were obtained, not the
                // per-entry outcomes.
                Verify(itemName, infoList, actionName, rangeName, out outcomeList);
            }
            return status;
        }

        /** @brief Verify sensor info against profile
         * 
         * Implemented for ISensor interface
         * 
         * @param[in] itemName Source name of request
         * @param[in,out] infoList Status  and verification outcome of all sensor instances 
         * @param[in] actionName Action to verify (e.g. Is)
         * @param[in] rangeName Section of profile to check
         * @param[out] outcomeList Collection of sensor instance verification outcomes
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
                // Only the outcome is kept; in this class it is always false.
                Verify(itemName, infoList[index].Value, actionName, rangeName, out outcome);
                outcomeList.Add(outcome);
            }
            return result;
        }


        #endregion

        /** @brief Convert hardware error code to text description
         * 
         * @param[in] status Hardware library API outcome
         * 
         * @return Readable/user-friendly status
         */
        private string GetError(WDHWLib.HWStatus status) {
            // Any code not listed, including success, yields "Unknown error".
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
            // Repeat calls return here; there is nothing else to release because each read opens
            // and closes its own hardware handle.
            if (_disposed)
                return;
            _disposed = true;
        }
        #endregion
    }
    /** @} */
    /** @} */
}
