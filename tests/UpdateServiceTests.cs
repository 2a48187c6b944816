extern alias UpdateSvc;

using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Svc = UpdateSvc::WDUpdateService;
using Lib = WDSoftwareServicesLib;

namespace Sentinel.Tests
{
    /// <summary>
    /// The update service (009) hosted in this process on the endpoint of its App.config, with the
    /// update server stand-in offering the example packages (stubs/UpdateServer/example), a private
    /// data folder, system drive and install folder.
    /// </summary>
    public class UpdateServiceFixture : IDisposable
    {
        /// <summary>
        /// The host listens on this fixed address, and every UpdateClient connects to it, so only
        /// one fixture per process can open it.
        /// </summary>
        public const string Endpoint = "net.tcp://localhost:8791/WDUpdateService";
        public readonly string Root;
        public readonly string ToolFile;
        public readonly string IdentityFile;
        public readonly string PackageFolder;
        public readonly UpdateServer.UpdateServer Server;
        private readonly ServiceHost host;

        public UpdateServiceFixture()
        {
            // A random folder name keeps this run's files apart from leftovers of earlier runs
            // under the same temporary folder.
            Root = Path.Combine(Path.GetTempPath(), "sentinel-tests", "update-" + Path.GetRandomFileName());
            // These are set before the ServiceHost is created, so everything started later in this
            // process sees the private folders.
            Environment.SetEnvironmentVariable("SENTINEL_DATA_DIR", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("SystemDrive", Path.Combine(Root, "sys"));
            Environment.SetEnvironmentVariable("SAMPLE_TOOL_DIR", Path.Combine(Root, "tool"));
            ToolFile = Path.Combine(Root, "tool", "SampleTool.txt");
            IdentityFile = Path.Combine(Root, "sys", "DALMEVIA", "Identity.xml");
            // The identity file's folder must exist before Reset writes the file there.
            Directory.CreateDirectory(Path.GetDirectoryName(IdentityFile));

            // Goes four levels up from the test binaries' folder and then down into the example
            // packages handed to the local update server.
            string example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "UpdateServer", "example");
            // Only the update server's port changes per run; the service endpoint stays fixed.
            int port = TestSupport.FreePort();
            Server = new UpdateServer.UpdateServer(port, example);
            Server.Start();
            // Tests open packages here by name (SampleTool-1.1.0.0.zip, Sentinel-1.1.0.0.zip), so
            // this path must match the server's folder for the same port.
            PackageFolder = Path.Combine(Path.GetTempPath(), "sentinel-update-server", port.ToString());
            Lib.Registry.SetString("SoftwareUpdate", "UpgradeServerURL", "http://127.0.0.1:" + port + "/");
            Lib.Registry.SetString("", "SoftwareType", "Sentinel");

            // The progress window (008) ships beside the service, here in the tests' folder.
            string built = Path.Combine(example, "..", "..", "..", "008_WDUpdateProgressApp", "bin", "Debug");
            // The copy overwrites earlier copies, so reruns pick up the latest build of the
            // progress window.
            foreach (string name in new[] { "WDUpdateProgressApp.exe", "WDUpdateProgressApp.exe.config" })
            {
                System.IO.File.Copy(Path.Combine(built, name), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), true);
            }

            // The host is given a type rather than an instance, so WCF creates the service objects
            // itself.
            host = new ServiceHost(typeof(Svc.UpdateService));
            // SecurityMode.None must match the binding UpdateClient uses, or the channel cannot be
            // opened.
            host.AddServiceEndpoint(typeof(Svc.IUpdateService), new NetTcpBinding(SecurityMode.None), Endpoint);
            // The host opens last, after the environment, registry and progress app are in place,
            // so no call can reach the service before they are.
            host.Open();
        }

