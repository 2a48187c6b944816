/*
 * Exercises the VelteTec info classes in-process against the store SENTINEL_WMI_STORE points to, a
 * hardware readings file, and child processes for an SMTP sink and a registration server. Most
 * tests follow one pattern. They subscribe to a change event, call StartListening, and wait up to
 * 20 seconds for a first change. They then check the loaded lists, change the backing data through
 * WmiTool or the readings file, wait for the class to notice, and call Dispose in finally.
 * Listening probes a port until a child server accepts, while Start and Stop launch and end those
 * children. Shared state a test changes, such as the PD-3 CanPool flag and the power supply
 * reading, is put back in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VelteDor;
using VelteTec;
using Xunit;

namespace Sentinel.Tests
{
    public class VelteTecTests
    {
        /// <summary>
        /// xUnit builds this class once per test, so each test gets a new random store path before
        /// any info class is created.
        /// </summary>
        public VelteTecTests()
        {
            // A store of its own, so drives pulled or changed by other tests are back.
            Environment.SetEnvironmentVariable("SENTINEL_WMI_STORE", Path.Combine(Path.GetTempPath(), "sentinel-tests", "veltetec-" + Path.GetRandomFileName()));
        }

        /// <summary>
        /// The connection succeeds only once a server accepts on the port; a refused connection
        /// raises SocketException and counts as not yet listening.
        /// </summary>
        private static bool Listening(int port)
        {
            try
            {
                using (TcpClient c = new TcpClient())
                {
                    c.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static Process Start(string file, string args)
        {
            // Only stdout is redirected, so a test can read what a child printed after it has been
            // stopped. PYTHONUNBUFFERED makes the Python sink write output as it goes, so killing
            // it does not lose buffered text.
            ProcessStartInfo psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["PYTHONUNBUFFERED"] = "1";
            return Process.Start(psi);
        }

        private static void Stop(Process p)
        {
            // Kill is only called on a running child, and WaitForExit then makes sure it has ended
            // before its output is read.
            if (!p.HasExited)
            {
                p.Kill();
            }
            p.WaitForExit();
        }

        [Fact]
        public void ServerInfoShowsHostAndWorkgroupOnFirstLoad()
        {
            ServerInfo info = new ServerInfo();
            int changes = 0;
            // Interlocked, because InfoChanged can be raised on a thread other than the one
            // running WaitFor.
            info.InfoChanged += (s, e) => Interlocked.Increment(ref changes);
            info.StartListening();
            try
            {
                Assert.True(TestSupport.WaitFor(() => changes > 0));
                Assert.Equal("sentinel", info.HostName);
                Assert.False(info.IsPartOfDomain);
                Assert.Equal("WORKGROUP", info.Workgroup);
                Assert.Equal("Standalone Server", info.DomainRole);
            }
            finally
            {
                info.Dispose();
            }
        }

        [Fact]
        public void NetworkInfoListsPortsWithAddressesAndTeamsWithMembers()
        {
            NetworkInfo info = new NetworkInfo();
            int changes = 0;
            info.InfoChanged += (s, e) => Interlocked.Increment(ref changes);
            info.StartListening();
            try
            {
                Assert.True(TestSupport.WaitFor(() => changes > 0));
                List<NetworkPort> ports = info.GetNetworkPortList();

                // Single requires exactly one Team1 port; its first endpoint must carry the
                // address with a prefix length of 24.
                NetworkPort port = ports.Single(p => p.Name == "Team1");
                Assert.Equal(LinkStatusType.Up, port.LinkStatus);
                Assert.Equal("192.168.1.20", port.EndPoints.First().IPAddress);
                Assert.Equal(24, port.EndPoints.First().Subnet);

                // The team shows up as the only NetworkTeam in the same list, with two members
                // that each report the Member role.
                NetworkTeam team = ports.OfType<NetworkTeam>().Single();
                Assert.Equal(TeamRoleType.Team, team.TeamRole);
                Assert.Equal(2, team.Members.Count);
                Assert.All(team.Members, m => Assert.Equal(TeamRoleType.Member, m.Port.TeamRole));
            }
            finally
            {
                info.Dispose();
            }
        }

        [Fact]
        public void StorageInfoListsPoolsDisksAndJobsAndEnablesADisabledDrive()
        {
            StorageInfo info = new StorageInfo();
            int loads = 0;
            info.StoragePoolInfoChanged += (s, e) => Interlocked.Increment(ref loads);
            info.StartListening();
            try
            {
                Assert.True(TestSupport.WaitFor(() => loads > 0));
                List<StoragePoolInfo> pools = info.GetStoragePoolList();
                // DataPool must hold four physical disks and one virtual disk, Data. Data's first
                // storage job must be Running and OK, with an empty error text rather than null.
                // pools[0] is expected to be the pool that holds System.
                StoragePoolInfo data = pools.Single(p => p.Name == "DataPool");
                Assert.Equal(4, data.PhysicalDiskList.Count);
                VirtualDiskInfo vd = data.VirtualDiskList.Single();
                Assert.Equal("Data", vd.Name);
                Assert.NotEmpty(vd.CurrentStorageJob);
                Assert.Equal(StorageJobCimElement.JobStateEnum.Running, vd.CurrentStorageJob[0].State);
                Assert.Equal(StorageJobCimElement.OperationalStatusEnum.OK, vd.CurrentStorageJob[0].OperationalStatus);
                Assert.Equal(string.Empty, vd.CurrentStorageJob[0].ErrorDescription);
                Assert.Contains(pools[0].VirtualDiskList, v => v.Name == "System");

                // The disk starts allocated. The test relies on store object {PD-3} being this
                // disk, so setting its CanPool to true must make the reloaded list report it
                // unallocated.
                PhysicalDiskInfo disk = info.GetPhysicalDiskList().Single(d => d.SerialNumber == "WD-WCC0000004");
                Assert.False(disk.Unallocated);
                TestSupport.Wmi("set root/WD_Technologies NORVENOR_PhysicalDisk ObjectId={PD-3} CanPool=true");
                Assert.True(TestSupport.WaitFor(() => info.GetPhysicalDiskList().Single(d => d.UniqueId == disk.UniqueId).Unallocated));

                // Each state request must return true, and its effect is awaited, because the disk
                // list only shows the new state after a reload.
                Assert.True(info.RequestStateChange(disk.UniqueId, PhysicalDiskCimElement.RequestedStateEnum.Disabled, false));
                Assert.True(TestSupport.WaitFor(() => !info.GetPhysicalDiskList().Single(d => d.UniqueId == disk.UniqueId).IsEnabled));
                Assert.True(info.RequestStateChange(disk.UniqueId, PhysicalDiskCimElement.RequestedStateEnum.Enabled, true));
                Assert.True(TestSupport.WaitFor(() => info.GetPhysicalDiskList().Single(d => d.UniqueId == disk.UniqueId).IsEnabled));
            }
            finally
            {
                // CanPool returns to false even when an assert fails, so later tests see the disk
                // as allocated again.
                TestSupport.Wmi("set root/WD_Technologies NORVENOR_PhysicalDisk ObjectId={PD-3} CanPool=false");
                info.Dispose();
            }
        }

        [Fact]
        public void AlertInfoListsIgnoresActivatesAndRemovesAlerts()
        {
            // The registry names this random definitions file before AlertInfo is created and
            // before any alert is raised.
            string defs = Path.Combine(Path.GetTempPath(), "sentinel-tests", Path.GetRandomFileName() + ".xml");
            Directory.CreateDirectory(Path.GetDirectoryName(defs));
            File.WriteAllText(defs, "<AlertDefinitionList><AlertDefinitions><AlertDefinition><AlertID>WDDriveFailedAlert</AlertID><Severity>Error</Severity>" +
                "<SendEmail>RequiredPending</SendEmail></AlertDefinition></AlertDefinitions></AlertDefinitionList>");
            WDSoftwareServicesLib.Registry.SetString("DALMEVIA System Config", "AlertDefinitionFilePath", defs);
            AlertInfo info = new AlertInfo();
            // Clearing all alerts first gives a known empty list, so the counts of 2, 1 and 0
            // below are exact.
            Assert.True(info.RemoveAllAlerts());
            int changes = 0;
            info.InfoChanged += (s, e) => Interlocked.Increment(ref changes);
            info.StartListening();
            try
            {
                // The first change marks the initial load. The alerts are raised only after it,
                // and their arrival is awaited through the list count.
                Assert.True(TestSupport.WaitFor(() => changes > 0));
                // RaiseAlert returns 0 on success. The drive alert must keep the message and Error
                // severity it was raised with, and start Unresolved.
                Assert.Equal(0u, AlertInfo.RaiseAlert("WDDriveFailedAlert", "Drive failed", "Drive 3 failed", AlertSeverityType.Error, AlertEmailNotificationType.RequiredPending));
                Assert.Equal(0u, AlertInfo.RaiseAlert("WDFanAlert", "Fan slow", "System fan slow", AlertSeverityType.Warning, AlertEmailNotificationType.NotRequired));
                Assert.True(TestSupport.WaitFor(() => info.GetAlertList().Count == 2));
                Alert drive = info.GetAlertList().Single(a => a.AlertId == "WDDriveFailedAlert");
                Assert.Equal(AlertSeverityType.Error, drive.Severity);
                Assert.Equal("Drive 3 failed", drive.Message);
                Assert.Equal(AlertResolutionType.Unresolved, drive.ResolutionState);

                // Each resolution change is awaited, because GetAlertList only shows it once the
                // store reports the change.
                Assert.True(info.SetResolutionState(drive.AlertId, AlertCimElement.AlertResolutionType.Ignored));
                Assert.True(TestSupport.WaitFor(() => info.GetAlertList().Single(a => a.AlertId == drive.AlertId).ResolutionState == AlertResolutionType.Ignored));
                Assert.True(info.SetResolutionState(drive.AlertId, AlertCimElement.AlertResolutionType.Unresolved));
                Assert.True(TestSupport.WaitFor(() => info.GetAlertList().Single(a => a.AlertId == drive.AlertId).ResolutionState == AlertResolutionType.Unresolved));

                Assert.True(info.RemoveAlert(drive.AlertId));
                Assert.True(TestSupport.WaitFor(() => info.GetAlertList().Count == 1));
                // A second remove of the same ID returns false, so RemoveAlert reports whether the
                // alert was still there.
                Assert.False(info.RemoveAlert(drive.AlertId));
                Assert.True(info.RemoveAllAlerts());
                Assert.True(TestSupport.WaitFor(() => info.GetAlertList().Count == 0));
            }
            finally
            {
                info.Dispose();
            }
        }

        [Fact]
        public void ActivityInfoListsAControllerJobIndication()
        {
            ActivityInfo info = new ActivityInfo();
            int changes = 0;
            info.InfoChanged += (s, e) => Interlocked.Increment(ref changes);
            info.StartListening();
            try
            {
                // The event is raised through WmiTool after listening has started. Its ID, message
                // and the date of its indication time must reach the single listed activity.
                TestSupport.Wmi("event root/lsimr13 LSIESG_AlertIndication EventID=60 \"Message=Consistency check started on VD 1\" IndicationTime=20261213080000.000000+000");
                Assert.True(TestSupport.WaitFor(() => changes > 0));
                ActivityJobInfo job = info.Activities.Single();
                Assert.Equal("60", job.EventID);
                Assert.Equal("Consistency check started on VD 1", job.Description);
                Assert.Equal(new DateTime(2026, 12, 13), job.StartTime.Date);
            }
            finally
            {
                info.Dispose();
            }
        }

        /// <summary>
        /// Copies the file without the key's old line, appends key=value, and swaps the copy in
        /// with File.Replace, so a reader never sees a half-written file.
        /// </summary>
        private static void SetReading(string path, string key, string value)
        {
            File.WriteAllLines(path + ".new", File.ReadAllLines(path).Where(l => !l.StartsWith(key + "=")).Concat(new[] { key + "=" + value }));
            File.Replace(path + ".new", path, null);
        }

        [Fact]
        public void HealthInfoListsSensorsAndReportsAStatusChange()
        {
            // SENTINEL_HW_DIR names the readings folder, with /tmp/sentinel-hw as the default. The
            // second power supply starts at 1, the value restored in finally.
            string readings = Path.Combine(Environment.GetEnvironmentVariable("SENTINEL_HW_DIR") ?? "/tmp/sentinel-hw", "readings.ini");
            if (File.Exists(readings))
            {
                SetReading(readings, "powersupply.POWER_SUPPLY_2", "1");
            }
            HealthInfo info = new HealthInfo();
            List<WDEnclosure.StatusChangeEventArg> changes = new List<WDEnclosure.StatusChangeEventArg>();
            info.InfoChanged += (s, e) => { };
            info.SensorStatusChanged += (s, e) => { lock (changes) { changes.Add(e); } };
            // Load fills the sensor list before StartListening; the wait below allows up to 20
            // seconds for both power supplies to appear.
            info.Load();
            info.StartListening();
            try
            {
                Assert.True(TestSupport.WaitFor(() => info.GetSensorInfoList().Count(si => si.Type == WDSystemConfig.ItemType.ITEM_POWERSUPPLY) == 2));
                Assert.Contains(info.GetSensorInfoList(), si => si.Type == WDSystemConfig.ItemType.TYPE_CPU);

                int seen;
                // The count is taken under the same lock the handler uses, so only events after
                // the reading drops to 0 are considered. A 0 must produce a CRITICAL status event
                // and a CRITICAL power supply in the list.
                lock (changes) { seen = changes.Count; }
                SetReading(readings, "powersupply.POWER_SUPPLY_2", "0");
                Assert.True(TestSupport.WaitFor(() => { lock (changes) { return changes.Skip(seen).Any(c => c.status == WDEnclosure.EnclosureComponentStatus.ENCLOSURE_COMPONENT_CRITICAL); } }));
                Assert.Contains(info.GetSensorInfoList(), si => si.Type == WDSystemConfig.ItemType.ITEM_POWERSUPPLY
                                                               && si.Status == WDEnclosure.EnclosureComponentStatus.ENCLOSURE_COMPONENT_CRITICAL);
            }
            finally
            {
                SetReading(readings, "powersupply.POWER_SUPPLY_2", "1");
                info.Dispose();
            }
        }

        [Fact]
        public void AlertAudibleFlagsAreKeptInTheRegistry()
        {
            // Setting the flags on a throwaway instance stores them. A new instance must read them
            // back, and the registry must hold the critical flag under AudibleAlert.
            new AlertAudibleInfo { CriticalAudibleAlarmFlag = true, WarningAudibleAlarmFlag = false };

            AlertAudibleInfo info = new AlertAudibleInfo();
            Assert.True(info.CriticalAudibleAlarmFlag);
            Assert.False(info.WarningAudibleAlarmFlag);
            Assert.True(WDSoftwareServicesLib.Registry.GetBool("AudibleAlert", "CriticalAudibleAlarmEnabled", false));
        }

        [Fact]
        public void AlertEmailTestMailReachesTheSmtpServerAndKeepsTheSettings()
        {
            // These settings are stored and checked on a new instance at the end; port 2525 here
            // is separate from the sink's free port used for the sends.
            AlertEmailInfo settings = new AlertEmailInfo { ToAddress = "admin@sentinel.test", SmtpServerPort = 2525, UseWDSMTPServer = true };
            int port = TestSupport.FreePort();
            // The sink listens on the free loopback port and prints received messages to stdout,
            // which is read once it has been stopped.
            Process sink = Start("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + port);
            try
            {
                Assert.True(TestSupport.WaitFor(() => Listening(port)));
                AlertEmailInfo info = new AlertEmailInfo();

                // A send with a recipient must succeed. One with an empty recipient must return
                // false and never reach the sink, which the DoesNotContain check below confirms.
                Assert.True(info.SendEmail("nas@sentinel.test", "ops@sentinel.test", "Test alert mail", "Body of the test",
                                           (ushort)port, "127.0.0.1", false, true, "nas", "secret"));
                Assert.False(info.SendEmail("nas@sentinel.test", "", "No recipient", "x", (ushort)port, "127.0.0.1", false, false, "", ""));
            }
            finally
            {
                Stop(sink);
            }
            // With the server gone the send fails and says so.
            Assert.False(new AlertEmailInfo().SendEmail("nas@sentinel.test", "ops@sentinel.test", "Server gone", "x", (ushort)port, "127.0.0.1", false, true, "nas", "secret"));
            // The sink has been killed, so ReadToEnd returns everything it wrote; the first mail's
            // subject must be in it.
            string mail = sink.StandardOutput.ReadToEnd();
            Assert.Contains("Subject: Test alert mail", mail);
            Assert.DoesNotContain("No recipient", mail);

            AlertEmailInfo stored = new AlertEmailInfo();
            Assert.Equal("admin@sentinel.test", stored.ToAddress);
            Assert.Equal(2525, stored.SmtpServerPort);
            Assert.True(stored.UseWDSMTPServer);
        }

        [Fact]
        public void ProductRegistrationSucceedsOnceThenReportsRegistered()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sentinel-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            int port = TestSupport.FreePort();
            // The registration server gets the port to listen on and the file where it records the
            // serials it accepts.
            Process server = Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RegistrationServer.exe") + "\" " + port + " \"" + Path.Combine(dir, "serials.txt") + "\"");
            try
            {
                Assert.True(TestSupport.WaitFor(() => Listening(port)));
                WDSoftwareServicesLib.Registry.SetString("SystemSettings", "RegistrationServerUrl", "http://127.0.0.1:" + port);
                ProductRegistration registration = new ProductRegistration();

                // An empty serial makes registering fail. A serial built from the port differs per
                // run, and it must succeed once; a second call then reports Registered, and the
                // file must hold only that serial.
                WDSoftwareServicesLib.Registry.SetString("SystemSettings", "SerialNumber", "");
                Assert.Equal(RegisterResult.NoSuccess, registration.Register("Ada", "Lovelace", "ada@sentinel.test", null, true));
                WDSoftwareServicesLib.Registry.SetString("SystemSettings", "SerialNumber", "WX" + port);
                Assert.Equal(RegisterResult.Success, registration.Register("Ada", "Lovelace", "ada@sentinel.test", null, true));
                Assert.Equal(RegisterResult.Registered, registration.Register("Ada", "Lovelace", "ada@sentinel.test", "P1", false));
            }
            finally
            {
                Stop(server);
            }
            Assert.Equal(new[] { "WX" + port }, File.ReadAllLines(Path.Combine(dir, "serials.txt")));
        }

        [Fact]
        public void GatherLogsWritesTheLogArchive()
        {
            string dataDir = Path.Combine(Path.GetTempPath(), "sentinel-tests", Path.GetRandomFileName());
            // SENTINEL_DATA_DIR points at a new folder, and the Info call ensures a log exists
            // before the logs are gathered.
            Environment.SetEnvironmentVariable("SENTINEL_DATA_DIR", dataDir);
            WDSoftwareServicesLib.Log.Info("GatherLogsWritesTheLogArchive");

            SupportInfo support = new SupportInfo();
            support.GatherLogs(false);

            // GatherLogs(false) must leave exactly one zip in the Logs folder. Its size must
            // exceed 100 bytes, more than an empty zip archive takes.
            string archive = Assert.Single(Directory.GetFiles(Path.Combine(dataDir, "Logs"), "*.zip"));
            Assert.True(new FileInfo(archive).Length > 100);
        }
    }
}
