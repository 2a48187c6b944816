/*
 * Watches physical disks for SMART failure warnings and overtemperature, raising or clearing one
 * alert for each condition and handing subscribers a copy of the disk list. Start arms a timer
 * that runs Initialize at once and then every 30 seconds until a load yields at least one disk.
 * That success releases waiting subscribers and runs a first check, which also subscribes to
 * storage departure indications. After each completed check the event timer is rearmed for five
 * minutes, and a departure indication for a physical disk pulls it in to one second, so a burst of
 * indications leads to one reload. _storageLock guards the disk list and running state, while
 * _eventTimerLock guards the timer reference that Stop sets to null.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using VelteDor;
using WDSoftwareServicesLib;
using WDSystemHealthAlertResource;

namespace PelvaRen
{
    /// <summary>
    /// pdlist is filled from _physicalDisks.Clone&lt;NORVENOR_PhysicalDisk&gt;() at the moment the
    /// event is raised.
    /// </summary>
    public class DriveSMARTUpdateEventArgs
    {
        public NORVENOR_PhysicalDisk pdlist;
    }

    public class DriveSMARTMonitor : BaseMonitor
    {
        /// <summary>
        /// Delay in milliseconds after a physical disk departure indication; each new indication
        /// restarts it, so three departures within one second lead to a single reload.
        /// </summary>
        protected const int INDICATION_BUFFER_PERIOD = 1000;

        /// <summary>
        /// Taken by Start, Stop, Initialize, the event's add accessor and CheckAllAlerts, so
        /// loading, checking and raising the update event never run at the same time.
        /// </summary>
        protected Object _storageLock = null;

        protected NORVENOR_PhysicalDisk _physicalDisks = null;

        /// <summary>
        /// Set once a load returns at least one disk; Initialize returns early while it is true,
        /// and Start clears it.
        /// </summary>
        protected Boolean _initDone;

        /// <summary>
        /// Guards _eventTimer, which Stop sets to null; Start, Stop, CheckAllAlerts and HandleEvent
        /// check for null under this lock before touching the timer.
        /// </summary>
        protected Object _eventTimerLock = null;
        /// <summary>
        /// Calls CheckAllAlerts with state false, which means reload the disks before checking.
        /// </summary>
        protected Timer _eventTimer = null;
        protected Timer _initTimer = null;
        private CimIndication _storageDepartureIndication = null;

        /// <summary>
        /// Backing delegate for DriveSMARTUpdateEvent; because it is public, code can attach here
        /// directly and skip both the wait and the immediate first snapshot.
        /// </summary>
        public EventHandler<DriveSMARTUpdateEventArgs> _DriveSMARTUpdateEvent;

        /// <summary>
        /// Reset by Start and set once initial data is loaded or on Stop; the event's add accessor
        /// blocks on it.
        /// </summary>
        private ManualResetEvent _initDataReadyEvent;


        public DriveSMARTMonitor()
            : base("DriveSMARTMonitor")
        {
            _storageLock = new Object();

            _physicalDisks = new NORVENOR_PhysicalDisk();

            _eventTimerLock = new Object();
            // Due time and period of -1 leave the timer disabled until the initial check or a
            // departure indication arms it.
            _eventTimer = new System.Threading.Timer(CheckAllAlerts, false, -1, -1);

            _initDataReadyEvent = new ManualResetEvent(false);
        }

        public override void Start(MonitorParameters param)
        {
            lock (_storageLock)
            {
                base.Start(param);

                _initDone = false;
                // Reset so that new subscribers block until this run has loaded disks again.
                _initDataReadyEvent.Reset();

                lock (_eventTimerLock)
                {
                    // Stop sets the timer to null, so a restart after Stop needs a new one.
                    if (_eventTimer == null)
                    {
                        _eventTimer = new System.Threading.Timer(CheckAllAlerts, false, -1, -1);
                    }
                }

                // Due time 0 and period 30000 ms: Initialize runs now and every 30 seconds until
                // it succeeds and disables this timer.
                _initTimer = new System.Threading.Timer(Initialize, null, 0, 30000);
            }
        }

        public override void Stop()
        {
            lock (_storageLock)
            {
                base.Stop();
                // Releases any subscriber blocked in the add accessor; that subscriber then sees
                // IsRunning false and returns without its handler being added.
                _initDataReadyEvent.Set();
            }
            lock (_eventTimerLock)
            {
                if (_eventTimer != null)
                {
                    _eventTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _eventTimer = null;
                }
            }
        }

        protected virtual void Initialize(Object o)
        {
            lock (_storageLock)
            {
                // Ignores timer ticks that arrive after a successful load or after Stop.
                if (_initDone || !IsRunning())
                {
                    return;
                }

                Boolean loaded = false;
                try
                {
                    // A load that succeeds but finds zero disks counts as failure, so the
                    // 30-second retry continues.
                    loaded = _physicalDisks.Load() && _physicalDisks.Count > 0;
                }
                catch (Exception e)
                {
                    // The exception is only logged; loaded stays false and the next tick tries
                    // again.
                    Log.Warning("Failed to load physical disks, will try again: {0}\n", e);
                }

                if (loaded)
                {
                    _initDone = true;
                    // Retries are disabled, then subscribers are released; they still wait for
                    // _storageLock, which this thread holds through the initial check.
                    _initTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _initDataReadyEvent.Set();
                    // Passing true skips a second load, logs the disk count and subscribes to
                    // departure indications.
                    CheckAllAlerts(true);
                }
            }
        }

        /// <summary>
        /// Adding a handler blocks until the first successful load or Stop, then calls that handler
        /// once with a snapshot before adding it, so a new subscriber gets the current list at
        /// once. If the monitor is not running, the handler is neither called nor added.
        /// </summary>
        public event EventHandler<DriveSMARTUpdateEventArgs> DriveSMARTUpdateEvent
        {
            add
            {
                _initDataReadyEvent.WaitOne();
                lock(_storageLock)
                {
                    if (!IsRunning())
                    {
                        return;
                    }

                    DriveSMARTUpdateEventArgs ev = null;
                    ev = new DriveSMARTUpdateEventArgs();
                    ev.pdlist = _physicalDisks.Clone<NORVENOR_PhysicalDisk>();
                    if (ev != null)
                        value(this, ev);
                }
                _DriveSMARTUpdateEvent += value;
            }
            remove
            {
                _DriveSMARTUpdateEvent -= value;
            }
        }

        /// <summary>
        /// Timer and Initialize callback: state false (or null) means reload the disks before
        /// checking, and true means Initialize has just loaded them. On a reload exception it
        /// rearms for five minutes and returns without checking alerts or notifying.
        /// </summary>
        protected void CheckAllAlerts(Object o)
        {
            DriveSMARTUpdateEventArgs ev = null;

            Boolean bInitial = false;
            if (o != null)
            {
                bInitial = (Boolean)(o);
            }

            lock (_storageLock)
            {
                if (!IsRunning())
                {
                    return;
                }

                if (!bInitial)
                {
                    try
                    {
                        // The return value of Load is not checked here; only an exception takes
                        // the retry path.
                        _physicalDisks.Load();
                    }
                    catch (Exception e)
                    {
                        Log.Warning("Failed to load physical disks, will try again: {0}\n", e);
                        lock (_eventTimerLock)
                        {
                            if (_eventTimer != null)
                            {
                                _eventTimer.Change(5 * 60 * 1000, Timeout.Infinite);
                            }
                        }
                        return;
                    }
                }
                else
                {
                    Log.Info("DriveSMARTMonitor: Checking {0} drives", _physicalDisks.Count);
                }

                // The parameterless overload runs the SMART and overtemperature check on the
                // current list.
                CheckAllAlerts();

                {
                    ev = null;
                    // The delegate is copied into a local, and the null check and call both use
                    // that copy.
                    EventHandler<DriveSMARTUpdateEventArgs> handler = _DriveSMARTUpdateEvent;

                    if (handler != null)
                    {
                        ev = new DriveSMARTUpdateEventArgs();
                        // Each raise gets its own clone, so every raise hands handlers a separate
                        // object.
                        ev.pdlist = _physicalDisks.Clone<NORVENOR_PhysicalDisk>();
                        handler(this, ev);
                    }
                }

                // The departure subscription is made only on the initial pass; its handler just
                // moves the event timer.
                if (bInitial)
                {
                    _storageDepartureIndication = new CimIndication(Cim.GetScope(),
                        "Select * From NORVENOR_StorageDepartureEvent",
                        new EventArrivedEventHandler(HandleEvent));
                    _storageDepartureIndication.Subscribe();
                }
            }

            lock (_eventTimerLock)
            {
                // now refresh it in five minutes
                if (_eventTimer != null)
                {
                    // 5 * 60 * 1000 = 300000 ms, a five-minute refresh.
                    _eventTimer.Change(5 * 60 * 1000, Timeout.Infinite);
                }
            }
        }

        protected void CheckAllAlerts()
        {
            CheckSMARTAlert();
        }

        /// <summary>
        /// Sorts disks into the two lists, and one disk can land in both. Each condition raises one
        /// alert naming all matching disks when any match, and clears that alert when none match;
        /// with disk A failing SMART and disk B over temperature, two alerts are raised, each
        /// naming one disk.
        /// </summary>
        protected void CheckSMARTAlert()
        {
            List<PhysicalDiskCimElement> imminentPDAList = new List<PhysicalDiskCimElement>();
            List<PhysicalDiskCimElement> overtempPDAList = new List<PhysicalDiskCimElement>();

            // check SMART status and overtemp
            foreach (PhysicalDiskCimElement pd in _physicalDisks.Values)
            {
                if (Common.IsDriveSMARTError(pd))
                {
                    imminentPDAList.Add(pd);
                }

                if (Common.IsDriveOvertemp(pd))
                {
                    overtempPDAList.Add(pd);
                }
            }

            if (imminentPDAList.Count > 0)
            {
                AlertCimElement alert = AlertHelper.MakePDAlert(Name, "WDDriveImminentFailureAlert", imminentPDAList);
                // When MakePDAlert returns null, nothing is raised and the alert is not cleared
                // either.
                if (alert != null)
                {
                    AlertHelper.MaybeRaiseAlert(alert);
                }
            }
            else
            {
                AlertHelper.MaybeClearAlert("WDDriveImminentFailureAlert");
            }

            if (overtempPDAList.Count > 0)
            {
                AlertCimElement alert = AlertHelper.MakePDAlert(Name, "WDDriveOverTempAlert", overtempPDAList);
                if (alert != null)
                {
                    AlertHelper.MaybeRaiseAlert(alert);
                }
            }
            else
            {
                AlertHelper.MaybeClearAlert("WDDriveOverTempAlert");
            }
        }

        /// <summary>
        /// Returns true only when SourceClassName is exactly NORVENOR_PhysicalDisk; an empty value
        /// fails just as another class name does.
        /// </summary>
        private Boolean IsOurEvent(ManagementBaseObject evt)
        {
            string s = VelteDor.Base.GetStringVal(evt, "SourceClassName");
            if (s == String.Empty)
            {
                return false;
            }

            if (s != "NORVENOR_PhysicalDisk")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does no reload itself: for a physical disk indication with a non-empty SourceObjectId it
        /// moves the event timer to INDICATION_BUFFER_PERIOD, and the timer's CheckAllAlerts(false)
        /// then reloads and rechecks.
        /// </summary>
        private void HandleEvent(object sender, EventArrivedEventArgs args)
        {
            ManagementBaseObject obj = args.NewEvent;

            if (IsOurEvent(obj))
            {
                string ObjectId = VelteDor.Base.GetStringVal(obj, "SourceObjectId");
                if (ObjectId != String.Empty)
                {
                    // buffer all events for a second before flushing them all
                    lock (_eventTimerLock)
                    {
                        if (_eventTimer != null)
                        {
                            _eventTimer.Change(INDICATION_BUFFER_PERIOD, Timeout.Infinite);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Groups an update type with virtual and physical disk lists.
    /// </summary>
    public class StorageStatusUpdateEventArg
    {
        public StorageStatusEventType type;
        public NORVENOR_VirtualDisk vdlist;
        public NORVENOR_PhysicalDisk pdlist;
    }
}