        /// <summary>
        /// A fresh machine at version 1.0.0.0 with nothing installed and no update set pending.
        /// </summary>
        public void Reset()
        {
            System.IO.File.WriteAllText(IdentityFile, System.IO.File.ReadAllText(ExampleIdentity()).Replace("<Minor>1</Minor>", "<Minor>0</Minor>"));
            Lib.Registry.SetString("", "Version", "1.0.0.0");
            // An empty set path and a CancelState of None mean no update is stored for resuming
            // and no cancel is pending.
            Lib.Registry.SetString("SoftwareUpdate", "CurrentUpdateSetPath", "");
            Lib.Registry.SetString("SoftwareUpdate", "CancelState", "None");
            // Deleting the tool file lets each test's File.Exists check see only its own install.
            if (System.IO.File.Exists(ToolFile))
            {
                System.IO.File.Delete(ToolFile);
            }
        }

        /// <summary>
        /// Extracts the bundle once per fixture into Root/identity; later calls find the folder and
        /// reuse the extracted Identity.xml.
        /// </summary>
        private string ExampleIdentity()
        {
            string dir = Path.Combine(Root, "identity");
            if (!Directory.Exists(dir))
            {
                ZipFile.ExtractToDirectory(Path.Combine(PackageFolder, "Sentinel-1.1.0.0.zip"), dir);
            }
            return Path.Combine(dir, "Identity.xml");
        }

