/*
 * Runs the LCD service as a separate mono process and checks what it shows and writes. xUnit
 * builds a new instance for each test. The constructor points SENTINEL_WMI_STORE and
 * SENTINEL_HW_DIR at a fresh temp folder and sets the registry values the service reads. Start
 * then launches the process with redirected streams, and Dispose stops it through its console or
 * kills it. Tests read the display by polling lcd.txt through Rows and Shows, press keys by
 * writing the buttons file, and change state through the WMI tool, alert calls or a WCF channel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using VelteDor;
using Xunit;

namespace Sentinel.Tests
{
    /// <summary>
    /// 004's LCD service as the README starts it (NorsaVan.exe -d), on a freshly seeded WMI store
    /// and its own device folder; the tests read the LCD stand-in's rows (lcd.txt), press buttons
    /// (buttons) and change the store with WmiTool or 002's alert calls. The host name and the
    /// addresses are those of stubs/System.Management/seed.xml.
    /// </summary>
    public class NorsaVanTests : IDisposable
    {
        private const string NS = "root\\WD_Technologies";
        /// <summary>
        /// Folder of the test assembly, from which the service executable and the XML definition
        /// files are taken.
        /// </summary>
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string hwDir;
        /// <summary>
        /// Service standard output: the reader thread appends to it and tests read it, so both
        /// sides lock it.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();
        /// <summary>
        /// Null until Start runs, so Dispose skips it when a test fails before starting the
        /// service.
        /// </summary>
        private Process service;

        public NorsaVanTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sentinel-tests", "norsavan-" + Path.GetRandomFileName());
            hwDir = Path.Combine(dir, "hw");
            Directory.CreateDirectory(hwDir);
            // The child process inherits these variables, because ProcessStartInfo copies the
            // current environment by default.
            Environment.SetEnvironmentVariable("SENTINEL_WMI_STORE", Path.Combine(dir, "wmi"));
            Environment.SetEnvironmentVariable("SENTINEL_HW_DIR", hwDir);
            WDSoftwareServicesLib.Registry.SetString("DALMEVIA System Config", "AlertDefinitionFilePath", Path.Combine(Bin, "AlertDefinitions.xml"));
            WDSoftwareServicesLib.Registry.SetString("LcdService", "DisplayStringsFilePath", Path.Combine(Bin, "LcdDisplayStrings.xml"));
            // A long TimeToLCDOff keeps the backlight on in most tests; the backlight test lowers
            // it before Start.
            WDSoftwareServicesLib.Registry.SetValue("LcdService", "TimeToLCDOff", 600000);
            // SetupDone true skips the first-setup path, and the two setup tests clear it before
            // Start.
            WDSoftwareServicesLib.Registry.SetBool("Setup", "SetupDone", true);
        }

        public void Dispose()
        {
            if (service != null)
            {
                // Stopping through the console lets the service clear the LCD and exit by itself;
                // Kill is used only when it has not exited within 30 seconds.
                if (!service.HasExited && !Stop())
                {
                    service.Kill();
                }
                service.Dispose();
            }
        }

        private void Start()
        {
            // Standard input is redirected so that Stop can press Enter in the service's console.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "NorsaVan.exe") + "\" -d")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Lets Mono map Windows-style paths, ignoring case and backslashes.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            service = new Process { StartInfo = psi };
            service.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            service.ErrorDataReceived += (s, e) => { };
            service.Start();
            // Both redirected streams are read asynchronously, and standard error is discarded, so
            // a full pipe cannot stall the service.
            service.BeginOutputReadLine();
            service.BeginErrorReadLine();
        }

        /// <summary>Presses Enter in the service's console, which stops it.</summary>
        private bool Stop()
        {
            service.StandardInput.WriteLine();
            // False when the service has not exited within 30 seconds.
            return service.WaitForExit(30000);
        }

        /// <summary>
        /// Returns no rows while lcd.txt is missing or cannot be read, so callers that poll simply
        /// try again.
        /// </summary>
        private string[] Rows()
        {
            try
            {
                return File.ReadAllLines(Path.Combine(hwDir, "lcd.txt"));
            }
            catch (IOException)
            {
                return new string[0];
            }
        }

        /// <summary>Asserts on the read that ended the wait: a later read may find the file as the LCD rewrites it.</summary>
        private void Shows(params string[] rows)
        {
            string[] seen = null;
            // seen keeps the rows from the last poll whether the wait succeeded or not, so the
            // assertion reports what the screen actually held.
            TestSupport.WaitFor(() => (seen = Rows()).SequenceEqual(rows), 30);
            Assert.Equal(rows, seen);
        }

        private void Press(string button)
        {
            File.WriteAllText(Path.Combine(hwDir, "buttons"), button);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Fails the test when the condition does not hold in time.
            Assert.True(TestSupport.WaitFor(condition, 30));
        }

        /// <summary>Raises the alert as a monitor does; the definition is added where another test's file is cached.</summary>
        private static void Raise(string alertId)
        {
            // The definition list is a shared instance, so an ID is added only when it is not
            // already there.
            AlertDefinitionList defs = AlertDefinitionList.GetInstance();
            if (defs.GetDefinition(alertId) == null)
            {
                defs.AlertDefinitions.Add(new AlertDefinition { AlertID = alertId });
            }
            // The alert ID is passed as the first three arguments, and RaiseAlert must return 0.
            Assert.Equal(0u, NORVENOR_Alert.RaiseAlert(alertId, alertId, alertId, null, "Sentinel.Tests"));
        }

        [Fact]
        public void StartShowsInitializingThenTheHostNameAndEachAddress()
        {
            Start();
            // The second row moves from one address to the next under the same host name.
            Shows("sentinel", "192.168.1.20");
            Shows("sentinel", "192.168.2.20");
            lock (output)
            {
                // The initializing text is checked only in the console output, because by now
                // lcd.txt shows the host page.
                Assert.Contains("LCD |Initializing...|", output.ToString());
            }
        }

        [Fact]
        public void DownAndUpMoveThroughTheEnabledPages()
        {
            Start();
            Shows("sentinel", "192.168.1.20");
            // Down moves from the host page to the drive count (6 in the seeded store), and a
            // second press wraps back to the host page, where only the first row is checked
            // because the address row changes.
            Press("down");
            Shows("Drives:", "6");
            Press("down");
            WaitFor(() => Rows().FirstOrDefault() == "sentinel");
            Press("up");
            Shows("Drives:", "6");
        }

        [Fact]
        public void DriveCountPageCountsAgainWhenADriveIsRemoved()
        {
            Start();
            Shows("sentinel", "192.168.1.20");
            Press("down");
            Shows("Drives:", "6");
            // One disk is deleted from the store, and the page must show the new count without a
            // key press.
            TestSupport.Wmi("delete " + NS + " NORVENOR_PhysicalDisk ObjectId={PD-3}");
            Shows("Drives:", "5");
        }

        [Fact]
        public void AlertRaisedInWmiBringsItsPageUpAndClearingTakesItAway()
        {
            Start();
            Shows("sentinel", "192.168.1.20");
            Raise("WDDriveFailedAlert");
            Shows("Drive failed", "Check dashboard");
            // With the alert removed its page goes away, and the display returns to the host page.
            NORVENOR_Alert.RemoveAlert("WDDriveFailedAlert");
            WaitFor(() => Rows().FirstOrDefault() == "sentinel");
        }

        [Fact]
        public void RebuildingVolumeWithARunningJobShowsItsPercent()
        {
            Start();
            Shows("sentinel", "192.168.1.20");
            // The virtual disk's status is changed before the alert is raised, so the rebuild page
            // has a running job and shows its percentage.
            TestSupport.Wmi("set " + NS + " NORVENOR_VirtualDisk ObjectId={VD-DATA} OperatingStatus=36866");
            Raise("WDVolumeRebuildAlert");
            Shows("Volume rebuild", "Progress 40 %");
        }

        [Fact]
        public void BacklightGoesOffAfterTimeToLcdOffAndOnAtAPress()
        {
            // The short timeout must be in the registry before the service starts.
            WDSoftwareServicesLib.Registry.SetValue("LcdService", "TimeToLCDOff", 2000);
            Start();
            Shows("sentinel", "192.168.1.20");
            // The backlight value drops to 0 after the timeout and returns to 100 at any button
            // press.
            WaitFor(() => TestSupport.HwState(hwDir, "lcd.backlight") == "0");
            Press("down");
            WaitFor(() => TestSupport.HwState(hwDir, "lcd.backlight") == "100");
        }

        [Fact]
        public void AfterFirstSetupTheServiceShowsItsPagesAndMarksSetupDone()
        {
            // Setup not done but MSOOBERan already true: the service must still show its pages and
            // write SetupDone true.
            WDSoftwareServicesLib.Registry.SetBool("Setup", "SetupDone", false);
            WDSoftwareServicesLib.Registry.SetBool("Setup", "MSOOBERan", true);
            Start();
            Shows("sentinel", "192.168.1.20");
            Assert.True(WDSoftwareServicesLib.Registry.GetBool("Setup", "SetupDone", false));
        }

        [Fact]
        public void EnterStopsTheServiceWhileFirstSetupRuns()
        {
            WDSoftwareServicesLib.Registry.SetBool("Setup", "SetupDone", false);
            WDSoftwareServicesLib.Registry.SetBool("Setup", "MSOOBERan", false);
            // A process named as the setup program that the service watches for.
            string setup = Path.Combine(hwDir, "msoobe");
            // A copy of sleep run for 60 seconds keeps a process with the watched name alive while
            // the service starts.
            File.Copy("/bin/sleep", setup);
            using (Process oobe = Process.Start(setup, "60"))
            {
                try
                {
                    Start();
                    // The service sets MSOOBERan while the setup process runs, and Enter must
                    // still stop it within 30 seconds.
                    WaitFor(() => WDSoftwareServicesLib.Registry.GetBool("Setup", "MSOOBERan", false));
                    Assert.True(Stop());
                }
                finally
                {
                    // Killed in finally so the sleep process does not outlive a failed test.
                    oobe.Kill();
                }
            }
        }

        [Fact]
        public void EnterStopsTheServiceAndClearsTheLcd()
        {
            Start();
            Shows("sentinel", "192.168.1.20");
            Assert.True(Stop());
            // Once stopped, the display file holds two empty rows.
            Assert.Equal(new[] { "", "" }, Rows());
        }

        [Fact]
        public void AlertRaisedOverWcfShowsItsPage()
        {
            Start();
            Shows("sentinel", "192.168.1.20");
            // An unsecured TCP channel to the service's endpoint; an alert reported over it must
            // bring up the same page as one raised in the store.
            ChannelFactory<NorsaVan.INorsaVan> factory = new ChannelFactory<NorsaVan.INorsaVan>(
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:8741/NorsaVan");
            factory.CreateChannel().AlertRaised("WDDriveFailedAlert");
            factory.Close();
            Shows("Drive failed", "Check dashboard");
        }
    }
}
