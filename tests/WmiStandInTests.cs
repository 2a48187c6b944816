/*
 * Tests the alert, storage and event classes against a System.Management store that each test
 * seeds for itself. The constructor points the store at a fresh temporary path and registers an
 * alert definitions file before any test runs. The alert test raises, reads, updates and removes
 * alerts, and the storage test loads disk lists and follows associations between them. The event
 * test starts a listener and waits on a blocking queue for its callbacks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using VelteDor;
using Xunit;

namespace Sentinel.Tests
{
    /// <summary>
    /// 002's alert, storage and event classes on the WMI stand-in (stubs/System.Management), each
    /// test on a freshly seeded store.
    /// </summary>
    public class WmiStandInTests
    {
        public WmiStandInTests()
        {
            // xUnit builds a new instance for each test, so every test gets its own random store
            // name and none sees another's alerts.
            string store = Path.Combine(Path.GetTempPath(), "sentinel-tests", "wmi-" + Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("SENTINEL_WMI_STORE", store);
            // With one argument, Path.Combine returns it unchanged, so the definitions file sits
            // beside the store path, for example "wmi-abc.xyz-defs.xml".
            string defs = Path.Combine(store + "-defs.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(defs));
            File.WriteAllText(defs, "<AlertDefinitionList><AlertDefinitions><AlertDefinition><AlertID>WDDriveFailedAlert</AlertID>" +
                "<Severity>Error</Severity><SendEmail>RequiredPending</SendEmail></AlertDefinition></AlertDefinitions></AlertDefinitionList>");
            // Raised alerts take their severity and email state from this definitions file, which
            // is why the alert test expects Error and RequiredPending.
            WDSoftwareServicesLib.Registry.SetString("DALMEVIA System Config", "AlertDefinitionFilePath", defs);
        }

        /// <summary>
        /// Raises the one alert ID defined in the constructor, with category 3 and data {1, 2}, and
        /// returns the raise result, which the tests expect to be 0.
        /// </summary>
        private static uint Raise(string message)
        {
            return NORVENOR_Alert.RaiseAlert("WDDriveFailedAlert", "Drive failed", message, new byte[] { 1, 2 }, "tests", 3);
        }

        [Fact]
        public void AlertIsRaisedReadResolvedAndRemoved()
        {
            Assert.Equal(0u, Raise("bay 2"));
            AlertCimElement alert = NORVENOR_Alert.GetAlert("WDDriveFailedAlert");
            Assert.Equal(AlertCimElement.AlertSeverityType.Error, alert.Severity);
            Assert.Equal(AlertCimElement.AlertEmailNotificationType.RequiredPending, alert.EmailNotificationState);
            Assert.Equal(AlertCimElement.AlertResolutionType.Unresolved, alert.ResolutionState);
            Assert.Equal((ushort)3, alert.CategoryNumber);
            Assert.Equal(new byte[] { 1, 2 }, alert.Data);
            Assert.True(DateTime.Now - alert.TimeGenerated < TimeSpan.FromMinutes(1));

            // Raising the same ID again replaces the stored alert rather than adding one, so the
            // reloaded list holds one entry with the newer message.
            Assert.Equal(0u, Raise("bay 3"));
            NORVENOR_Alert list = NORVENOR_Alert.GetInstance();
            Assert.True(list.Load(true));
            Assert.Equal("bay 3", ((AlertCimElement)list.GetByKey("WDDriveFailedAlert")).Message);
            Assert.Single(list);

            // The change is made through the earlier object, and a fresh GetAlert then shows it,
            // so updates reach the store.
            Assert.True(alert.SetResolutionState(AlertCimElement.AlertResolutionType.Ignored));
            Assert.Equal(AlertCimElement.AlertResolutionType.Ignored, NORVENOR_Alert.GetAlert("WDDriveFailedAlert").ResolutionState);
            Assert.True(NORVENOR_Alert.SetEmailNotificationState("WDDriveFailedAlert", AlertCimElement.AlertEmailNotificationType.RequiredSent));
            Assert.Equal(AlertCimElement.AlertEmailNotificationType.RequiredSent, NORVENOR_Alert.GetAlert("WDDriveFailedAlert").EmailNotificationState);

            Assert.Equal((uint)ErrorCode.ERROR_SUCCESS, NORVENOR_Alert.RemoveAlert("WDDriveFailedAlert"));
            Assert.Null(NORVENOR_Alert.GetAlert("WDDriveFailedAlert"));
            // Once the alert is gone, a second removal reports ERROR_NOT_FOUND and updating its
            // state returns false.
            Assert.Equal((uint)ErrorCode.ERROR_NOT_FOUND, NORVENOR_Alert.RemoveAlert("WDDriveFailedAlert"));
            Assert.False(NORVENOR_Alert.SetResolutionState("WDDriveFailedAlert", AlertCimElement.AlertResolutionType.Deleted));

            // The alert is raised again so RemoveAllAlerts has something to clear.
            Raise("again");
            Assert.True(NORVENOR_Alert.RemoveAllAlerts());
            Assert.True(list.Load(true));
            Assert.Empty(list);
        }

        [Fact]
        public void StorageListsLoadTheSeedAndAssociationsGiveTheOtherListsElements()
        {
            NORVENOR_PhysicalDisk disks = NORVENOR_PhysicalDisk.GetInstance();
            Assert.True(disks.Load(true));
            // The seeded store holds six physical disks; {PD-0} is a data disk in DataPool and
            // {PD-4} is a boot disk.
            Assert.Equal(6, disks.Count);
            PhysicalDiskCimElement data = (PhysicalDiskCimElement)disks.GetByKey("{PD-0}");
            PhysicalDiskCimElement boot = (PhysicalDiskCimElement)disks.GetByKey("{PD-4}");
            Assert.True(data.IsData);
            Assert.Equal(new[] { PhysicalDiskCimElement.OperationalStatusEnum.OK }, data.OperationalStatus);
            Assert.Equal("DataPool", data.StoragePool);
            Assert.False(data.BootFromDisk);
            Assert.True(boot.BootFromDisk);
            Assert.True(data.SupportsJBOD);

            NORVENOR_VirtualDiskToPhysicalDisk vdToPd = NORVENOR_VirtualDiskToPhysicalDisk.GetInstance();
            Assert.True(vdToPd.Load(true));
            // The keys are sorted because the association does not return them in a fixed order.
            Assert.Equal(new[] { "{PD-4}", "{PD-5}" }, vdToPd.GetSecondary("{VD-BOOT}").Select(e => ((PhysicalDiskCimElement)e).ObjectId).OrderBy(s => s));
            VirtualDiskCimElement vd = (VirtualDiskCimElement)vdToPd.GetPrimary("{PD-0}").Single();
            Assert.Equal("{VD-DATA}", vd.ObjectId);
            // The association hands back the same element object that the virtual disk list holds,
            // not a copy.
            Assert.Same(NORVENOR_VirtualDisk.GetInstance().GetByKey("{VD-DATA}"), vd);
            // An unknown key gives an empty result instead of throwing.
            Assert.Empty(vdToPd.GetPrimary("{PD-9}"));

            NORVENOR_DiskToPartition diskToPartition = NORVENOR_DiskToPartition.GetInstance();
            Assert.True(diskToPartition.Load(true));
            Assert.Equal('C', ((PartitionCimElement)diskToPartition.GetSecondary("{DISK-0}").Single()).DriveLetter);
        }

        [Fact]
        public void EventListenerCallsAtStartAndOnEachEvent()
        {
            BlockingCollection<ManagementBaseObject> calls = new BlockingCollection<ManagementBaseObject>();
            // A null argument is turned into an empty ManagementObject, so the start-up callback
            // still puts an item on the queue.
            EventListener listener = new EventListener(Cim.GetScope(), new WqlEventQuery("NORVENOR_AlertIndication"), e => calls.Add(e ?? new ManagementObject()), 0);
            listener.Start();
            try
            {
                ManagementBaseObject first;
                // Each take waits at most 5000 ms, so a listener that never calls back makes the
                // test fail instead of hang.
                Assert.True(calls.TryTake(out first, 5000));
                Assert.IsType<ManagementObject>(first);

                Raise("event");
                ManagementBaseObject ev;
                Assert.True(calls.TryTake(out ev, 5000));
                Assert.Equal("WDDriveFailedAlert", Base.GetStringVal(ev, "AlertID"));
                // The event reports this Error alert's severity as the number 1.
                Assert.Equal((ushort)1, Base.GetUInt16Val(ev, "Severity"));
            }
            finally
            {
                // The listener is stopped in finally so that it does not keep running after a
                // failed assertion.
                listener.Stop();
            }
        }
    }
}