        public void Dispose()
        {
            // Abort ends the host without waiting on client sessions that are still open.
            host.Abort();
            Server.Stop();
        }
    }

    /// <summary>
    /// xUnit creates one UpdateServiceFixture for all classes in this collection and runs them one
    /// after another, which matters because they share the registry, the port and the files.
    /// </summary>
    [CollectionDefinition("UpdateService")]
    public class UpdateServiceCollection : ICollectionFixture<UpdateServiceFixture>
    {
    }

    /// <summary>
    /// A client of the update service over its WCF contract, collecting the progress callbacks.
    /// </summary>
    public class UpdateClient : Svc.IUpdateServiceCallback, IDisposable
    {
        /// <summary>
        /// Callbacks arrive on WCF threads while the test thread takes reports with a timeout.
        /// Reports are never cleared, so one WaitForEnd call continues where the previous one
        /// stopped.
        /// </summary>
        public readonly BlockingCollection<Tuple<Svc.UpdateResult, string>> Progress = new BlockingCollection<Tuple<Svc.UpdateResult, string>>();
        /// <summary>
        /// Reassigned on every connection attempt, so it always holds the latest channel.
        /// </summary>
        public Svc.IUpdateService Service;

        /// <summary>
        /// Mono's net.tcp listener now and then loses a connection that comes as it turns to wait for
        /// the next one, and that client waits for the server's answer until another connection comes:
        /// after 10 s the connection is dropped and made again, on a new factory (Mono's Abort disposes
        /// the channel's factory too).
        /// </summary>
        public UpdateClient()
        {
            // Attempts 1 and 2 wait 10 s for RegisterCallback. On attempt 3 the condition is true
            // at once, and the loop then waits with no limit.
            for (int attempt = 1; ; attempt++)
            {
                // InstanceContext(this) routes the service's callbacks on this channel to this
                // object.
                Svc.IUpdateService channel = new DuplexChannelFactory<Svc.IUpdateService>(new InstanceContext(this), new NetTcpBinding(SecurityMode.None),
                    new EndpointAddress(UpdateServiceFixture.Endpoint)).CreateChannel();
                Service = channel;
                Task<string> register = Task.Run(() => channel.RegisterCallback());
                if (attempt == 3 || register.Wait(TimeSpan.FromSeconds(10)))
                {
                    // Wait rethrows a failure of RegisterCallback as an AggregateException instead
                    // of returning.
                    register.Wait();
                    return;
                }
                ((ICommunicationObject)Service).Abort();
            }
        }

        /// <summary>
        /// The result of the next progress report that ends an update, or None after the timeout.
        /// </summary>
        public Svc.UpdateResult WaitForEnd(int seconds = 60)
        {
            // The timeout applies to each report in turn. With 60 s and a report every 30 s, the
            // wait can go well past 60 s in all.
            Tuple<Svc.UpdateResult, string> p;
            while (Progress.TryTake(out p, TimeSpan.FromSeconds(seconds)))
            {
                // Reports that do not end an update are skipped, and the loop takes the next one.
                switch (p.Item1)
                {
                    case Svc.UpdateResult.UpgradeSetComplete:
                    case Svc.UpdateResult.UpgradeSetFailed:
                    case Svc.UpdateResult.Cancelled:
                    case Svc.UpdateResult.UpgradeSetCompleteRebootPending:
                    case Svc.UpdateResult.UpgradeSetInstallingRebootPending:
                        return p.Item1;
                }
            }
            // Reached only when no report comes within the timeout.
            return Svc.UpdateResult.None;
        }

        /// <summary>
        /// Only the item result and status text are queued; item and sub-item indexes are dropped.
        /// </summary>
        public void UpdateProgressReceived(int itemIndex, int itemCount, Svc.UpdateResult itemResult, int subItemIndex, int subItemCount, Svc.UpdateResult subItemResult, string statusString)
        {
            Progress.Add(Tuple.Create(itemResult, statusString));
        }

        /// <summary>
        /// These callbacks are not tested, so their bodies are empty and exist only to meet the
        /// interface.
        /// </summary>
        public void UpdateSystemResponseReceived(int result, string resultString, string messageURL, string releaseNotesURLs, string response) { }
        public void GetAvailableUpdatesResponseReceived(int result, string resultString, string messageURL, string releaseNotesURLs, string response) { }
        public void SetAutoInstallResponseReceived() { }
        public void GetAutoInstallSettingsResponseReceived(bool autoOn, int dayOfWeek, int hourOfDay) { }

        public void Dispose()
        {
            // Mono's duplex Close waits out a minute; the session ends either way.
            ((ICommunicationObject)Service).Abort();
        }
    }

    [Collection("UpdateService")]
    public class UpdateServiceTests
    {
        private readonly UpdateServiceFixture fixture;

        /// <summary>
        /// xUnit builds a new instance for each test, so Reset runs before every test.
        /// </summary>
        public UpdateServiceTests(UpdateServiceFixture fixture)
        {
            this.fixture = fixture;
            fixture.Reset();
        }

        /// <summary>
        /// A zipped component package: its script (id in lower case, .sh) and a manifest naming the files given.
        /// </summary>
        private string Package(string id, string script, string files)
        {
            // The package folder and its zip are both named after the id under the shared Root.
            // ZipFile.CreateFromDirectory throws if the zip already exists, so each id can be
            // packaged only once per fixture. For the id "Tool" this writes tool.sh and Tool.xml
            // and returns Root/Tool.zip.
            string package = Path.Combine(fixture.Root, id);
            Directory.CreateDirectory(package);
            System.IO.File.WriteAllText(Path.Combine(package, id.ToLowerInvariant() + ".sh"), script);
            // The id and the files markup are concatenated into the manifest without escaping.
            System.IO.File.WriteAllText(Path.Combine(package, id + ".xml"),
                "<Release><Id>" + id + "</Id><Name>" + id + "</Name><Version>1.0.0.0</Version><Files>" + files + "</Files></Release>");
            string zip = Path.Combine(fixture.Root, id + ".zip");
            ZipFile.CreateFromDirectory(package, zip);
            return zip;
        }

        [Fact]
        public void GetAvailableComponentsListsTheServersComponentsAndRaisesUpdateAvailable()
        {
            using (UpdateClient client = new UpdateClient())
            {
                // One second is taken off so that a check time recorded within the same second
                // still passes the >= comparison.
                DateTime before = DateTime.Now.AddSeconds(-1);
                // AlertState is cleared first, so the check further on reflects this call.
                Lib.Registry.SetValue("SoftwareUpdate", "AlertState", 0);

                Svc.ComponentRelease release = client.Service.GetAvailableComponents();

                Assert.Equal("1.1.0.0", release.Version);
                Svc.File component = Assert.Single(release.Files);
                Assert.Equal("SampleTool", component.Id);
                Assert.Equal("1.0.0.0", component.InstalledVersion);
                Assert.Equal((int)Svc.UpdateAlertType.WDUpdateAvailable, Lib.Registry.GetValue("SoftwareUpdate", "AlertState"));
                Assert.True(client.Service.GetLastCheckTime() >= before);

                // At the newest version the server offers nothing.
                Lib.Registry.SetString("", "Version", "1.1.0.0");
                Assert.Null(client.Service.GetAvailableComponents());
            }
        }

        [Fact]
        public void UpdateFromFileInstallsAPackageFromAZipAndFromAFolder()
        {
            using (UpdateClient client = new UpdateClient())
            {
                // A lone component zip installs the tool but carries no identity, so the version
                // stays 1.0.0.0.
                client.Service.UpdateFromFile(Path.Combine(fixture.PackageFolder, "SampleTool-1.1.0.0.zip"), false);
                Assert.Equal(Svc.UpdateResult.UpgradeSetComplete, client.WaitForEnd());
                Assert.StartsWith("SampleTool 1.1.0.0 installed", System.IO.File.ReadAllText(fixture.ToolFile));
                Assert.Equal("1.0.0.0", Lib.Registry.GetString("", "Version", null));

                // The folder also holds the bundle, whose Identity.xml brings the new version.
                DateTime before = DateTime.Now.AddSeconds(-1);
                System.IO.File.Delete(fixture.ToolFile);
                // WaitForEnd covers a full second run because the first run's ending report was
                // already taken.
                client.Service.UpdateFromFile(fixture.PackageFolder, false);
                Assert.Equal(Svc.UpdateResult.UpgradeSetComplete, client.WaitForEnd());
                Assert.True(System.IO.File.Exists(fixture.ToolFile));
                Assert.Equal("1.1.0.0", Lib.Registry.GetString("", "Version", null));
                Assert.Contains("<Minor>1</Minor>", System.IO.File.ReadAllText(fixture.IdentityFile));
                Assert.True(client.Service.GetLastUpdateTime() >= before);
                Assert.False(client.Service.IsUpdateRunning());
                Assert.Equal(string.Empty, Lib.Registry.GetString("SoftwareUpdate", "CurrentUpdateSetPath", null));
            }

            // A replace whose copy fails leaves the identity file free for a load on another thread.
            bool replaced = true;
            ManualResetEventSlim copied = new ManualResetEventSlim(), loaded = new ManualResetEventSlim();
            // Clearing Version means the final check can pass only if a later call writes it
            // again.
            Lib.Registry.SetString("", "Version", "");
            // The thread stays alive, blocked on `loaded`, while the main thread loads the
            // identity file, so the load runs while the failed replace's thread still exists.
            new Thread(() =>
            {
                replaced = Svc.SystemProperties.ReplaceProductIdentity(Path.Combine(fixture.Root, "gone.xml"), fixture.IdentityFile);
                copied.Set();
                loaded.Wait();
            }).Start();
            copied.Wait();
            Svc.SystemProperties.LoadProductIdentity();
            loaded.Set();
            Assert.False(replaced);
            Assert.Equal("1.1.0.0", Lib.Registry.GetString("", "Version", null));
        }

        [Fact]
        public void UpdateFromFileFailsWithoutPackagesOrWhenAnUninstallFails()
        {
            string empty = Path.Combine(fixture.Root, "empty");
            Directory.CreateDirectory(empty);
            // A component whose earlier version fails to uninstall.
            string zip = Package("Tool", "exit 0\n",
                "<File><FileName>tool.sh</FileName><Index>1</Index><UninstallFileName>/bin/false</UninstallFileName><UninstallArgs>%file%</UninstallArgs>" +
                "<InstallFileName>/bin/sh</InstallFileName><InstallArgs>%file%</InstallArgs></File>");
            using (UpdateClient client = new UpdateClient())
            {
                // An empty folder, a failing uninstall and a path that does not exist are each
                // expected to end as UpgradeSetFailed.
                client.Service.UpdateFromFile(empty, false);
                Assert.Equal(Svc.UpdateResult.UpgradeSetFailed, client.WaitForEnd());
                client.Service.UpdateFromFile(zip, false);
                Assert.Equal(Svc.UpdateResult.UpgradeSetFailed, client.WaitForEnd());
                client.Service.UpdateFromFile(Path.Combine(fixture.Root, "missing"), false);
                Assert.Equal(Svc.UpdateResult.UpgradeSetFailed, client.WaitForEnd());
                Assert.False(client.Service.IsUpdateRunning());
            }
        }

        [Fact]
        public void UpdateAllAvailableComponentsDownloadsAndInstallsTheBundle()
        {
            using (UpdateClient client = new UpdateClient())
            {
                // The argument false is also passed to UpdateFromFile by the other tests.
                client.Service.UpdateAllAvailableComponents(false);

                Assert.Equal(Svc.UpdateResult.UpgradeSetComplete, client.WaitForEnd());
                Assert.True(System.IO.File.Exists(fixture.ToolFile));
                Assert.Equal("1.1.0.0", Lib.Registry.GetString("", "Version", null));
            }
        }

        [Fact]
        public void CancelStopsARunningUpdate()
        {
            // A package of two slow files: the cancel is seen before the second one.
            string zip = Package("Slow", "sleep 2\n",
                "<File><FileName>slow.sh</FileName><Index>1</Index><InstallFileName>/bin/sh</InstallFileName><InstallArgs>%file%</InstallArgs></File>" +
                "<File><FileName>slow.sh</FileName><Index>2</Index><InstallFileName>/bin/sh</InstallFileName><InstallArgs>%file%</InstallArgs></File>");

            // The second client checks and cancels the update from its own session, not from the
            // session that started it.
            using (UpdateClient client = new UpdateClient())
            using (UpdateClient other = new UpdateClient())
            {
                client.Service.UpdateFromFile(zip, false);
                Tuple<Svc.UpdateResult, string> p;
                // Reads reports until one starting "Installing slow.sh", or until no report comes
                // for 30 s. The first file's sleep 2 leaves time for the cancel to arrive before
                // the second file.
                while (client.Progress.TryTake(out p, TimeSpan.FromSeconds(30)) && !p.Item2.StartsWith("Installing slow.sh"))
                {
                }
                Assert.True(other.Service.IsUpdateRunning());
                other.Service.Cancel();

                Assert.Equal(Svc.UpdateResult.Cancelled, client.WaitForEnd());
                Assert.False(other.Service.IsUpdateRunning());
            }
        }

        [Fact]
        public void AutoInstallSettingsKeepTheirValuesAndClampOutOfRangeOnes()
        {
            using (UpdateClient client = new UpdateClient())
            {
                // These in-range values (hour 5, day of week 3, day of month 15, frequency 3) are
                // expected to read back unchanged.
                client.Service.SetAutoInstallFlag(true);
                client.Service.SetAutoInstallHourOfDay(5);
                client.Service.SetAutoInstallDayOfWeek(3);
                client.Service.SetAutoInstallDayOfMonth(15);
                client.Service.SetAutoInstallFrequency(3);
                Assert.True(client.Service.GetAutoInstallFlag());
                Assert.Equal(5, client.Service.GetAutoInstallHourOfDay());
                Assert.Equal(3, client.Service.GetAutoInstallDayOfWeek());
                Assert.Equal(15, client.Service.GetAutoInstallDayOfMonth());
                Assert.Equal(3, client.Service.GetAutoInstallFrequency());

                client.Service.SetAutoInstallFlag(false);
                // For these values the test expects fixed values back, not the ones sent: hour 24
                // gives 0, day of week 7 gives 0, day of month 32 gives 1 and frequency 0 gives 2.
                client.Service.SetAutoInstallHourOfDay(24);
                client.Service.SetAutoInstallDayOfWeek(7);
                client.Service.SetAutoInstallDayOfMonth(32);
                client.Service.SetAutoInstallFrequency(0);
                Assert.False(client.Service.GetAutoInstallFlag());
                Assert.Equal(0, client.Service.GetAutoInstallHourOfDay());
                Assert.Equal(0, client.Service.GetAutoInstallDayOfWeek());
                Assert.Equal(1, client.Service.GetAutoInstallDayOfMonth());
                Assert.Equal(2, client.Service.GetAutoInstallFrequency());
            }
        }

        [Fact]
        public void AutoUpdateWorkerSchedulesTheNextInstallFromTheSettings()
        {
            DateTime now = DateTime.Now;
            // At 10:xx this gives 12, which is still today. At 23:xx it gives 1, which is not
            // greater than 23, so the expected time is 01:00 tomorrow.
            int hour = (now.Hour + 2) % 24;
            Lib.Registry.SetValue("SoftwareUpdate", "AutoInstallFlag", 1);
            Lib.Registry.SetValue("SoftwareUpdate", "UpdateCheckFrequency", 1);
            Lib.Registry.SetValue("SoftwareUpdate", "AutoInstallHourOfDay", hour);
            // An empty value makes the poll below keep waiting until the worker writes a time.
            Lib.Registry.SetString("SoftwareUpdate", "NextAutoUpdateTime", "");

            Svc.AutoUpdateWorker worker = new Svc.AutoUpdateWorker();
            worker.Start();
            DateTime next = DateTime.MinValue;
            // Polls every 100 ms for up to 10 s in all and stops as soon as the value read is no
            // longer DateTime.MinValue.
            for (int i = 0; i < 100 && next == DateTime.MinValue; i++)
            {
                Thread.Sleep(100);
                next = Lib.SystemSettings.GetDateTime("SoftwareUpdate", "NextAutoUpdateTime");
            }
            worker.Stop();
            // Stopping the worker and clearing the flag keep it from scheduling installs during
            // later tests.
            Lib.Registry.SetValue("SoftwareUpdate", "AutoInstallFlag", 0);

            DateTime day = hour > now.Hour ? now.Date : now.Date.AddDays(1);
            // The worker adds a wait computed a moment later to its own "now": allow that moment.
            Assert.InRange((day.AddHours(hour) - next).TotalSeconds, 0, 1);
        }

        [Fact]
        public void ResumeUpdateContinuesAStoredSet()
        {
            // The set is built here without the service: the zip goes into the set's own folder,
            // its item comes from ProcessComponentZip, and the set is saved so ResumeUpdate can
            // load it by path.
            Svc.UpgradeSet set = new Svc.UpgradeSet(DateTime.Now);
            string zip = Path.Combine(set.GetFolder(), "SampleTool-1.1.0.0.zip");
            System.IO.File.Copy(Path.Combine(fixture.PackageFolder, "SampleTool-1.1.0.0.zip"), zip);
            set.Items.Add(Svc.UpdateServiceHelper.ProcessComponentZip(zip, set));
            set.SaveToFile();

            using (UpdateClient client = new UpdateClient())
            {
                // A stored set that is gone fails the resume and leaves no update running.
                Lib.Registry.SetString("SoftwareUpdate", "CurrentUpdateSetPath", Path.Combine(fixture.Root, "gone.xml"));
                client.Service.ResumeUpdate();
                Assert.Equal(Svc.UpdateResult.UpgradeSetFailed, client.WaitForEnd());
                Assert.False(client.Service.IsUpdateRunning());

                // ResumeUpdate finds the stored set through the path held in CurrentUpdateSetPath.
                Lib.Registry.SetString("SoftwareUpdate", "CurrentUpdateSetPath", set.GetFullPath());
                client.Service.ResumeUpdate();

                Assert.Equal(Svc.UpdateResult.UpgradeSetComplete, client.WaitForEnd());
                Assert.True(System.IO.File.Exists(fixture.ToolFile));
            }
        }

        [Fact]
        public void GetProgressAppPathCopiesTheProgressApp()
        {
            using (UpdateClient client = new UpdateClient())
            {
                // The fixture copied the progress app beside the test binaries; the service is
                // expected to place it under the UpdateProgressApp app data folder, together with
                // its resource DLL.
                string path = client.Service.GetProgressAppPath();

                Assert.Equal(Path.Combine(Lib.SystemSettings.GetAppDataFolder("UpdateProgressApp"), "WDUpdateProgressApp.exe"), path);
                Assert.True(System.IO.File.Exists(path));
                Assert.True(System.IO.File.Exists(Path.Combine(Path.GetDirectoryName(path), "WDUpdateServiceResource.dll")));
            }
        }
    }
}
