/*
 * Tests the enclosure sensors, monitor and LEDs against a hardware folder named by
 * SENTINEL_HW_DIR, whose readings.ini holds every value the sensors read. NewHardware makes a
 * fresh folder, points the variable at it and has SetReadings write the normal baseline merged
 * with the test's overrides. Tests call SetReadings again to change readings while the monitor
 * runs. WithMonitor feeds the shared monitor's status events into a blocking queue, which WaitFor
 * drains until one matches. WaitForState polls the folder for values the code writes back, such as
 * fan speeds, and both waits give up after TIMEOUT_MS.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WDEnclosure;
using WDSystemConfig;
using Xunit;

namespace Sentinel.Tests
{
    public class EnclosureTests
    {
        /// <summary>
        /// Upper bound in milliseconds for WaitFor and WaitForState; once it passes, WaitFor throws
        /// TimeoutException and WaitForState fails its closing assertion.
        /// </summary>
        private const int TIMEOUT_MS = 15000;

        /// <summary>
        /// A fresh hardware folder with every reading the enclosure polls, normal unless overridden.
        /// </summary>
        private static string NewHardware(params string[] overrides)
        {
            // A random folder name keeps each test's readings apart from other tests and earlier
            // runs.
            string dir = Path.Combine(Path.GetTempPath(), "sentinel-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // The variable is process-wide and is set before SetReadings runs, because SetReadings
            // finds readings.ini through it.
            Environment.SetEnvironmentVariable("SENTINEL_HW_DIR", dir);
            SetReadings(overrides);
            return dir;
        }

        private static void SetReadings(params string[] overrides)
        {
            // Baseline for every key the sensors read; these are the values the first test expects
            // back where it does not override them, e.g. CPU 48, chipset 42, HDD 38.
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "cpu.count", "1" }, { "cpu.0", "48" }, { "cpu.0.critical", "0" },
                { "temperature.Relative.0", "42" }, { "temperature.HDD.0", "38" },
                { "fan.FAN_TYPE_CPU.0", "2400" }, { "fan.FAN_TYPE_SYSTEM.0", "1800" },
                { "powersupply.POWER_SUPPLY_1", "1" }, { "powersupply.POWER_SUPPLY_2", "1" },
            };
            // Four LM87 channels and four memory channels, indices 0 to 3, all at baseline values.
            for (int i = 0; i < 4; i++)
            {
                values["temperature.LM87." + i] = "35";
                values["temperature.HWWDRC_THERMAL_MEMORY." + i] = "40";
            }
            // Each override has the form key=value and replaces a baseline entry or adds a new
            // key, e.g. "fan.FAN_TYPE_SYSTEM.1=900" adds a second system fan; a string with no '='
            // throws IndexOutOfRangeException.
            foreach (string line in overrides)
            {
                values[line.Split('=')[0]] = line.Split('=')[1];
            }

            // Replaced in one step, so the monitor never reads a half-written file.
            string path = Path.Combine(Environment.GetEnvironmentVariable("SENTINEL_HW_DIR"), "readings.ini");
            // File.Replace needs an existing destination, so the first write for a folder moves
            // the new file into place instead.
            File.WriteAllLines(path + ".new", values.Select(kv => kv.Key + "=" + kv.Value));
            if (File.Exists(path))
                File.Replace(path + ".new", path, null);
            else
                File.Move(path + ".new", path);
        }

        /// <summary>
        /// Runs the monitor from freshly built sensors, collecting its status events.
        /// </summary>
        private static void WithMonitor(Action<BlockingCollection<StatusChangeEventArg>> body)
        {
            // Events may be raised on a thread other than the test's; the blocking queue is
            // thread-safe and keeps their arrival order.
            BlockingCollection<StatusChangeEventArg> events = new BlockingCollection<StatusChangeEventArg>();
            EventHandler<StatusChangeEventArg> handler = (s, e) => events.Add(e);
            // The monitor is a shared instance, so the handler is detached in finally and does not
            // keep feeding this queue after the test ends.
            EnclosureMonitor monitor = EnclosureMonitor.GetInstance();
            // Items are loaded before subscribing and starting, so the sensors are built while the
            // hardware folder just set up is in place.
            monitor.LoadMonitoredItems();
            // Subscribed before OnStart so events from the first readings are not missed.
            monitor.SensorStatusChanged += handler;
            monitor.OnStart();
            try
            {
                body(events);
            }
            finally
            {
                // Runs even when body throws, so a failed test does not leave the shared monitor
                // polling into the next test.
                monitor.OnStop();
                monitor.SensorStatusChanged -= handler;
            }
        }

        /// <summary>
        /// Takes events in arrival order and discards those that do not match, so a skipped event
        /// is gone for later calls.
        /// </summary>
        private static StatusChangeEventArg WaitFor(BlockingCollection<StatusChangeEventArg> events, Func<StatusChangeEventArg, bool> match)
        {
            StatusChangeEventArg e;
            DateTime end = DateTime.Now.AddMilliseconds(TIMEOUT_MS);
            // The timeout covers the whole wait: each TryTake waits only for the time left,
            // clamped at zero, and its false return ends the loop.
            while (events.TryTake(out e, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                if (match(e))
                    return e;
            }
            throw new TimeoutException("no matching status event");
        }

        /// <summary>
        /// Polls every 100 ms until key holds value or the timeout passes, then asserts on a fresh
        /// read, so a timeout fails with the expected and actual values.
        /// </summary>
        private static void WaitForState(string dir, string key, string value)
        {
            DateTime end = DateTime.Now.AddMilliseconds(TIMEOUT_MS);
            while (TestSupport.HwState(dir, key) != value && DateTime.Now < end)
                Thread.Sleep(100);
            Assert.Equal(value, TestSupport.HwState(dir, key));
        }

        [Fact]
        public void EachSensorGivesItsReadingAndStatusFromTheHardware()
        {
            // LM87 channel 2 at 50 must give a System warning, while a system fan at 200 rpm and
            // supply 2 at 0 must give critical statuses; the other sensors stay at baseline.
            NewHardware("temperature.LM87.2=50", "temperature.HWWDRC_THERMAL_MEMORY.1=43", "fan.FAN_TYPE_SYSTEM.0=200",
                        "powersupply.POWER_SUPPLY_2=0");
            var expected = new Dictionary<string, Tuple<ItemType, int, EnclosureComponentStatus>>
            {
                { "CPU/0", Tuple.Create(ItemType.TYPE_CPU, 48, EnclosureComponentStatus.ENCLOSURE_COMPONENT_NORMAL) },
                { "Chipset/0", Tuple.Create(ItemType.TYPE_CHIPSET, 42, EnclosureComponentStatus.ENCLOSURE_COMPONENT_NORMAL) },
                { "System/0", Tuple.Create(ItemType.ITEM_SYS, 50, EnclosureComponentStatus.ENCLOSURE_COMPONENT_WARNING) },
                { "Memory/0", Tuple.Create(ItemType.TemperatureMemory, 43, EnclosureComponentStatus.ENCLOSURE_COMPONENT_NORMAL) },
                { "RAID/0", Tuple.Create(ItemType.ITEM_RAID, 38, EnclosureComponentStatus.ENCLOSURE_COMPONENT_NORMAL) },
                { "CPU Fan/0", Tuple.Create(ItemType.CPU_FAN, 2400, EnclosureComponentStatus.ENCLOSURE_COMPONENT_NORMAL) },
                { "System Fan/0", Tuple.Create(ItemType.SYSTEM_FAN, 200, EnclosureComponentStatus.ENCLOSURE_COMPONENT_CRITICAL) },
                { "Power Supply/1", Tuple.Create(ItemType.PowerSupply, 1, EnclosureComponentStatus.ENCLOSURE_COMPONENT_NORMAL) },
                { "Power Supply/2", Tuple.Create(ItemType.PowerSupply, 0, EnclosureComponentStatus.ENCLOSURE_COMPONENT_CRITICAL) },
            };

            Dictionary<string, StatusChangeEventArg> seen = new Dictionary<string, StatusChangeEventArg>();
            WithMonitor(events =>
            {
                // Collects events until every expected key has appeared; a later event for the
                // same key overwrites the earlier one, so the last reported status is the one
                // compared.
                while (!expected.Keys.All(seen.ContainsKey))
                {
                    StatusChangeEventArg e = WaitFor(events, x => true);
                    seen[e.data + "/" + e.id] = e;
                }
            });

            foreach (var kv in expected)
            {
                Assert.Equal(kv.Value, Tuple.Create(seen[kv.Key].type, seen[kv.Key].value, seen[kv.Key].status));
            }
        }

        [Fact]
        public void MonitorReportsAWarningWhenATemperaturePassesItsRangeAndBackWhenItFalls()
        {
            // CPU 0 at 75 must come back as a warning; events from other sensors are skipped while
            // waiting.
            NewHardware("cpu.0=75");
            WithMonitor(events =>
            {
                WaitFor(events, e => e.data == "CPU" && e.value == 75 && e.status == EnclosureComponentStatus.ENCLOSURE_COMPONENT_WARNING);
                // The readings change while the monitor runs, and the monitor must report the
                // return to normal without restarting.
                SetReadings("cpu.0=50");
                WaitFor(events, e => e.data == "CPU" && e.value == 50 && e.status == EnclosureComponentStatus.ENCLOSURE_COMPONENT_NORMAL);
            });
        }

        [Fact]
        public void FanSpeedFollowsTheThermalStep()
        {
            // Relative.0 is the chipset reading (42 in the baseline), and 70 puts it in the
            // chipset's Warning step.
            string dir = NewHardware("temperature.Relative.0=70");
            WithMonitor(events =>
            {
                // The chipset's Warning step asks both fans for "High" (70), its Normal step for "Normal" (40).
                WaitForState(dir, "fan.FAN_TYPE_CPU.0", "70");
                WaitForState(dir, "fan.FAN_TYPE_SYSTEM.0", "70");
                // Back to the baseline 42, in the Normal step.
                SetReadings("temperature.Relative.0=42");
                WaitForState(dir, "fan.FAN_TYPE_CPU.0", "40");
                WaitForState(dir, "fan.FAN_TYPE_SYSTEM.0", "40");
            });
        }

        [Fact]
        public void FansReadTheirOwnIndexAndRunWithoutAProfileAndAnUnreadableSupplyIsLeftOut()
        {
            NewHardware("fan.FAN_TYPE_SYSTEM.1=900", "powersupply.POWER_SUPPLY_2=unreadable");
            int rpm;
            // Index 1 must read fan.FAN_TYPE_SYSTEM.1 (900) rather than index 0's baseline 1800.
            Assert.True(new SystemFan("System Fan", 1, "SystemFanProfile").GetValue(new SensorInfo(), out rpm));
            Assert.Equal(900, rpm);

            // Without a profile a fan keeps the default limits and knows no throttle action.
            SystemFan plain = new SystemFan("System Fan", 0, "");
            Assert.True(plain.GetValue(new SensorInfo(), out rpm));
            Assert.Equal(1800, rpm);
            Assert.False(plain.SetValue("High"));

            // A supply whose status cannot be read is not reported as off.
            List<SensorInfo> supplies;
            // Supply 2's value is not a number, so only supply 1 comes back while GetValues still
            // returns true.
            Assert.True(new PowerSupply("Power Supply", "PowerSupplyProfile").GetValues(out supplies));
            Assert.Equal(new[] { 1 }, supplies.Select(x => x.Id));
        }

        [Fact]
        public void DriveAndSystemLedsReachTheHardware()
        {
            string dir = NewHardware();
            // Works on the hardware folder directly; the monitor is not started here.
            LED led = LED.GetInstance();

            Assert.True(led.SetDriveLed(2, LedState.LED_STATE_SECONDARY));
            Assert.True(led.SetSystemLed(LedState.LED_STATE_PRIMARY_BLINK));

            // Secondary on drive 2 must show amber on and blue off; primary blink on the system
            // LED sets the blue blink key while the steady blue key stays off.
            Assert.Equal("on", TestSupport.HwState(dir, "led.LED_TYPE_DRIVE.2.LED_COLOR_AMBER"));
            Assert.Equal("off", TestSupport.HwState(dir, "led.LED_TYPE_DRIVE.2.LED_COLOR_BLUE"));
            Assert.Equal("on", TestSupport.HwState(dir, "blink.LED_TYPE_SYSTEM.0.LED_COLOR_BLUE"));
            Assert.Equal("off", TestSupport.HwState(dir, "led.LED_TYPE_SYSTEM.0.LED_COLOR_BLUE"));
        }
    }
}
