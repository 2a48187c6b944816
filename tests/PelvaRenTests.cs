/*
 * Runs the storage, network, sound and LED monitors inside the test process through a host object
 * and checks the alerts, store records and hardware files they produce. The constructor saves both
 * environment variables and points them at a fresh temp folder. It then sets the alert-file
 * registry paths, resets and loads the alert strings, writes one SATA controller entry and only
 * then starts the monitors. Dispose stops the monitors and restores the variables. Tests change
 * the WMI store with the WMI tool and either wait for a monitor to react by itself or call its
 * non-public timer method through reflection with Call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PelvaRen;
using VelteDor;
using Xunit;

namespace Sentinel.Tests
{
    /// <summary>
    /// 005's monitors as its host starts them, on a freshly seeded WMI store and device folder; the
    /// changes come from WmiTool, and a monitor's own timer method is called where the timer would
    /// take minutes.
    /// </summary>
    public class PelvaRenTests : IDisposable
    {
        private const string NS = "root\\WD_Technologies";
        /// <summary>
        /// Field initializers run before the constructor body, so the host exists early, but its
        /// monitors start only at the end of the constructor, once the store and registry are set
        /// up.
        /// </summary>
        private readonly PelvaRenHost host = new PelvaRenHost();
        private readonly string hwDir;
        /// <summary>
        /// Read before the constructor body overwrites them, so Dispose can put back whatever an
        /// earlier test or the runner had set.
        /// </summary>
        private readonly string oldStore = Environment.GetEnvironmentVariable("SENTINEL_WMI_STORE");
        private readonly string oldHwDir = Environment.GetEnvironmentVariable("SENTINEL_HW_DIR");

        public PelvaRenTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sentinel-tests", "pelvaren-" + Path.GetRandomFileName());
            hwDir = Path.Combine(dir, "hw");
            Environment.SetEnvironmentVariable("SENTINEL_WMI_STORE", Path.Combine(dir, "wmi"));
            Environment.SetEnvironmentVariable("SENTINEL_HW_DIR", hwDir);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            WDSoftwareServicesLib.Registry.SetString("DALMEVIA System Config", "AlertDefinitionFilePath", Path.Combine(bin, "AlertDefinitions.xml"));
            WDSoftwareServicesLib.Registry.SetString("DALMEVIA System Config", "AlertStringFilePath", Path.Combine(bin, "AlertStrings.xml"));
            // The registry paths are written first, then the alert files are reset and the strings
            // loaded from those paths.
            TestSupport.AlertFiles.Reset();
            AlertHelper.InitializeAlertStrings();
            // The machine's SATA controller, as scripts/setup-registry.sh writes it.
            using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("System\\CurrentControlSet\\Services\\storahci\\Enum"))
            {
                // Written before StartMonitors so that a monitor reading the controller at start
                // finds this entry.
                k.SetValue("0", "PCI\\VEN_1B4B&DEV_9235&SUBSYS_92351B4B&REV_11\\3&11583659&0&E0");
            }
            // Started last, so the monitors see this test's store, hardware folder and registry
            // values from the start.
            host.StartMonitors();
        }

        /// <summary>Stops the monitors and leaves the store, device folder and alert files to the next test.</summary>
        public void Dispose()
        {
            // Monitors stop before the variables are restored, so none of them runs against the
            // previous values.
            host.StopMonitors();
            Environment.SetEnvironmentVariable("SENTINEL_WMI_STORE", oldStore);
            Environment.SetEnvironmentVariable("SENTINEL_HW_DIR", oldHwDir);
            TestSupport.AlertFiles.Reset();
        }

        /// <summary>A reference property argument of WmiTool, e.g. PhysicalDisk=...NORVENOR_PhysicalDisk.ObjectId='{PD-0}'.</summary>
        private static string Ref(string prop, string cls, string id)
        {
            // Ref("PhysicalDisk", "PhysicalDisk", "{PD-5}") gives
            // "PhysicalDisk=\\.\root\WD_Technologies:NORVENOR_PhysicalDisk.ObjectId='{PD-5}'" with
            // the outer quotes, which keep the path as one command-line argument.
            return "\"" + prop + "=\\\\.\\" + NS + ":NORVENOR_" + cls + ".ObjectId='" + id + "'\"";
        }

        /// <summary>Calls a monitor's own (non-public) method, as its timer or event would.</summary>
        private void Call(string monitor, string method, params object[] args)
        {
            // The monitor is looked up in the host by name, then the first non-public instance
            // method with that name and argument count is taken. Overloads with the same count are
            // not told apart, a missing method makes First throw InvalidOperationException, and a
            // method that throws surfaces as TargetInvocationException.
            object m = host.GetMonitor(monitor);
            m.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .First(mi => mi.Name == method && mi.GetParameters().Length == args.Length).Invoke(m, args);
        }

        private static PhysicalDiskCimElement Disk(string id)
        {
            // A new collection is loaded on every call, so each poll reads the store again.
            NORVENOR_PhysicalDisk disks = new NORVENOR_PhysicalDisk();
            disks.Load();
            return (PhysicalDiskCimElement)disks.GetByKey(id);
        }

        [Fact]
        public void StorageStatusMonitorRaisesAndClearsTheDriveFailedAlert()
        {
            // PD-1 is marked failed in the store, and the storage status monitor must raise the
            // alert by itself, so the test only waits.
            TestSupport.Wmi("set " + NS + " NORVENOR_PhysicalDisk ObjectId={PD-1} HealthStatus=2 OperationalStatus=3,6");
            Assert.True(TestSupport.WaitFor(() => NORVENOR_Alert.GetAlert("WDDriveFailedAlert") != null));
            AlertCimElement alert = NORVENOR_Alert.GetAlert("WDDriveFailedAlert");
            Assert.Equal("StorageStatusMonitor", alert.Source);
            Assert.Equal("Drive failed", alert.Caption);
            // The message names the failed drive by its serial number in the seeded store.
            Assert.Contains("WD-WCC0000002", alert.Message);
            Assert.Equal(AlertCimElement.AlertSeverityType.Error, alert.Severity);

            // Restoring the healthy values clears the alert with no further call.
            TestSupport.Wmi("set " + NS + " NORVENOR_PhysicalDisk ObjectId={PD-1} HealthStatus=0 OperationalStatus=2");
            Assert.True(TestSupport.WaitFor(() => NORVENOR_Alert.GetAlert("WDDriveFailedAlert") == null));
        }

        [Fact]
        public void StorageStatusMonitorRaisesVolumeAlertsFromTheVirtualDiskState()
        {
            // The data volume turns degraded and the boot volume gets the status that leads to the
            // boot rebuild alert, both at once.
            TestSupport.Wmi("set " + NS + " NORVENOR_VirtualDisk ObjectId={VD-DATA} OperationalStatus=3");
            TestSupport.Wmi("set " + NS + " NORVENOR_VirtualDisk ObjectId={VD-BOOT} OperatingStatus=36866");
            Assert.True(TestSupport.WaitFor(() => NORVENOR_Alert.GetAlert("WDBootVolumeRebuildAlert") != null && NORVENOR_Alert.GetAlert("WDVolumeDegradedAlert") != null));
            Assert.Contains("Volume Data", NORVENOR_Alert.GetAlert("WDVolumeDegradedAlert").Message);
            // The null checks show that alerts are tied to each volume: the boot volume gets no
            // degraded alert and the data volume no rebuild alert.
            Assert.Null(NORVENOR_Alert.GetAlert("WDBootVolumeDegradedAlert"));
            Assert.Null(NORVENOR_Alert.GetAlert("WDVolumeRebuildAlert"));

            TestSupport.Wmi("set " + NS + " NORVENOR_VirtualDisk ObjectId={VD-DATA} OperationalStatus=2");
            Assert.True(TestSupport.WaitFor(() => NORVENOR_Alert.GetAlert("WDVolumeDegradedAlert") == null));
        }

        [Fact]
        public void StorageStatusMonitorDisablesABlacklistedDrive()
        {
            // After PD-2's Category changes, its RequestedState turns Disabled and the blacklist
            // alert follows; PD-1 stays Enabled, so only the flagged drive is touched.
            TestSupport.Wmi("set " + NS + " NORVENOR_PhysicalDisk ObjectId={PD-2} Category=3");
            Assert.True(TestSupport.WaitFor(() => Disk("{PD-2}").RequestedState == PhysicalDiskCimElement.RequestedStateEnum.Disabled));
            Assert.True(TestSupport.WaitFor(() => NORVENOR_Alert.GetAlert("WDBlacklistedDriveAlert") != null));
            Assert.Equal(PhysicalDiskCimElement.RequestedStateEnum.Enabled, Disk("{PD-1}").RequestedState);
        }

        [Fact]
        public void DriveSMARTMonitorRaisesOverTemperatureAndImminentFailure()
        {
            TestSupport.Wmi("set " + NS + " NORVENOR_PhysicalDisk ObjectId={PD-0} Temperature=49");
            // The object cast makes null a single argument; without it null would be taken as the
            // params array itself, and args.Length in Call would throw NullReferenceException.
            Call("DriveSMARTMonitor", "CheckAllAlerts", (object)null);
            // 49 is below the Warning range, so there is no over-temperature alert yet.
            Assert.Null(NORVENOR_Alert.GetAlert("WDDriveOverTempAlert"));

            // The profile's Warning range starts at 50 (stubs/WDSystemConfig/systemconfig.xml).
            TestSupport.Wmi("set " + NS + " NORVENOR_PhysicalDisk ObjectId={PD-0} Temperature=50 OperationalStatus=2,5");
            // A single check must raise both the over-temperature alert and, from the added
            // OperationalStatus value, the imminent-failure alert.
            Call("DriveSMARTMonitor", "CheckAllAlerts", (object)null);
            AlertCimElement hot = NORVENOR_Alert.GetAlert("WDDriveOverTempAlert");
            Assert.Equal("DriveSMARTMonitor", hot.Source);
            Assert.Contains("WD-WCC0000001", hot.Message);
            Assert.Equal("DriveSMARTMonitor", NORVENOR_Alert.GetAlert("WDDriveImminentFailureAlert").Source);
        }

        [Fact]
        public void DriveCategoryMonitorRaisesAndClearsTheCategoryAlerts()
        {
            // One check with this category and no consent to use raises the unsupported-drive
            // alert and disables PD-3.
            TestSupport.Wmi("set " + NS + " NORVENOR_PhysicalDisk ObjectId={PD-3} Category=4 ConsentToUse=false");
            Call("DriveCategoryMonitor", "CheckAllAlerts", (object)null);
            Assert.Equal("DriveCategoryMonitor", NORVENOR_Alert.GetAlert("WDUnsupportedDriveAlert").Source);
            Assert.Equal(PhysicalDiskCimElement.RequestedStateEnum.Disabled, Disk("{PD-3}").RequestedState);

            // Moving PD-3 to another category must clear the unsupported alert and raise the
            // supported one on the next check.
            TestSupport.Wmi("set " + NS + " NORVENOR_PhysicalDisk ObjectId={PD-3} Category=2");
            Call("DriveCategoryMonitor", "CheckAllAlerts", (object)null);
            Assert.Null(NORVENOR_Alert.GetAlert("WDUnsupportedDriveAlert"));
            Assert.NotNull(NORVENOR_Alert.GetAlert("WDSupportedDriveAlert"));
        }

        /// <summary>
        /// The boot mirror (RAID1 on the seed's boot controller, model 0x9230) loses its drive PD-5,
        /// whose port then holds a spare of the given size.
        /// </summary>
        private void DegradeBootMirror(string spareSize)
        {
            // Only the PD-5 membership link is removed; the disk record stays, so it can be
            // offered as the spare once its size is set.
            TestSupport.Wmi("delete " + NS + " NORVENOR_VirtualDiskToPhysicalDisk " + Ref("PhysicalDisk", "PhysicalDisk", "{PD-5}"));
            TestSupport.Wmi("set " + NS + " NORVENOR_PhysicalDisk ObjectId={PD-5} Size=" + spareSize);
            TestSupport.Wmi("set " + NS + " NORVENOR_VirtualDisk ObjectId={VD-BOOT} OperatingStatus=36872 OperationalStatus=3");
        }

        [Fact]
        public void StorageAutoRAIDMonitorRebuildsTheBootMirrorOntoAFittingSpare()
        {
            DegradeBootMirror("500000000000");
            // The auto-RAID check is invoked directly instead of waiting for its timer.
            Call("StorageAutoRAIDMonitor", "CheckAutoRAIDBoot", (object)null);

            NORVENOR_VirtualDisk vds = new NORVENOR_VirtualDisk();
            vds.Load();
            // With a 500000000000 spare the mirror is rebuilt to OK, the data volume still exists,
            // and no size alert is raised.
            Assert.Equal(VirtualDiskCimElement.OperationalStatusEnum.OK, ((VirtualDiskCimElement)vds.GetByKey("{VD-BOOT}")).OperationalStatus[0]);
            Assert.NotNull(vds.GetByKey("{VD-DATA}"));
            Assert.Null(NORVENOR_Alert.GetAlert("WDBootDrive1SizeFailureAlert"));
        }

        [Fact]
        public void StorageAutoRAIDMonitorRaisesTheSizeAlertForATooSmallSpare()
        {
            // A 250000000000 spare is too small: the size alert names the spare's serial and the
            // mirror stays Degraded.
            DegradeBootMirror("250000000000");
            Call("StorageAutoRAIDMonitor", "CheckAutoRAIDBoot", (object)null);

            Assert.Contains("WD-WCC0000006", NORVENOR_Alert.GetAlert("WDBootDrive1SizeFailureAlert").Message);
            NORVENOR_VirtualDisk vds = new NORVENOR_VirtualDisk();
            vds.Load();
            Assert.Equal(VirtualDiskCimElement.OperationalStatusEnum.Degraded, ((VirtualDiskCimElement)vds.GetByKey("{VD-BOOT}")).OperationalStatus[0]);
        }

        [Fact]
        public void NetworkCategoryMonitorRaisesAndClearsTheLinkAlert()
        {
            // Each change pairs the adapter's connection status with the matching media event for
            // the same port.
            TestSupport.Wmi("set root\\cimv2 Win32_NetworkAdapter DeviceID=2 NetConnectionStatus=7");
            TestSupport.Wmi("event root\\wmi MSNdis_StatusMediaDisconnect InstanceName=Ethernet2");
            Assert.True(TestSupport.WaitFor(() => NORVENOR_Alert.GetAlert("WDEthernetLinkDisconnectedAlert") != null));
            // The message is compared exactly, including the port name and the closing full stop.
            Assert.Equal("The network link is down on these ports: Ethernet port 2.", NORVENOR_Alert.GetAlert("WDEthernetLinkDisconnectedAlert").Message);

            TestSupport.Wmi("set root\\cimv2 Win32_NetworkAdapter DeviceID=2 NetConnectionStatus=2");
            TestSupport.Wmi("event root\\wmi MSNdis_StatusMediaConnect InstanceName=Ethernet2");
            Assert.True(TestSupport.WaitFor(() => NORVENOR_Alert.GetAlert("WDEthernetLinkDisconnectedAlert") == null));
        }

        [Fact]
        public void AudibleAlertMonitorBeepsWhileAnUnresolvedCriticalAlertExists()
        {
            WDSoftwareServicesLib.Registry.SetBool("AudibleAlert", "CriticalAudibleAlarmEnabled", true);
            // A missing beep.count counts as zero.
            Func<int> beeps = () => int.Parse(TestSupport.HwState(hwDir, "beep.count") ?? "0");

            NORVENOR_Alert.RaiseAlert("WDCPUFanFailedAlert", source: "tests");
            // At least two beeps show the alarm repeats while the alert stays unresolved.
            Assert.True(TestSupport.WaitFor(() => beeps() >= 2));
            Assert.True(NORVENOR_Alert.SetResolutionState("WDCPUFanFailedAlert", AlertCimElement.AlertResolutionType.Ignored));
            // Beeping has stopped once the count stays the same across 1.5 seconds; the check
            // repeats until that holds.
            Assert.True(TestSupport.WaitFor(() => { int n = beeps(); Thread.Sleep(1500); return beeps() == n; }));

            NORVENOR_Alert.RaiseAlert("WDPowerSupplyFailedAlert", source: "tests");
            // The count is taken after the raise, so the wait needs two new beeps caused by the
            // second alert.
            int before = beeps();
            Assert.True(TestSupport.WaitFor(() => beeps() >= before + 2));
            // Turning the switch off must stop the beeping even though the power-supply alert is
            // still unresolved.
            WDSoftwareServicesLib.Registry.SetBool("AudibleAlert", "CriticalAudibleAlarmEnabled", false);
            Assert.True(TestSupport.WaitFor(() => { int n = beeps(); Thread.Sleep(1500); return beeps() == n; }));
        }

        [Fact]
        public void LEDManagerTurnsAFailedDrivesLightAmberAndBack()
        {
            // The LED index comes from the data drive port through Common instead of being assumed
            // equal to the port.
            string led = "led.LED_TYPE_DRIVE." + Common.GetLEDPortFromDataDrivePort(1);
            // Waiting for the healthy blue state first makes sure the later amber state is a
            // change and not the start-up setting.
            Assert.True(TestSupport.WaitFor(() => TestSupport.HwState(hwDir, led + ".LED_COLOR_BLUE") == "on"));

            TestSupport.Wmi("set " + NS + " NORVENOR_PhysicalDisk ObjectId={PD-1} HealthStatus=2 OperationalStatus=6");
            Assert.True(TestSupport.WaitFor(() => TestSupport.HwState(hwDir, led + ".LED_COLOR_AMBER") == "on" && TestSupport.HwState(hwDir, led + ".LED_COLOR_BLUE") == "off"));

            TestSupport.Wmi("set " + NS + " NORVENOR_PhysicalDisk ObjectId={PD-1} HealthStatus=0 OperationalStatus=2");
            Assert.True(TestSupport.WaitFor(() => TestSupport.HwState(hwDir, led + ".LED_COLOR_AMBER") == "off" && TestSupport.HwState(hwDir, led + ".LED_COLOR_BLUE") == "on"));
        }

        [Fact]
        public void DrivePresenceMonitorRescansTheAdaptersAtStartAndAfterABayChange()
        {
            string rescans = Path.Combine(hwDir, "rescans");
            Func<int> count = () => File.Exists(rescans) ? File.ReadAllLines(rescans).Length : 0;
            // Start-up alone must cause exactly one rescan, and its first line records where the
            // rescan went.
            Assert.True(TestSupport.WaitFor(() => count() == 1));
            Assert.Equal("\\\\.\\SCSI0: 0x4101c", File.ReadAllLines(rescans)[0]);

            // An empty baychange file reports a bay change, after which a second rescan line must
            // appear.
            File.WriteAllText(Path.Combine(hwDir, "baychange"), "");
            Assert.True(TestSupport.WaitFor(() => count() == 2, 30));
        }
    }
}
