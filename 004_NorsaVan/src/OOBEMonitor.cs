/*
 * Watches for a process named msoobe every three seconds on a background thread and, while it
 * runs, writes the computer name and an IPv4 address to the display through DisplayController. The
 * first time the process is seen, a second thread starts polling the power button every 100 ms; on
 * a press it starts an immediate shutdown and shows a shutdown message. Once the process is gone
 * and NorsaVan.HasMSOOBERan reports true, the monitor stores SetupDone through Registry.SetBool,
 * stops the button thread, calls PreInitialize on the service given to StartMonitoring and exits.
 * Both threads stop through one shared AutoResetEvent, and pwrBtnMonitorLock keeps a display
 * update from interleaving with a button press.
 */
using System;
using System.Threading;
using Microsoft.Win32;
using WDSoftwareServicesLib;

using WDHWLibDn;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Net;

namespace NorsaVan
{
    public class OOBEMonitor : IDisposable
    {
        protected DisplayController controller;
        protected NorsaVan svc;
        protected DisplayStringList DisplayStrings;
        /// <summary>
        /// Created lazily by the monitor thread, so it is null until that thread first runs, which
        /// is why StopMonitoring checks it.
        /// </summary>
        protected AutoResetEvent stopEvent;

        private Thread monitorThread;
        private Thread pwrBtnThread;
        /// <summary>
        /// Written by HWIsPowerButtonPressed through a ref under pwrBtnMonitorLock, and read by the
        /// monitor thread under the same lock before it updates the display.
        /// </summary>
        private bool bPwrBtnPressed;
        private object pwrBtnMonitorLock = new object();

        public OOBEMonitor()
        {
            DisplayStrings = DisplayStringList.GetInstance();
        }

        public bool Initialize()
        {
            return true;
        }

        public void Dispose()
        {
            StopMonitoring();
        }

        /// <summary>
        /// Starting again while the thread is alive does nothing. A thread that has already
        /// finished is replaced by a new one, because Thread.Start throws on a second call.
        /// </summary>
        public void StartMonitoring(ref NorsaVan s)
        {
            // Kept for the PreInitialize call made once setup finishes. A null service just skips
            // that call.
            svc = s;

            if (monitorThread == null || !monitorThread.IsAlive)
            {
                monitorThread = new Thread(MonitorThreadFunc);
            }

            if (monitorThread.IsAlive)
                return;

            monitorThread.Start();
        }

        /// <summary>
        /// The stop event is an AutoResetEvent, so one Set releases only one waiter; each thread it
        /// releases sets it again for the other. The power button thread is joined before the
        /// monitor thread, and both poll the same event.
        /// </summary>
        public void StopMonitoring()
        {
            if ((monitorThread != null) && monitorThread.IsAlive)
            {
                if (stopEvent != null)
                {
                    stopEvent.Set();
                }
                if ((pwrBtnThread != null) && pwrBtnThread.IsAlive)
                {
                    pwrBtnThread.Join();
                }
                monitorThread.Join();
            }
        }

