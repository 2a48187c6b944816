/*
 * Runs as a Windows service whose start and stop build, start and tear down the health monitors.
 * StartMonitors fills the list under monitorLock, then starts each monitor outside the lock with
 * parameters pointing back to this host. GetMonitor serves lookups from that list by name.
 * StopMonitors empties the list under the lock and stops the copied monitors last to first.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using WDSoftwareServicesLib;

namespace PelvaRen
{
    /// <summary>
    /// The health monitor service: creates the monitors, starts them in order (the storage status
    /// monitor before the LED manager that subscribes to it), stops them in reverse, and lets a
    /// monitor find another by name.
    /// </summary>
    public class PelvaRenHost : ServiceBase
    {
        protected List<BaseMonitor> monitors = new List<BaseMonitor>();
        protected object monitorLock = new object();

        public PelvaRenHost()
        {
            this.ServiceName = "PelvaRen";
        }

        protected override void OnStart(string[] args)
        {
            StartMonitors();
        }

        protected override void OnStop()
        {
            StopMonitors();
        }

        public void StartMonitors()
        {
            lock (monitorLock)
            {
                // The order here is the start order and, reversed, the stop order.
                monitors.Add(new StorageStatusMonitor());
                monitors.Add(new DriveSMARTMonitor());
                monitors.Add(new DriveCategoryMonitor());
                monitors.Add(new StorageAutoRAIDMonitor());
                monitors.Add(new NetworkCategoryMonitor());
                monitors.Add(new AudibleAlertMonitor());
                monitors.Add(new LEDManager());
                monitors.Add(new DrivePresenceMonitor());
            }

            foreach (BaseMonitor m in monitors)
            {
                Log.Info("Starting {0}", m.Name);
                // Each monitor gets its own MonitorParameters; monitors earlier in the list are
                // already running when later ones start.
                m.Start(new MonitorParameters { service = this });
            }
        }

        public void StopMonitors()
        {
            List<BaseMonitor> started;
            lock (monitorLock)
            {
                // Copied and then cleared, so GetMonitor returns null for every name once stopping
                // begins.
                started = new List<BaseMonitor>(monitors);
                monitors.Clear();
            }

            for (int i = started.Count - 1; i >= 0; i--)
            {
                Log.Info("Stopping {0}", started[i].Name);
                started[i].Stop();
            }
        }

        public BaseMonitor GetMonitor(string name)
        {
            lock (monitorLock)
            {
                // The first monitor whose name matches exactly, with case counted; null when none
                // matches.
                return monitors.Find(m => m.Name == name);
            }
        }
    }
}
