/*
 * Exercises the dashboard's UpdateInfo layer in-process against the collection's update service.
 * The tests cover settings round trips, the offered release, installs that raise progress events,
 * static calls that hand the install to the progress window, and alert-driven state. Follow
 * subscribes and starts listening before its action runs, then drains progress events until one
 * ends the update. RunWindow waits on the window's log file, not on a process, and
 * UpdateClientTests reuses it. Each registry change to alert file paths is followed by
 * TestSupport.AlertFiles.Reset, so the next alert read uses the new files.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using VelteDor;
using VelteTec;
using ComponentRelease = WDUpdateService.ComponentRelease;
using UpdateResult = WDUpdateService.UpdateResult;
using Xunit;

namespace Sentinel.Tests
{
    /// <summary>
    /// The dashboard's update layer (007 UpdateInfo) against the update service of
    /// UpdateServiceFixture, on the client endpoint of the tests' App.config.
    /// </summary>
    [Collection("UpdateService")]
    public class UpdateInfoTests
    {
        private readonly UpdateServiceFixture fixture;

        public UpdateInfoTests(UpdateServiceFixture fixture)
        {
            this.fixture = fixture;
            fixture.Reset();
        }

        private string Zip
        {
            get { return Path.Combine(fixture.PackageFolder, "SampleTool-1.1.0.0.zip"); }
        }

        /// <summary>
        /// Starts an update through an UpdateInfo that listens first, as the dashboard's start
        /// does, and returns the item result of the progress event that ends it (None after a
        /// minute without one).
        /// </summary>
        private static UpdateResult Follow(Action<UpdateInfo> start)
        {
            // A BlockingCollection carries results from the event handler, on whatever thread
            // raises it, to this waiting thread.
            var results = new BlockingCollection<UpdateResult>();
            UpdateInfo info = new UpdateInfo();
            info.UpdateProgressEvent += (s, e) => results.Add(e.itemResult);
            info.StartListening();
            try
            {
                start(info);
                UpdateResult r;
                // Each take waits up to 60 seconds and skips intermediate results such as
                // UpgradeStarted; only UpgradeSetComplete, UpgradeSetFailed or Cancelled end the
                // loop.
                while (results.TryTake(out r, TimeSpan.FromSeconds(60)))
                {
                    if (r == UpdateResult.UpgradeSetComplete || r == UpdateResult.UpgradeSetFailed || r == UpdateResult.Cancelled)
                    {
                        return r;
                    }
                }
                return UpdateResult.None;
            }
            finally
            {
                // Stopping in finally keeps a failing start or assert from leaving this listener
                // attached while later tests run.
                info.StopListening();
            }
        }

        /// <summary>
        /// Runs start, which spawns the progress window (008, needs a display: xvfb-run), and
        /// returns what the window logged up to its shutdown.
        /// </summary>
        internal static string RunWindow(Action start)
        {
            // The log sits in the shared log folder, so deleting it first keeps lines from an
            // earlier window out of the result.
            string log = Path.Combine(WDSoftwareServicesLib.Log.LogFolder, "WDUpdateProgressApp.log");
            File.Delete(log);
            start();
            // The 60 second wait's result is ignored. A window that never logs Form1 Shutdown
            // yields whatever it wrote, or an empty string if there is no log, and the caller's
            // Contains check then fails.
            TestSupport.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("Form1 Shutdown"), 60);
            return File.Exists(log) ? File.ReadAllText(log) : string.Empty;
        }

        [Fact]
        public void AutoInstallFlagDayAndHourAreSetAndReadBack()
        {
            UpdateInfo info = new UpdateInfo();
            info.AutomaticUpdatesEnabled = true;
            info.InstallDayOfWeek = 4;
            // 30 is past the last hour of a day, so the readback below expects 23.
            info.InstallHourOfDay = 30;

            Assert.True(info.AutomaticUpdatesEnabled);
            Assert.True(info.communicationSuccessful);
            Assert.Equal(4, info.InstallDayOfWeek);
            // UpdateInfo clamps the hour before it sends it.
            Assert.Equal(23, info.InstallHourOfDay);
        }

        [Fact]
        public void GetAvailableComponentsListsWhatTheServerOffers()
        {
            ComponentRelease release = new UpdateInfo().GetAvailableComponents();

            Assert.Equal("1.1.0.0", release.Version);
            // Assert.Single checks that the release lists exactly one file and returns it for the
            // Id check.
            Assert.Equal("SampleTool", Assert.Single(release.Files).Id);
        }

        [Fact]
        public void UpdateFromFileRaisesProgressToTheEnd()
        {
            Assert.Equal(UpdateResult.UpgradeSetComplete, Follow(info => info.UpdateFromFile(Zip, false, false, true)));
            Assert.True(File.Exists(fixture.ToolFile));

            // Each of two listeners gets a progress report.
            var listeners = new BlockingCollection<int>();
            UpdateInfo two = new UpdateInfo();
            two.UpdateProgressEvent += (s, e) => listeners.Add(1);
            two.UpdateProgressEvent += (s, e) => listeners.Add(2);
            // The event is raised directly, with no service involved. The handlers add 1 and 2, so
            // only one delivery to each of them gives a sum of 3, in either order.
            two.RaiseUpdateProgress(0, 1, UpdateResult.UpgradeStarted, 0, 0, UpdateResult.None, "Installing");
            int first, second;
            Assert.True(listeners.TryTake(out first, 5000));
            Assert.True(listeners.TryTake(out second, 5000));
            Assert.Equal(3, first + second);
        }

        /// <summary>
        /// Once no progress report came for 3 s, a listening UpdateInfo turns the service's
        /// WDUpdateComplete alert into a progress event.
        /// </summary>
        [Fact]
        public void UpdateAlertBecomesProgressOnceReportsStop()
        {
            // The first update runs to completion, then the definitions are loaded from the test
            // folder. The 3.5 second sleep outlasts the 3 second quiet period, so the alert raised
            // next is turned into the progress event that Follow receives.
            Assert.Equal(UpdateResult.UpgradeSetComplete, Follow(info => info.UpdateFromFile(Zip, false, false, true)));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            WDSoftwareServicesLib.Registry.SetString("DALMEVIA System Config", "AlertDefinitionFilePath", Path.Combine(bin, "AlertDefinitions.xml"));
            TestSupport.AlertFiles.Reset();
            System.Threading.Thread.Sleep(3500);

            Assert.Equal(UpdateResult.UpgradeSetComplete, Follow(info => NORVENOR_Alert.RaiseAlert("WDUpdateComplete", source: "tests")));
            // Removing the alert keeps it out of alert lists in later tests.
            NORVENOR_Alert.RemoveAlert("WDUpdateComplete");
        }

        [Fact]
        public void UpdateAllRaisesProgressToTheEnd()
        {
            Assert.Equal(UpdateResult.UpgradeSetComplete, Follow(info => info.UpdateAllAvailableComponents(false, false, true)));
            Assert.True(File.Exists(fixture.ToolFile));
            // A fresh UpdateInfo reads the version, so no value kept by the instance that ran the
            // update can satisfy the check.
            Assert.Equal("1.1.0.0", new UpdateInfo().CurrentSoftwareVersion);
        }

        /// <summary>
        /// The dashboard's calls on exit: the progress window runs the update.
        /// </summary>
        [Fact]
        public void StaticUpdatesStartTheProgressWindow()
        {
            // -quiet -path in the window's log shows the static call passed those arguments, and
            // the tool file shows the window ran the install.
            Assert.Contains("-quiet -path", RunWindow(() => UpdateInfo.UpdateFromFileStatic(Zip, true, true, false)));
            Assert.True(File.Exists(fixture.ToolFile));

            // The second window runs from the state the first call left, and it must still log the
            // completed body.
            Assert.Contains("Form1 body: The update is complete.", RunWindow(() => UpdateInfo.UpdateAllStatic(false, true, false)));
            Assert.Equal("1.1.0.0", new UpdateInfo().CurrentSoftwareVersion);
        }

        [Fact]
        public void IsBootVolumeRebuildingFollowsTheRebuildAlert()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            WDSoftwareServicesLib.Registry.SetString("DALMEVIA System Config", "AlertDefinitionFilePath", Path.Combine(bin, "AlertDefinitions.xml"));
            WDSoftwareServicesLib.Registry.SetString("DALMEVIA System Config", "AlertStringFilePath", Path.Combine(bin, "AlertStrings.xml"));
            TestSupport.AlertFiles.Reset();
            // Removing the alert first makes the false result independent of earlier runs. Raising
            // it must return 0 and flip the result to true, and it is removed again afterwards.
            NORVENOR_Alert.RemoveAlert("WDBootVolumeRebuildAlert");
            Assert.False(UpdateInfo.IsBootVolumeRebuilding());

            Assert.Equal(0u, NORVENOR_Alert.RaiseAlert("WDBootVolumeRebuildAlert", null, null, null, "StorageStatusMonitor"));
            Assert.True(UpdateInfo.IsBootVolumeRebuilding());
            NORVENOR_Alert.RemoveAlert("WDBootVolumeRebuildAlert");
        }
    }
}
