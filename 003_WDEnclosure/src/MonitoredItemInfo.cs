/*
 * MonitoredItemInfo records one monitored enclosure item's identity (id, name, model, serial
 * number) together with its current and last reported value and status. EnclosureItem groups a
 * name and an ISensor with a list of these records. A record can start empty with unknown status,
 * be filled from a SensorInfo reading, or be copied from another record.
 */
using System;

namespace WDEnclosure
{
    public class MonitoredItemInfo
    {
        public string Name;
        public int LastReportedValue;
        public int CurrentValue;
        public int Id;
        public EnclosureComponentStatus CurrentStatus;
        public EnclosureComponentStatus LastReportedStatus;
        public string SerialNumber;
        public string Model;

        public MonitoredItemInfo()
        {
            Name = String.Empty;
            // Starts at -1, as in the SensorInfo constructor.
            LastReportedValue = -1;
            CurrentValue = 0;
            Id = 0;
            CurrentStatus = EnclosureComponentStatus.ENCLOSURE_COMPONENT_UNKNOWN;
            LastReportedStatus = EnclosureComponentStatus.ENCLOSURE_COMPONENT_UNKNOWN;
            SerialNumber = String.Empty;
            Model = String.Empty;
        }

        public MonitoredItemInfo(SensorInfo info)
        {
            Id = info.Id;
            Name = info.Name;
            CurrentValue = info.Value;
            // Both statuses start as normal, so a new reading's current status matches its last
            // reported one.
            CurrentStatus = EnclosureComponentStatus.ENCLOSURE_COMPONENT_NORMAL;
            LastReportedStatus = EnclosureComponentStatus.ENCLOSURE_COMPONENT_NORMAL;
            LastReportedValue = -1;
            SerialNumber = info.SerialNum;
            Model = info.Model;
        }

        /// <summary>
        /// All eight fields are values, enums or immutable strings, so later changes to the source
        /// leave the copy unchanged.
        /// </summary>
        public MonitoredItemInfo(MonitoredItemInfo source)
        {
            Id = source.Id;
            Name = source.Name;
            CurrentValue = source.CurrentValue;
            CurrentStatus = source.CurrentStatus;
            LastReportedStatus = source.LastReportedStatus;
            LastReportedValue = source.LastReportedValue;
            SerialNumber = source.SerialNumber;
            Model = source.Model;
        }
    }

    /// <summary>
    /// Combine WDSystemConfig.ItemInfo and SensorInfo so that we can compare
    /// current value of 1 enclosure item with its preivous information.
    /// </summary>
    public class EnclosureItem
    {
        public string Name;
        public ISensor Sensor;
        /// <summary>
        /// Starts as null and must be assigned before records are added.
        /// </summary>
        public System.Collections.Generic.List<MonitoredItemInfo> ItemInfoList = null;
    }
}
