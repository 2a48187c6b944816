/*
 * Holds data for one monitored item: its name, thermal steps keyed by string, an interval, count
 * fields and new system and CPU fan PWM values.
 */
using System.Collections.Generic;

namespace WDEnclosure
{
    public class MonitoredItem
    {
        public string name = string.Empty;
        public Dictionary<string, WDSystemConfig.Step> thermalSteps;

        public int interval;

        public int maxCount;

        public int currentCount;

        public int newSystemFanPWM;

        public int newCpuFanPWM;

        public MonitoredItem()
        {
        }
    }
}
