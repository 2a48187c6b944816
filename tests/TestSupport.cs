using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VelteDor;
using Xunit;

namespace Sentinel.Tests
{
    /// <summary>What several test classes share: waiting, a free port, the device state, the WmiTool command, 002's cached alert files.</summary>
    internal static class TestSupport
    {
        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>A TCP port on the loopback that nothing listens on.</summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>A value the programs set in the device folder's state.ini (stubs/WDHWLibDn), or null.</summary>
        public static string HwState(string dir, string key)
        {
            string path = Path.Combine(dir, "state.ini");
            string line = File.Exists(path) ? File.ReadAllLines(path).FirstOrDefault(l => l.StartsWith(key + "=")) : null;
            return line == null ? null : line.Substring(key.Length + 1);
        }

        /// <summary>Runs WmiTool; Mono splits its command line by shell rules, so backslashes are doubled there.</summary>
        public static void Wmi(string args)
        {
            string tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WmiTool.exe");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + tool + "\" " + args.Replace("\\", "\\\\"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, args + ": " + output);
            }
        }

        /// <summary>Clears 002's cached alert files, so the next read takes the files the registry names.</summary>
        public class AlertFiles : AlertStringList
        {
            private class Definitions : AlertDefinitionList
            {
                public static void Reset() { _alertDefinitions = null; }
            }

            public static void Reset()
            {
                Definitions.Reset();
                _AlertStrings = null;
            }
        }
    }
}
