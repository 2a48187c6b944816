/*
 * Runs one background loop that polls the enclosure's sensors and drives its fans.
 * LoadMonitoredItems builds new item lists from the configuration and swaps them in under
 * itemsLockObj. Every TICK_MS the monitor thread advances each item's counter and polls those
 * whose counter reached maxCount. After any poll it applies the highest PWM any item asked for.
 * PollItem raises SensorStatusChanged and SensorInfoChanged on the monitor thread while
 * itemsLockObj is held. OnStart loads items when none exist and starts the thread; OnStop signals
 * stopEvent and joins it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WDSoftwareServicesLib;
using WDSystemConfig;

namespace WDEnclosure
{
    /// <summary>
    /// Watches the enclosure: builds one sensor per item of the system configuration, polls each every
    /// interval, judges each reading against the item's ranges and raises SensorStatusChanged when a
    /// status changes or a value moves by at least the sensor's MinDelta. After each round it sets the
    /// fans to the highest speed the items' thermal steps ask for.
    /// </summary>
    public class EnclosureMonitor
    {
        /// <summary>
        /// Length of one monitor round; an item is polled every maxCount rounds.
        /// </summary>
        private const int TICK_MS = 1000;

        /// <summary>
        /// Created lazily by GetInstance; instanceLockObj also serializes OnStart and OnStop.
        /// </summary>
        private static EnclosureMonitor _instance = null;
        private static object instanceLockObj = new object();
        /// <summary>
        /// Guards the item lists, itemTypes and appliedPWM, which are shared by the monitor thread,
        /// LoadMonitoredItems and ResetMonitorItemCount.
        /// </summary>
        private object itemsLockObj = new object();

        public event EventHandler<StatusChangeEventArg> SensorStatusChanged;
        public event EventHandler SensorInfoChanged;

        /// <summary>
        /// Both are replaced as a whole by LoadMonitoredItems, so a reader keeps a consistent set.
        /// </summary>
        public List<MonitoredItem> monitoredItems = new List<MonitoredItem>();
        /// <summary>
        /// Keyed by item name. When two configured items share a name, the later one overwrites the
        /// earlier here while both stay in monitoredItems, and both then poll that one sensor.
        /// </summary>
        public Dictionary<string, EnclosureItem> physicalItems = new Dictionary<string, EnclosureItem>();

        /// <summary>
        /// Item type by name; used to match ResetMonitorItemCount filters and to tell CPU fans from
        /// system fans.
        /// </summary>
        private Dictionary<string, ItemType> itemTypes = new Dictionary<string, ItemType>();
        /// <summary>
        /// Last PWM each fan accepted, by item name; lets RunFanSteps skip fans already at the
        /// wanted speed.
        /// </summary>
        private Dictionary<string, int> appliedPWM = new Dictionary<string, int>();
        private Thread monitorThread = null;
        /// <summary>
        /// Set by OnStop to end the loop's wait early; Reset by OnStart so a restarted loop waits
        /// again.
        /// </summary>
        private ManualResetEvent stopEvent = new ManualResetEvent(false);

        public static EnclosureMonitor GetInstance()
        {
            if (_instance == null)
            {
                // The unlocked check avoids the lock once the instance exists; the second check
                // keeps two racing threads from each constructing one.
                lock (instanceLockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new EnclosureMonitor();
                    }
                }
            }
            return _instance;
        }

        private EnclosureMonitor()
        {
        }

        /// <summary>
        /// Builds the sensors from the configured items. An item whose sensor cannot be built is
        /// logged and left out.
        /// </summary>
        public void LoadMonitoredItems()
        {
            List<MonitoredItem> newMonitoredItems = new List<MonitoredItem>();
            Dictionary<string, EnclosureItem> newPhysicalItems = new Dictionary<string, EnclosureItem>();
            Dictionary<string, ItemType> newItemTypes = new Dictionary<string, ItemType>();

            // The new lists are filled outside the lock, so slow sensor constructors do not hold
            // up the monitor thread.
            foreach (Item item in Items.GetInstance())
            {
                ISensor sensor = null;
                try
                {
                    sensor = CreateSensor(item);
                }
                catch (Exception e)
                {
                    Log.Error("LoadMonitoredItems: unable to create sensor {0}: {1}", item.Name, e.Message);
                }
                if (sensor == null)
                {
                    continue;
                }

                MonitoredItem monitoredItem = new MonitoredItem();
                monitoredItem.name = item.Name;
                monitoredItem.thermalSteps = item.ThermalSteps;
                monitoredItem.interval = item.Interval;
                // maxCount is rounds between polls: Interval 5 gives 5 * 1000 / 1000 = 5. An
                // Interval of 0 or less gives 1, which polls every round.
                monitoredItem.maxCount = Math.Max(1, item.Interval * 1000 / TICK_MS);
                // Polled in the first round.
                monitoredItem.currentCount = monitoredItem.maxCount;
                newMonitoredItems.Add(monitoredItem);

                EnclosureItem enclosureItem = new EnclosureItem();
                enclosureItem.Name = item.Name;
                enclosureItem.Sensor = sensor;
                enclosureItem.ItemInfoList = new List<MonitoredItemInfo>();
                newPhysicalItems[item.Name] = enclosureItem;
                newItemTypes[item.Name] = item.Type;
            }

            // Swapped in one step under the lock, so the monitor thread sees either the old set or
            // the new one.
            lock (itemsLockObj)
            {
                monitoredItems = newMonitoredItems;
                physicalItems = newPhysicalItems;
                itemTypes = newItemTypes;
                // Cleared so the first round after a reload sets every fan again.
                appliedPWM.Clear();
            }
            Log.Debug("LoadMonitoredItems: {0} items", newMonitoredItems.Count);
        }

        private ISensor CreateSensor(Item item)
        {
            switch (item.Type)
            {
                case ItemType.TYPE_CPU: return new CPU(item.Name, item.Profile);
                case ItemType.TYPE_CHIPSET: return new Chipset(item.Name, item.Profile);
                case ItemType.CPU_FAN: return new CPUFan(item.Name, item.Index, item.Profile);
                case ItemType.SYSTEM_FAN: return new SystemFan(item.Name, item.Index, item.Profile);
                case ItemType.Drive: return new Drive(item.Name, item.Profile);
                case ItemType.TemperatureMemory: return new Memory(item.Name, item.Profile);
                case ItemType.ITEM_SYS: return new Sys(item.Name, item.Profile);
                case ItemType.ITEM_RAID: return new RAID(item.Name, item.Profile);
                case ItemType.ITEM_POWERSUPPLY: return new PowerSupply(item.Name, item.Profile);
                default:
                    Log.Debug("CreateSensor: no sensor for {0} type {1}", item.Name, item.Type);
                    // A null sensor makes LoadMonitoredItems skip the item, the same as a
                    // constructor that threw.
                    return null;
            }
        }

        /// <summary>
        /// Makes the matching items poll in the next round. ItemType_Sensor matches every type and a
        /// null or empty name every item.
        /// </summary>
        public void ResetMonitorItemCount(ItemType type, string name)
        {
            lock (itemsLockObj)
            {
                foreach (MonitoredItem item in monitoredItems)
                {
                    ItemType itemType;
                    // Every monitored name has an entry, since both collections are filled in the
                    // same loop.
                    itemTypes.TryGetValue(item.name, out itemType);
                    if ((type == ItemType.ItemType_Sensor || type == itemType)
                        && (string.IsNullOrEmpty(name) || name == item.name))
                    {
                        // The loop increments before comparing, so maxCount becomes maxCount + 1
                        // and the item polls in the next round.
                        item.currentCount = item.maxCount;
                    }
                }
            }
        }

        public void OnStart()
        {
            lock (instanceLockObj)
            {
                // A second OnStart while running returns at once.
                if (monitorThread != null)
                {
                    return;
                }
                // Items are loaded only when none exist, so a running or restarted monitor keeps
                // the current set until LoadMonitoredItems is called.
                if (physicalItems.Count == 0)
                {
                    LoadMonitoredItems();
                }
                stopEvent.Reset();
                monitorThread = new Thread(MonitorThreadFunc);
                // A background thread does not keep the process alive.
                monitorThread.IsBackground = true;
                monitorThread.Start();
            }
        }

        public void OnStop()
        {
            lock (instanceLockObj)
            {
                if (monitorThread == null)
                {
                    return;
                }
                stopEvent.Set();
                // Set wakes WaitOne early, and Join waits for the current round, including its
                // event handlers, to finish.
                monitorThread.Join();
                monitorThread = null;
            }
        }

        private void MonitorThreadFunc()
        {
            // The first round runs at once; WaitOne(TICK_MS) returns false on timeout to go on and
            // true once stopEvent is set.
            do
            {
                try
                {
                    lock (itemsLockObj)
                    {
                        bool polled = false;
                        foreach (MonitoredItem item in monitoredItems)
                        {
                            item.currentCount++;
                            // Example with maxCount 3: starting at 3, round 1 makes 4 and polls,
                            // resetting to 0; rounds 2 and 3 make 1 and 2; round 4 makes 3 and
                            // polls.
                            if (item.currentCount >= item.maxCount)
                            {
                                item.currentCount = 0;
                                PollItem(item);
                                polled = true;
                            }
                        }
                        // Fans are only set after a round polled something, since only polls
                        // change the PWM requests.
                        if (polled)
                        {
                            RunFanSteps();
                        }
                    }
                }
                catch (Exception e)
                {
                    // The loop goes on at the next tick; items after the one that threw are not
                    // advanced in that round.
                    Log.Except("EnclosureMonitor: {0}", e.ToString());
                }
            } while (!stopEvent.WaitOne(TICK_MS));
        }

        /// <summary>
        /// Reads one item, updates its infos, reports the changes and works out the fan speeds its
        /// thermal steps ask for.
        /// </summary>
        private void PollItem(MonitoredItem item)
        {
            EnclosureItem enclosureItem;
            if (!physicalItems.TryGetValue(item.name, out enclosureItem) || enclosureItem.Sensor == null)
            {
                // An item without a built sensor is skipped.
                return;
            }
            ISensor sensor = enclosureItem.Sensor;

            List<SensorInfo> infoList;
            if (!sensor.GetValues(out infoList))
            {
                // A failed read leaves infos and statuses as they were and raises no event.
                Log.Debug("PollItem: unable to read {0}", item.name);
                return;
            }

            // A drive coming or going changes the list: start it again and let listeners reload.
            bool listChanged = enclosureItem.ItemInfoList == null || enclosureItem.ItemInfoList.Count != infoList.Count;
            // Entries are compared by position and by Id and serial number, so the same drives in
            // a new order count as a change.
            for (int i = 0; !listChanged && i < infoList.Count; i++)
            {
                listChanged = enclosureItem.ItemInfoList[i].Id != infoList[i].Id
                    || enclosureItem.ItemInfoList[i].SerialNumber != infoList[i].SerialNum;
            }
            if (listChanged)
            {
                // Rebuilding replaces every info object, so earlier last-reported values and
                // statuses of this item are not carried over.
                List<MonitoredItemInfo> newList = new List<MonitoredItemInfo>();
                foreach (SensorInfo info in infoList)
                {
                    newList.Add(new MonitoredItemInfo(info));
                }
                enclosureItem.ItemInfoList = newList;
            }

            List<bool> shutdown, nonFunctional, warning;
            // Each Verify returns one flag per reading, read below by the same index as infoList.
            sensor.Verify(item.name, infoList, "Is", "Shutdown", out shutdown);
            sensor.Verify(item.name, infoList, "Is", "NonFunctional", out nonFunctional);
            sensor.Verify(item.name, infoList, "Is", "Warning", out warning);

            for (int i = 0; i < infoList.Count; i++)
            {
                // After any rebuild above ItemInfoList matches infoList in length, so index i
                // matches.
                MonitoredItemInfo itemInfo = enclosureItem.ItemInfoList[i];
                itemInfo.CurrentValue = infoList[i].Value;

                if (sensor.GetSensorType() == ItemType.ITEM_POWERSUPPLY)
                {
                    // A power supply reads 1 when on; its profile holds no ranges to verify.
                    itemInfo.CurrentStatus = (itemInfo.CurrentValue == 1) ? EnclosureComponentStatus.ENCLOSURE_COMPONENT_NORMAL
                                                                          : EnclosureComponentStatus.ENCLOSURE_COMPONENT_CRITICAL;
                }
                else if (shutdown[i] || nonFunctional[i])
                {
                    // Shutdown and non-functional are checked before warning, so a reading that
                    // trips both is critical.
                    itemInfo.CurrentStatus = EnclosureComponentStatus.ENCLOSURE_COMPONENT_CRITICAL;
                }
                else if (warning[i])
                {
                    itemInfo.CurrentStatus = EnclosureComponentStatus.ENCLOSURE_COMPONENT_WARNING;
                }
                else
                {
                    itemInfo.CurrentStatus = EnclosureComponentStatus.ENCLOSURE_COMPONENT_NORMAL;
                }

                // Example with MinDelta 3 and last reported 40: a reading of 42 gives delta 2 and
                // reports only on a status change. A reading of 43 reports and becomes the new
                // base. Delta 0 never reports on value alone.
                int delta = Math.Abs(itemInfo.CurrentValue - itemInfo.LastReportedValue);
                if (itemInfo.CurrentStatus != itemInfo.LastReportedStatus
                    || (delta > 0 && delta >= sensor.GetMinDelta()))
                {
                    Log.Debug("{0} {1}: value {2} status {3}", item.name, itemInfo.Id, itemInfo.CurrentValue, itemInfo.CurrentStatus);
                    itemInfo.LastReportedStatus = itemInfo.CurrentStatus;
                    itemInfo.LastReportedValue = itemInfo.CurrentValue;
                    // Copied to a local so the null check and the call see the same subscriber
                    // list.
                    EventHandler<StatusChangeEventArg> statusChanged = SensorStatusChanged;
                    if (statusChanged != null)
                    {
                        // Handlers run on the monitor thread inside itemsLockObj. Calling
                        // ResetMonitorItemCount from a handler re-enters that lock on the same
                        // thread, which Monitor allows.
                        statusChanged(this, new StatusChangeEventArg(itemInfo.Name, itemInfo.Id, sensor.GetSensorType(),
                            itemInfo.CurrentValue, itemInfo.CurrentStatus, itemInfo.Model, itemInfo.SerialNumber, item.name));
                    }
                }
            }

            // Raised once per poll, after the status events, only when the list was rebuilt.
            if (listChanged)
            {
                EventHandler infoChanged = SensorInfoChanged;
                if (infoChanged != null)
                {
                    infoChanged(this, EventArgs.Empty);
                }
            }

            // Fan requests are recomputed on every successful poll, whether or not anything was
            // reported.
            CalculateFanSteps(item, sensor, infoList);
        }

        /// <summary>
        /// For each thermal step whose range holds one of the readings, asks the first fan of each kind
        /// what its action gives; the item keeps the highest.
        /// </summary>
        private void CalculateFanSteps(MonitoredItem item, ISensor sensor, List<SensorInfo> infoList)
        {
            if (item.thermalSteps == null || item.thermalSteps.Count == 0)
            {
                // An item with no steps returns before the reset below, so its fan requests stay
                // at their earlier values.
                return;
            }

            Fan systemFan = FirstFan(ItemType.SYSTEM_FAN);
            Fan cpuFan = FirstFan(ItemType.CPU_FAN);
            // Zero means no request; resetting lets a step that no longer matches stop raising the
            // speed.
            item.newSystemFanPWM = 0;
            item.newCpuFanPWM = 0;

            foreach (Step step in item.thermalSteps.Values)
            {
                List<bool> outcomeList;
                sensor.Verify(item.name, infoList, "Is", step.Range, out outcomeList);
                // A step applies when any one of the item's readings is within its range.
                if (!outcomeList.Contains(true))
                {
                    continue;
                }

                int newPWM;
                if (systemFan != null && !string.IsNullOrEmpty(step.SystemFan) && systemFan.CalculateNewValue(step.SystemFan, out newPWM))
                {
                    // Example: two matching steps giving 120 and 200 leave the item asking for
                    // 200.
                    item.newSystemFanPWM = Math.Max(item.newSystemFanPWM, newPWM);
                }
                if (cpuFan != null && !string.IsNullOrEmpty(step.CpuFan) && cpuFan.CalculateNewValue(step.CpuFan, out newPWM))
                {
                    item.newCpuFanPWM = Math.Max(item.newCpuFanPWM, newPWM);
                }
            }
        }

        private Fan FirstFan(ItemType type)
        {
            // Which fan is first follows the dictionary's enumeration order.
            foreach (KeyValuePair<string, EnclosureItem> kvp in physicalItems)
            {
                ItemType itemType;
                if (itemTypes.TryGetValue(kvp.Key, out itemType) && itemType == type && kvp.Value.Sensor is Fan)
                {
                    return (Fan)kvp.Value.Sensor;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets every fan to the highest speed asked for by any item, when that differs from what was
        /// last set.
        /// </summary>
        private void RunFanSteps()
        {
            int systemPWM = 0;
            int cpuPWM = 0;
            foreach (MonitoredItem item in monitoredItems)
            {
                // Example: items asking 100, 180 and 0 for the system fans give 180 for every
                // system fan.
                systemPWM = Math.Max(systemPWM, item.newSystemFanPWM);
                cpuPWM = Math.Max(cpuPWM, item.newCpuFanPWM);
            }

            foreach (KeyValuePair<string, EnclosureItem> kvp in physicalItems)
            {
                Fan fan = kvp.Value.Sensor as Fan;
                ItemType itemType;
                if (fan == null || !itemTypes.TryGetValue(kvp.Key, out itemType))
                {
                    continue;
                }

                // Every fan that is not a CPU_FAN gets the system value.
                int newPWM = (itemType == ItemType.CPU_FAN) ? cpuPWM : systemPWM;
                int lastPWM;
                // Zero means no item asked, so the fan is left alone; a value equal to the last
                // applied one is skipped.
                if (newPWM > 0 && (!appliedPWM.TryGetValue(kvp.Key, out lastPWM) || lastPWM != newPWM))
                {
                    if (fan.SetFanPWM(newPWM))
                    {
                        // Recorded only when SetFanPWM succeeds, so a failed set is tried again
                        // after a later round that polls.
                        appliedPWM[kvp.Key] = newPWM;
                    }
                }
            }
        }
    }
}
