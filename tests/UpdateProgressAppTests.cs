/*
 * Runs the progress window executable under mono and follows it through the Form1 lines it writes
 * to stderr. Run collects the text after each Form1 marker and stops waiting shortly after a body
 * line starts with the expected last text. It then gives the process three seconds to exit before
 * killing it. The tests compare the collected lines, often only the last three or four, with the
 * window's expected sequence, and check the fixture's tool file to see whether the install took
 * effect.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Sentinel.Tests
{
    /// <summary>
    /// The update progress window (008 WDUpdateProgressApp.exe: UpdateThread driving Form1) run against
    /// the update service of UpdateServiceFixture. Form1 logs what it shows, so each test reads the
    /// window's texts from the program's stderr. WinForms needs a display: run the tests under xvfb-run.
    /// </summary>
    [Collection("UpdateService")]
    public class UpdateProgressAppTests
    {
        /// <summary>
        /// Resolved four folders above the test binaries, so the window's Debug build must sit
        /// beside this project.
        /// </summary>
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "008_WDUpdateProgressApp", "bin", "Debug", "WDUpdateProgressApp.exe");
        private readonly UpdateServiceFixture fixture;

        public UpdateProgressAppTests(UpdateServiceFixture fixture)
        {
            this.fixture = fixture;
            fixture.Reset();
        }

        /// <summary>
        /// Runs the window until a second after it shows a body text starting with last (or until
        /// it exits), then closes it; returns what Form1 logged.
        /// </summary>
        private static List<string> Run(string last, Action started, params string[] args)
        {
            var lines = new BlockingCollection<string>();
            // Each argument is wrapped in quotes, so a path with spaces stays one argument.
            var psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            using (Process app = Process.Start(psi))
            {
                // A null Data marks the end of stderr and completes the collection, so the loop
                // below stops as soon as the window exits.
                app.ErrorDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); else lines.CompleteAdding(); };
                app.BeginErrorReadLine();
                started?.Invoke();
                var seen = new List<string>();
                bool end = false;
                string line;
                // Each line is awaited for up to 120 seconds until the last body text appears,
                // then for 1 second, so lines logged just after it, such as PrepareToClose and the
                // final progress, are still collected. TryTake also returns false once the
                // collection is complete and empty.
                while (lines.TryTake(out line, TimeSpan.FromSeconds(end ? 1 : 120)))
                {
                    // The 7 is the length of " Form1 ", so "... Form1 body: x" is stored as "body:
                    // x".
                    int at = line.IndexOf(" Form1 ");
                    if (at >= 0)
                    {
                        seen.Add(line.Substring(at + 7));
                        end |= seen.Last().StartsWith("body: " + last);
                    }
                }
                // Without -quiet the window can stay open after its end text, so it is killed
                // unless it exits within three seconds.
                if (!app.WaitForExit(3000))
                {
                    app.Kill();
                }
                return seen;
            }
        }

        private string Zip
        {
            get { return Path.Combine(fixture.PackageFolder, "SampleTool-1.1.0.0.zip"); }
        }

        [Fact]
        public void PathShowsTheStepsAndTheProgressToTheEnd()
        {
            // The last three entries must be, in order, the completed body, PrepareToClose and a
            // final progress line.
            List<string> seen = Run("The update is complete.", null, "-path", Zip);

            Assert.Contains("body: Updating from " + Zip + "...", seen);
            Assert.Contains("body: Extracting files...", seen);
            Assert.Contains("progress: 1 of 1 done", seen);
            Assert.Equal(new[] { "body: The update is complete.", "PrepareToClose", "progress: 1 of 1 done" }, seen.Skip(seen.Count - 3));
            Assert.True(File.Exists(fixture.ToolFile));
        }

        [Fact]
        public void AllInstallsTheServersUpdate()
        {
            List<string> seen = Run("The update is complete.", null, "-all");

            // Only the start and end of the request line are matched, which leaves the server's
            // port open.
            Assert.Contains(seen, l => l.StartsWith("subtext: Requesting file from URL (http://127.0.0.1:") && l.EndsWith("/Sentinel-1.1.0.0.zip)"));
            Assert.Contains("body: Upgrading Sample tool - 1 of 1", seen);
            // The completed body must be third from last, before the two closing lines; the
            // registry version shows the install took effect.
            Assert.Equal("body: The update is complete.", seen[seen.Count - 3]);
            Assert.Equal("1.1.0.0", WDSoftwareServicesLib.Registry.GetString("", "Version", null));
        }

        [Fact]
        public void MonitorFollowsAnUpdateAClientStarted()
        {
            // The started callback runs after the window process starts. It waits 8 seconds, then
            // has the in-process client begin the install, so the -monitor window only watches.
            using (UpdateClient client = new UpdateClient())
            {
                // The window registers its callback in the first seconds after it starts.
                List<string> seen = Run("The update is complete.", () => { Thread.Sleep(8000); client.Service.UpdateFromFile(Zip, false); }, "-monitor");

                // A body beginning "Installing install.sh" shows the monitor received the
                // service's per-step progress.
                Assert.Contains(seen, l => l.StartsWith("body: Installing install.sh"));
                Assert.Equal("body: The update is complete.", seen[seen.Count - 3]);
            }
        }

        [Fact]
        public void QuietClosesItselfAtTheEnd()
        {
            // "never shown" never matches, so Run keeps collecting until the window's stderr
            // closes. With -quiet, Shutdown must be the last of the final four lines.
            List<string> seen = Run("never shown", null, "-path", Zip, "-quiet");

            Assert.Equal(new[] { "body: The update is complete.", "PrepareToClose", "progress: 1 of 1 done", "Shutdown" }, seen.Skip(seen.Count - 4));
        }

        [Fact]
        public void AFailedUpdateShowsTheFailure()
        {
            // The empty folder exists, so the window accepts it, but it holds no package. The
            // update fails, progress still reaches 1 of 1, and nothing is installed.
            string empty = Path.Combine(fixture.Root, "nothing");
            Directory.CreateDirectory(empty);

            List<string> seen = Run("The update failed.", null, "-path", empty);

            Assert.Contains("body: The update failed.", seen);
            Assert.Contains("progress: 1 of 1 done", seen);
            Assert.False(File.Exists(fixture.ToolFile));
        }

        [Fact]
        public void APathThatDoesNotExistShowsTheError()
        {
            string missing = Path.Combine(fixture.Root, "missing.zip");

            // For a missing path the window shows an error subtext naming the path, then ends with
            // the usage text as its last body.
            List<string> seen = Run("Usage: ", null, "-path", missing);

            Assert.Contains("subtext: Error: path " + missing + " does not exist.", seen);
            Assert.StartsWith("body: Usage: ", seen.Last());
        }
    }
}
