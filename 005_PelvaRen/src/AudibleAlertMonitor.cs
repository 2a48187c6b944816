/*
 * Drives the audible alarm from two WMI event sources: a change to the AudibleAlert registry key,
 * or a NORVENOR_AlertIndication event. Both event handlers only set an AutoResetEvent. A dedicated
 * worker thread waits on those events and the terminate event, and on each wake-up re-reads the
 * alarm settings and the alert list to decide whether the shared ContinuousBeeper plays critical,
 * warning or nothing. Start launches the worker and then the two watchers; Stop tears down the
 * watchers before signalling the worker and waiting for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Management;
using VelteDor;
using WDSoftwareServicesLib;

namespace PelvaRen
{
    class AudibleAlertMonitor : BaseMonitor
    {
        /// <summary>
        /// Held for the whole of AudibleAlertChange, so a watcher pause, its evaluation and the
        /// restart always run as one unit.
        /// </summary>
        private volatile object changeLock = new Object();
        private volatile Thread workerThread;
        private volatile bool threadRunning;
        private volatile AutoResetEvent terminateEvent;
        private volatile AutoResetEvent keyChangeEvent;
        private volatile AutoResetEvent alertEvent;
        /// <summary>
        /// The order matters because WaitHandle.WaitAny returns the lowest signalled index, so
        /// termination wins over pending changes. Each AutoResetEvent clears when it releases the
        /// wait, so several Set calls made before the worker wakes up lead to a single evaluation.
        /// </summary>
        private volatile AutoResetEvent[] changeWaitEvents;

        private volatile ManagementEventWatcher watcher = null;
        protected EventListener alertListener = null;      // for alert indication events

        /// <summary>
        /// Owned by this monitor alone; only AudibleAlertChange, on the worker thread, switches it
        /// between critical, warning and silent.
        /// </summary>
        private volatile ContinuousBeeper beeper = new ContinuousBeeper();

        public AudibleAlertMonitor()
            : base("AudibleAlertMonitor")
        {
            terminateEvent = new AutoResetEvent(false);
            keyChangeEvent = new AutoResetEvent(false);
            alertEvent = new AutoResetEvent(false);
            changeWaitEvents = new AutoResetEvent[] { terminateEvent, keyChangeEvent, alertEvent };
        }

        protected void StartAlertNotificationQuery()
        {
            try
            {
                ManagementScope scope1 = VelteDor.Cim.GetScope();
                WqlEventQuery query1 = new WqlEventQuery("NORVENOR_AlertIndication");
                // Every alert indication event is routed to AlertRaiseEvent; any failure while
                // building or starting the listener is logged, and the monitor then runs without
                // alert notifications.
                alertListener = new EventListener(scope1, query1, new EventListener.EventHandler(AlertRaiseEvent), 0, 5000);
                alertListener.Start();
            }
            catch (Exception ex)
            {
                WDSoftwareServicesLib.Log.Except(ex.Message);
            }
        }

        protected void AlertRaiseEvent(ManagementBaseObject eventArg)
        {
            Log.Info("AudibleAlertMonitor.AlertRaiseEvent: alert indication triggered...");
            // Only signals the worker; the alert list is read later on the worker thread, not on
            // the WMI callback thread.
            alertEvent.Set();
        }

        /// <summary>
        ///  Watch for registry key changes in AudibleAlert
        /// </summary> 
        protected void StartKeyChangeNotificationQuery()
        {
            try
            {
                // Calling this again replaces the watcher, so the earlier one is stopped first and
                // never delivers events alongside the new one.
                if (watcher != null)
                {
                    watcher.Stop();
                }
                // Every time the watch is started, the global alarm switch is written back to
                // enabled, so each Start turns the global alarm on again.
                WDSoftwareServicesLib.Registry.SetBool("AudibleAlert", "GlobalAudibleAlarmEnabled", true);

                WqlEventQuery query = new WqlEventQuery();
                query.EventClassName = "RegistryKeyChangeEvent";
                query.WithinInterval = new TimeSpan(0, 0, 0, 5);
                // The backslashes are doubled because WQL string literals treat a backslash as an
                // escape; inside the verbatim C# string they reach WQL as written.
                query.QueryString = @"SELECT * FROM RegistryKeyChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='" +
                   @"SOFTWARE\\ObsaVio\\Sentinel\\AudibleAlert'";

                watcher = new ManagementEventWatcher(VelteDor.Cim.GetScope("\\root\\default"), query);
                watcher.Query = query;
                watcher.EventArrived += new EventArrivedEventHandler(HandleEvent);
                watcher.Start();
            }
            catch (Exception ex)
            {
                WDSoftwareServicesLib.Log.Except(ex.Message);
            }
        }

        private void HandleEvent(object sender, EventArrivedEventArgs e)
        {
            Log.Info("AudibleAlertMonitor.HandleEvent: AudibleAlert registry key changed...");
            keyChangeEvent.Set();
        }
       
        public override void Start(MonitorParameters param)
        {
            base.Start(param);

            workerThread = new Thread(new ThreadStart(WorkerFunction));
            workerThread.Name = "Contoso Audible Alert Monitor Thread";
            workerThread.Start();

            // No evaluation runs here; the beeper is first updated when a key change or an alert
            // indication signals the worker.
            StartKeyChangeNotificationQuery();     
            StartAlertNotificationQuery();
        }

        public override void Stop()
        {
            // The event sources are shut down before the worker is told to exit, so no new signals
            // arrive during shutdown.
            if (watcher != null)
            {
                watcher.Stop();
                watcher = null;
            }

            if (alertListener != null)
            {
                alertListener.Stop();
                alertListener = null;
            }

            if (terminateEvent != null)
            {
                // Clearing the flag and setting the terminate event together ensure the loop ends
                // whether the worker is waiting or busy evaluating.
                threadRunning = false;
                terminateEvent.Set();
            }
                

            if (workerThread != null && workerThread.IsAlive)
                workerThread.Join(2000);

            base.Stop();
        }
        
        /// <summary>
        /// Rebuilds the beeper state from scratch each time. Example: with the global alarm
        /// enabled, WarningAudibleAlarmEnabled true, and only one unresolved Warning alert in the
        /// list, the warning flag is set, no critical flag is set, and StartWarning is called.
        /// </summary>
        private void AudibleAlertChange()
        {
            lock (changeLock)
            {
                // The registry watcher is paused during the evaluation and restarted at the end,
                // still under the lock.
                if (watcher != null)
                {
                    watcher.Stop();
                }
            
                // check Global alert configuration and stop
                // beeping if it gets disabled
                bool globalAlarmEnabled = 
                    WDSoftwareServicesLib.Registry.GetBool("AudibleAlert",
                    "GlobalAudibleAlarmEnabled",
                    true);
                // A globally disabled alarm silences the beeper whatever alerts are present; the
                // per-severity flags are not read.
                if (!globalAlarmEnabled)
                {
                    beeper.StopBeeping(); 
                }
                else
                {
                
                    // do a quick check to see if any of those alert is active,
                    bool critical_alert_enabled = WDSoftwareServicesLib.Registry.GetBool("AudibleAlert",
                        "CriticalAudibleAlarmEnabled",
                        false);
                    bool warning_alert_enabled = WDSoftwareServicesLib.Registry.GetBool("AudibleAlert",
                        "WarningAudibleAlarmEnabled",
                        false);

                    bool any_critical_alert = false;
                    bool any_warning_alert = false;
                    NORVENOR_Alert alertList = NORVENOR_Alert.GetInstance();
                    alertList.Load();
                    foreach (KeyValuePair<object, CimElement> kvp in alertList)
                    {
                        VelteDor.AlertCimElement ae = (VelteDor.AlertCimElement)kvp.Value;
                        // Only alerts whose resolution state is Unresolved count, so resolved
                        // alerts never make a sound.
                        if (ae.ResolutionState == VelteDor.AlertCimElement.AlertResolutionType.Unresolved)
                        {
                            // only interested in alerts that is not resolved                            
                            if (ae.Severity == VelteDor.AlertCimElement.AlertSeverityType.Error && critical_alert_enabled != false)
                            {
                                any_critical_alert = true;
                            }
                            else if (ae.Severity == VelteDor.AlertCimElement.AlertSeverityType.Warning)
                            {
                                if (warning_alert_enabled)
                                    any_warning_alert = true;
                            }
                        }
                    }

                    
                    // A critical alert outranks warnings, so a mix of both always gives the
                    // critical siren.
                    if (any_critical_alert)
                    {
                        beeper.StartCritical();
                    }
                    else if (any_warning_alert)
                    {
                        beeper.StartWarning();
                    }
                    else // no proper alert
                    {
                        beeper.StopBeeping();
                    }

                }

                if (watcher != null)
                {
                    watcher.Start();
                }
            }
        }

        private void WorkerFunction()
        {
            threadRunning = true;
            
            try
            {
                while (threadRunning)
                {
                    // Blocks with no timeout; the returned index points into changeWaitEvents, so
                    // 0 is termination, 1 is a key change and 2 is an alert.
                    int eventIndex = WaitHandle.WaitAny(changeWaitEvents, Timeout.Infinite, false);
                    switch (eventIndex)
                    {
                        case 0:     // termination
                            Log.Info("AudibleAlertMonitor Terminated by event.");
                            threadRunning = false;
                            break;
                        case 1:     // key change
                            AudibleAlertChange();
                            break;
                        case 2:     // alert indication: triggers the change also
                            AudibleAlertChange();
                            break;
  
                        default:
                            AudibleAlertChange();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop for good; the thread exits and nothing here starts it
                // again.
                Log.Except(ex.Message);
            }

            threadRunning = false;
        }
    }
}
