/*
 * Runs the command-line update client as a separate mono process against the collection's update
 * service and checks what it prints and its exit codes. xUnit builds a new instance for each test,
 * and the constructor resets the fixture each time, so every test starts from the fixture's reset
 * state. Start locates and launches the client, and Run waits for it and returns its stdout. The
 * monitor test pairs an in-process UpdateClient, which starts an update, with a client process in
 * -monitor mode that only follows that update.
 */
extern alias UpdateSvc;

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Svc = UpdateSvc::WDUpdateService;

namespace Sentinel.Tests
{
    /// <summary>
    /// The command-line client (010 WDUpdateServiceClient.exe, run under mono) against the update
    /// service of UpdateServiceFixture, on the endpoint of the client's App.config.
    /// </summary>
    [Collection("UpdateService")]
    public class UpdateClientTests
    {
        /// <summary>
        /// Supplied by xUnit through the UpdateService collection; its package folder, root and
        /// tool file locate the inputs and the installed result.
        /// </summary>
        private readonly UpdateServiceFixture fixture;

        public UpdateClientTests(UpdateServiceFixture fixture)
        {
            this.fixture = fixture;
            // Without this reset, a tool installed by an earlier test would make the later
            // File.Exists checks depend on the order the tests run in.
            fixture.Reset();
        }

        /// <summary>
        /// Climbs four folders from the test binaries to find the client's Debug build, then starts
        /// it under mono with both streams redirected; MONO_IOMAP=all lets Mono resolve
        /// Windows-style paths and case differences.
        /// </summary>
        private static Process Start(string args)
        {
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..",
                "010_WDUpdateServiceClient", "bin", "Debug", "WDUpdateServiceClient.exe"));
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        private static int Run(string args, out string output)
        {
            using (Process process = Start(args))
            {
                // Stderr is drained and dropped, so a full error pipe cannot stall the client
                // while this method waits on stdout.
                process.ErrorDataReceived += (s, e) => { };
                process.BeginErrorReadLine();
                // A window the client spawned holds its output open until the window ends.
                Task<string> read = process.StandardOutput.ReadToEndAsync();
                // The client gets two minutes and the output read a further minute; if either runs
                // out, the assert fails before ExitCode is read from a process that has not
                // exited.
                Assert.True(process.WaitForExit(120000) && read.Wait(60000), "client or its window did not exit");
                output = read.Result;
                return process.ExitCode;
            }
        }

        [Fact]
        public void GetPrintsTheAvailableComponents()
        {
            string output;
            Run("-get", out output);

            Assert.Contains("Received 1 available components...", output);
            Assert.Contains("Component: Sample tool  available ver:1.1.0.0  installed ver:1.0.0.0 newgreater:True", output);
        }

        [Fact]
        public void PathInstallsAPackageAndExitsZeroOrThreeOnFailure()
        {
            string output;
            // Exit code 0, UpgradeSetComplete and the tool file on disk together show the zip was
            // installed.
            Assert.Equal(0, Run("-path \"" + Path.Combine(fixture.PackageFolder, "SampleTool-1.1.0.0.zip") + "\"", out output));
            Assert.Contains("[UpgradeSetComplete]", output);
            Assert.True(File.Exists(fixture.ToolFile));

            // This folder exists, so it passes the client's existence check, but it holds no
            // package; the update fails and the client exits with code 3.
            string empty = Path.Combine(fixture.Root, "no-packages");
            Directory.CreateDirectory(empty);
            Assert.Equal(3, Run("-path \"" + empty + "\"", out output));
            Assert.Contains("[UpgradeSetFailed]", output);
        }

        [Fact]
        public void AllInstallsWhatTheServerOffers()
        {
            string output;
            Assert.Equal(0, Run("-all", out output));
            Assert.True(File.Exists(fixture.ToolFile));
            // After -all, the empty key name must read the offered release's version, 1.1.0.0.
            Assert.Equal("1.1.0.0", WDSoftwareServicesLib.Registry.GetString("", "Version", null));
        }

        [Fact]
        public void MonitorFollowsAnUpdateThatAnotherClientStarted()
        {
            // The client connects first: Mono's net.tcp listener may lose one of two connections that come at once.
            using (UpdateClient client = new UpdateClient())
            using (Process monitor = Start("-monitor"))
            {
                // The monitor registers its callback once connected; give it that moment.
                Thread.Sleep(3000);
                // The in-process client starts the install, and WaitForEnd blocks until the update
                // ends, so the monitor only observes an update it did not start.
                client.Service.UpdateFromFile(Path.Combine(fixture.PackageFolder, "SampleTool-1.1.0.0.zip"), false);
                Assert.Equal(Svc.UpdateResult.UpgradeSetComplete, client.WaitForEnd());

                // The monitor must exit by itself within 30 seconds with code 0 and print
                // Finished.; its stdout is read only after it has exited.
                Assert.True(monitor.WaitForExit(30000));
                string output = monitor.StandardOutput.ReadToEnd();
                Assert.Equal(0, monitor.ExitCode);
                Assert.Contains("Finished.", output);
            }
        }

        [Fact]
        public void SpawnStartsTheProgressWindowThatFollowsTheUpdate()
        {
            string output = null;
            // RunWindow clears the window's log, runs the client with -spawn, and waits for the
            // window to log its shutdown. The client's output shows the arguments it gave the
            // window, and the log shows the window reached the completed state.
            string log = UpdateInfoTests.RunWindow(() => Assert.Equal(0, Run("-path \"" + Path.Combine(fixture.PackageFolder, "SampleTool-1.1.0.0.zip") + "\" -spawn", out output)));

            Assert.Contains("Spawn args -monitor -quiet", output);
            Assert.Contains("Form1 body: The update is complete.", log);
        }

        [Fact]
        public void BadArgumentsPrintTheUsageAndDoNothing()
        {
            string output;
            // Each bad call exits 0 after printing usage or an error: no arguments, two actions at
            // once, and a -path to a file that does not exist. The last check shows none of them
            // installed anything.
            Assert.Equal(0, Run("", out output));
            Assert.Contains("[-path <filename> | -all | -get | -clear] [-over] [-spawn]", output);
            Assert.Equal(0, Run("-get -all", out output));
            Assert.Contains("[-path <filename> | -all | -get | -clear]", output);
            Assert.Equal(0, Run("-path " + Path.Combine(fixture.Root, "missing.zip"), out output));
            Assert.Contains("does not exist", output);
            Assert.False(File.Exists(fixture.ToolFile));
        }
    }
}