        private string GetIPAddress()
        {
            // Stays empty when name resolution fails or no four-byte address is listed.
            string ip = "";
            string strHostName;
            IPHostEntry ipEntry = null;

            try
            {
                // Get hostentry 
                strHostName = System.Net.Dns.GetHostName();
                ipEntry = System.Net.Dns.GetHostEntry(strHostName);
            }
            catch (Exception ex)
            {
                Log.Warning("Unable to get IP address : {0}", ex.Message);
            }

            if (ipEntry != null)
            {
                try
                { 
                    IPAddress[] addr = ipEntry.AddressList;

                    for (int i = 0; i < addr.Length; i++)
                    {
                        byte[] octets = addr[i].GetAddressBytes();
                        // Four address bytes mark an IPv4 address. The loop does not stop at the
                        // first one, so with several IPv4 entries the last in AddressList is
                        // returned.
                        if (octets.Length == 4)
                        {
                            ip = addr[i].ToString();
                            Log.Debug("IPv4 Address: {0} ", ip);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning("Error getting IP address : {0}", ex.Message);
                }
            }
            return ip;
        }

        private string GetHostName()
        {
            RegistryKey rk = null;
            string hostName = "";

            try
            {
                rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\ComputerName\ComputerName");
                // If the key does not exist, OpenSubKey returns null and this call throws. The
                // catch turns that into an empty host name.
                hostName = (string)rk.GetValue("ComputerName");
            }
            catch (Exception)
            {
                Log.Warning("Unable to get Computername key value");
            }
            finally
            {
                // Closed in finally, so the key handle is released even when reading the value
                // fails.
                if (rk != null)
                    rk.Close();
            }


            return hostName;
        }

        private void MonitorThreadFunc()
        {
            // The event is reused across restarts. Reset clears a signal left by an earlier
            // StopMonitoring, so the new thread does not exit on its first wait.
            if (stopEvent == null)
            {
                stopEvent = new AutoResetEvent(false);
            }
            else
            {
                stopEvent.Reset();
            }

            controller = DisplayController.GetInstance();

            controller.Clear();
            
            bool setupDone = false;
            string hostName = "";
            string ip = "";
            bool msOOBERan = false;

            Log.Info("In OOBE Monitor thread.");

            while (!setupDone)
            {
                // The three-second wait is also the poll interval. On a stop signal the event is
                // set again because this wait consumed it, and the power button thread may still
                // need it.
                if (stopEvent.WaitOne(3000))
                {
                    stopEvent.Set();
                    break;
                }

                Process[] pa = null;
                try
                {
                    pa = Process.GetProcessesByName("msoobe");
                }
                catch (Exception ex)
                {
                    Log.Warning("Exception getting msoobe process name - {0}", ex.Message);
                }

                // Exactly one matching process counts as running. Zero matches, several matches or
                // a failed lookup (pa null) fall through to the else branch.
                if (pa != null && pa.Length == 1)
                {
                    Log.Debug("Detected msoobe running.");

                    // msOOBERan is local to the thread, so the flag is written once per monitor
                    // run, not on every poll.
                    if (!msOOBERan)
                    {
                        msOOBERan = true;
                        WDSoftwareServicesLib.Registry.SetBool("Setup", "MSOOBERan", msOOBERan);
                    }

                    //create thread to monitor the pwr button ...
                    if (pwrBtnThread == null)
                    {
                        bPwrBtnPressed = false;
                        pwrBtnThread = new Thread(PowerButtonMonitorThreadFunc);
                        pwrBtnThread.Start();
                    }

                    lock (pwrBtnMonitorLock)
                    {
                        // Dont update text if power button pressed meanwhile...
                        if (!bPwrBtnPressed)
                        {
                            hostName = GetHostName();
                            ip = GetIPAddress();
                            controller.SetText(StringId.HostName, hostName);
                            controller.SetText(StringId.IpAddress, ip);
                        }
                    }
                }
                else if (NorsaVan.HasMSOOBERan())
                {
                    // Set wakes the button thread, which sets the event again as it exits. That
                    // leftover signal is not waited on here, because this loop ends right after.
                    if ((pwrBtnThread != null) && pwrBtnThread.IsAlive)
                    {
                        stopEvent.Set();
                        pwrBtnThread.Join();
                    }
                    WDSoftwareServicesLib.Registry.SetBool("Setup", "SetupDone", true);
                    setupDone = true;
                    Log.Info("SetupDone is set");

                    if (svc != null)
                    {
                        Log.Info("Calling service.PreInitialize()");
                        svc.PreInitialize();
                    }
                }
            }

            Log.Info("Exiting OOBEMonitor thread");
        }

        private void PowerButtonMonitorThreadFunc()
        {
            IntPtr hwLib = IntPtr.Zero;
            try
            {
                hwLib = WDHWLib.HWOpenHandle();
            }
            catch (Exception ex)
            {
                Log.Error("PowerButtonMonitorThreadFunc: Unable to open HWLib handle: {0}", ex);
                hwLib = IntPtr.Zero;
                return;
            }

            while (!bPwrBtnPressed)
            {
                // A 100 ms poll. Setting the event again keeps the stop signal for the monitor
                // thread, which waits on the same event.
                if (stopEvent.WaitOne(100))
                {
                    stopEvent.Set();
                    break;
                }

                lock (pwrBtnMonitorLock)
                {
                    // Holding pwrBtnMonitorLock here means the monitor thread cannot write the
                    // host name and IP between reading the press and showing the shutdown text.
                    WDHWLib.HWStatus status = WDHWLib.HWIsPowerButtonPressed(hwLib, ref bPwrBtnPressed);
                    if (status == WDHWLib.HWStatus.HW_OK && bPwrBtnPressed)
                    {
                        Log.Info("Detected power button press");

                        if (InitiateShutdown())
                        {
                            try
                            {
                                controller.SetText(StringId.HostName, DisplayStrings.Line("InitialConfigShutdown", 0));
                            }
                            catch (Exception ex)
                            {
                                Log.Warning("PowerButtonMonitorThreadFunc: Unable to set text to LCD: {0}", ex);
                            }
                        }
                        // Leaves the loop after a press whether or not the shutdown started.
                        break;
                    }
                }
            }
            // Reached after both a press and a stop signal, so the handle opened above is released
            // either way.
            if (hwLib != IntPtr.Zero)
            {
                WDHWLib.HWCloseHandle(hwLib);
            }
        }

        private bool InitiateShutdown()
        {
            try
            {
                // Runs the shutdown command with a zero-second delay. A true result means only
                // that the process was launched.
                Process.Start("shutdown", "/s /t 0");
            }
            catch (Exception ex)
            {
                Log.Error("Cannot initiate shutdown of system!: {0}", ex);
                return false;
            }
            return true;
        }
    }
}
