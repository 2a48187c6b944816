/*
 * Keeps a cached snapshot of physical disks and sorts each disk by category. It disables data
 * disks in the blocked categories, and raises or clears one alert per category. Start arms a retry
 * timer that calls Initialize every 30 seconds until the cache loads with at least one disk. Only
 * then are alerts checked, waiting subscribers released and the three storage indications
 * subscribed. Each matching indication pushes a one-shot timer 5 seconds out, so a burst of
 * changes ends in a single reload, alert pass and subscriber notification. The cache, the init
 * state and subscriber calls are guarded by _physicalDiskLock, while the event timer has its own
 * lock so indication callbacks never wait on a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Serialization;

using WDSoftwareServicesLib;
using VelteDor;

namespace PelvaRen
{
    /// <summary>
    /// Subscribers receive the disk list as a Clone of the cache, first once when they subscribe
    /// and then after each debounced reload.
    /// </summary>
    public class DriveCategoryMonitor : BaseMonitor
    {
        #region Private data

        //
        // Miliseconds to wait for other potential event for the same object id
        //
        protected const int INDICATION_BUFFER_PERIOD = 5000;

        /// <summary>
        /// Guards _physicalDisks, _physicalDisksLoaded, _initDone and _initTimer, and is held while
        /// subscriber handlers run, so a handler never overlaps a reload.
        /// </summary>
        protected object _physicalDiskLock;
        /// <summary>
        /// Cache keyed by disk object id; Initialize and each debounced scan reload it, and an
        /// alert pass that disables a disk reloads it once more.
        /// </summary>
        protected NORVENOR_PhysicalDisk _physicalDisks;
        /// <summary>
        /// Result of the latest Load called from Initialize or the timer callback; the
        /// parameterless CheckAllAlerts does nothing while it is false.
        /// </summary>
        protected bool _physicalDisksLoaded;

        protected object _eventTimerLock;
        /// <summary>
        /// One-shot timer that calls the CheckAllAlerts(object) overload; it is pushed forward by
        /// HandleEvent, set to null by Stop and recreated by Start.
        /// </summary>
        protected Timer _eventTimer;

        /// <summary>
        /// Set once the cache has loaded with at least one disk; Start clears it so a restart
        /// repeats the whole initialization.
        /// </summary>
        protected bool _initDone;
        /// <summary>
        /// Retry timer for Initialize, firing at once and then every 30000 ms until initialization
        /// succeeds.
        /// </summary>
        protected Timer _initTimer;

        protected CimIndication _storageArrivalIndication;
        protected CimIndication _storageDepartureIndication;
        protected CimIndication _storageModificationIndication;

        /// <summary>
        /// Backing delegate for DriveCategoryUpdateEvent; a handler is appended here only after it
        /// has received its first snapshot.
        /// </summary>
        public EventHandler<DriveCategoryUpdateEventArgs> _DriveCategoryUpdateEvent;

        /// <summary>
        /// Manual-reset gate that blocks new subscribers until the first successful load; Stop also
        /// sets it so they are not stuck during shutdown, and Start resets it.
        /// </summary>
        private ManualResetEvent _initDataReadyEvent;

        #endregion

        public DriveCategoryMonitor()
            : base("DriveCategoryMonitor")
        {
            _physicalDiskLock = new object();
            _physicalDisks = new NORVENOR_PhysicalDisk();
            _physicalDisks.KeepObject = true;

            _eventTimerLock = new object();
            // Both periods are infinite, so the timer stays idle until HandleEvent arms it.
            _eventTimer = new Timer(CheckAllAlerts, null,Timeout.Infinite, Timeout.Infinite);

            // Create initialization event
            _initDataReadyEvent = new ManualResetEvent(false);
        }

        //
        // Overwrite Start and make sure the initialization is deferred when called from the service initialization code
        //
        public override void Start(MonitorParameters param)
        {
            // Holding the disk lock keeps a running Initialize or scan from seeing the init state
            // half reset.
            lock (_physicalDiskLock)
            {
                base.Start(param);
                _initDone = false;
                _initDataReadyEvent.Reset();

                // Stop drops the event timer, so a restart creates it again, disarmed.
                lock (_eventTimerLock)
                {
                    if (_eventTimer == null)
                    {
                        _eventTimer = new Timer(CheckAllAlerts, null, Timeout.Infinite, Timeout.Infinite);
                    }
                }

                // Due time 0 runs the first attempt right away on a pool thread, so Start returns
                // without waiting for the disk load.
                _initTimer = new Timer(Initialize, null, 0, 30000);
            }
        }

        //
        // Cache initialization
        //
        protected virtual void Initialize(object o)
        {
            lock (_physicalDiskLock)
            {
                // Timer ticks can still arrive after success or after Stop; this makes them
                // no-ops.
                if (_initDone || !IsRunning())
                {
                    return;
                }

                // Load cache
                _physicalDisksLoaded = _physicalDisks.Load();
                // A load that succeeds with zero disks counts as not ready, so the retry timer
                // keeps firing every 30 seconds.
                if (_physicalDisksLoaded && _physicalDisks.Count > 0)
                {
                    _initDone = true;
                    // Stops further retries; the timer object itself is kept.
                    _initTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _initDataReadyEvent.Set();

                    // Subscribers woken by Set above still block on the disk lock, so their first
                    // snapshot reflects this alert pass and any reload it causes.
                    CheckAllAlerts();

                    // Indications are subscribed only after the first successful load; each one
                    // routes to HandleEvent, which only rearms the scan timer.
                    _storageArrivalIndication = new CimIndication(Cim.GetScope(), "Select * From NORVENOR_StorageArrivalEvent", HandleEvent);
                    _storageArrivalIndication.Subscribe();
                    _storageDepartureIndication = new CimIndication(Cim.GetScope(), "Select * From NORVENOR_StorageDepartureEvent", HandleEvent);
                    _storageDepartureIndication.Subscribe();
                    _storageModificationIndication = new CimIndication(Cim.GetScope(), "Select * From NORVENOR_StorageModificationEvent", HandleEvent);
                    _storageModificationIndication.Subscribe();

                    Log.Info("Detected {0} physical disks: \n\n{1}", _physicalDisks.Count, String.Join("\n", _physicalDisks.Select(d => d.Key)));
                }
            }
        }

        public override void Stop()
        {
            base.Stop();

            lock (_eventTimerLock)
            {
                if (_eventTimer != null)
                {
                    // Disarming before dropping the reference keeps a pending debounced scan from
                    // firing.
                    _eventTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _eventTimer = null;
                }
            }

            // This will get our waiter unblocked during the shutdown
            lock (_physicalDiskLock)
            {
                // Subscribers released this way re-check IsRunning under the lock and return
                // without being added.
                _initDataReadyEvent.Set();
            }

            // Null until Initialize has succeeded once, so a stop before the first successful load
            // skips unsubscribing.
            if (_storageArrivalIndication != null)
            {
                _storageArrivalIndication.Unsubscribe();
            }

            if (_storageDepartureIndication != null)
            {
                _storageDepartureIndication.Unsubscribe();
            }

            if (_storageModificationIndication != null)
            {
                _storageModificationIndication.Unsubscribe();
            }
        }

        public event EventHandler<DriveCategoryUpdateEventArgs> DriveCategoryUpdateEvent
        {
            add
            {
                // Blocks the subscribing thread with no timeout until the first successful load or
                // until Stop.
                _initDataReadyEvent.WaitOne();
                lock(_physicalDiskLock)
                {
                    if( !IsRunning() )
                    {
                        return;
                    }
                    DriveCategoryUpdateEventArgs carg = null;

                    carg = new DriveCategoryUpdateEventArgs();
                    // Snapshot taken by Clone on the cache while the disk lock is held.
                    carg.pdlist = _physicalDisks.Clone<NORVENOR_PhysicalDisk>();

                    if( carg != null )
                    {
                        // The new handler is called once directly with the current snapshot before
                        // it is added, so it does not wait for the next change to get data.
                        value(this, carg);
                    }
                }
                // Added outside the lock; when the monitor is not running the earlier return means
                // the handler is never added.
                _DriveCategoryUpdateEvent += value;
            }
            remove
            {
                // Removal does not wait on initialization.
                _DriveCategoryUpdateEvent -= value;
            }
        }

        //
        // Handle the disk state changes and update the cache. This can trigger a limitless recursion
        // if the value is set to an invalid one. For example, if we try to disable group A disk
        // and this disk triggers an event, the event handler will get called and try again to disable
        // the disk again. To be safe we are going to verify if the cached disk is in a disabled state
        // and return.
        //
        protected void CheckAllAlerts(object o)
        {
            // Timer callback for the debounced scan: reloads, runs the alert pass, then notifies
            // subscribers.
            lock (_physicalDiskLock)
            {
                if (!IsRunning())
                {
                    return;
                }

                // A failed load skips both the alert pass and notification; the next matching
                // indication rearms the timer.
                _physicalDisksLoaded = _physicalDisks.Load();
                if (_physicalDisksLoaded)
                {
                    CheckAllAlerts();

                    // Check if anyone is listening
                    EventHandler<DriveCategoryUpdateEventArgs> handler = _DriveCategoryUpdateEvent;

                    // Raise profile event
                    if( handler != null )
                    {
                        DriveCategoryUpdateEventArgs carg = new DriveCategoryUpdateEventArgs();
                        carg.pdlist = _physicalDisks.Clone<NORVENOR_PhysicalDisk>();
                        // Handlers run on the timer thread while the disk lock is held.
                        handler(this,carg);
                    }
                }
            }
        }

        /// <summary>
        /// Requests Disabled for each data disk whose requested state is Enabled; non-data disks
        /// and disks requested in any other state are skipped. Returns true when at least one
        /// request succeeded, false for an empty list or when every request fails; failures are
        /// only logged.
        /// </summary>
        protected bool DisableDisks(List<PhysicalDiskCimElement> disks)
        {
            bool diskDisabled = false;

            foreach (PhysicalDiskCimElement disk in disks)
            {
                if (disk.IsData)
                {
                    if (disk.RequestedState == PhysicalDiskCimElement.RequestedStateEnum.Enabled)
                    {
                        Log.Info("Disabling disk {0} {1}", disk.DataPort, disk.UniqueId);
                        if (NORVENOR_PhysicalDisk.RequestStateChange(disk.Object, PhysicalDiskCimElement.RequestedStateEnum.Disabled, false))
                        {
                            diskDisabled = true;
                        }
                        else
                        {
                            Log.Warning("Failed to disable disk {0} {1}", disk.DataPort, disk.UniqueId);
                        }
                    }
                }
            }

            return diskDisabled;
        }

        //
        // Parse the physical disk cache, raise or clear alerts
        //
        protected void CheckAllAlerts()
        {
            // Does nothing while the last load failed.
            if (_physicalDisksLoaded)
            {
                bool diskDisabled = false;

                // A list of disks that belong to each group
                List<PhysicalDiskCimElement> groupA = new List<PhysicalDiskCimElement>();
                List<PhysicalDiskCimElement> groupC = new List<PhysicalDiskCimElement>();
                List<PhysicalDiskCimElement> groupB = new List<PhysicalDiskCimElement>();

                // Get the list of all potentially problematic (A, C or B) disks
                foreach( PhysicalDiskCimElement disk in _physicalDisks.Values)
                {
                    if (disk.Category == PhysicalDiskCimElement.CategoryEnum.Blacklisted)
                    {
                        groupA.Add(disk);
                    }
                    else
                    {
                        if (disk.Category == PhysicalDiskCimElement.CategoryEnum.Unsupported && !disk.ConsentToUse)
                        {
                            groupC.Add(disk);
                        }
                        else
                        {
                            if (disk.Category == PhysicalDiskCimElement.CategoryEnum.Supported)
                            {
                                groupB.Add(disk);
                            }
                        }
                    }
                }

                // Each group follows the same rule: a non-empty group raises an alert listing its
                // disks, an empty one clears the alert by id, and a null from MakePDAlert leaves
                // the alert untouched.
                AlertCimElement csAlert;
                if (groupA.Count > 0)
                {
                    // Blacklisted data disks are disabled before the alert is built.
                    diskDisabled = DisableDisks(groupA);

                    csAlert = AlertHelper.MakePDAlert(this.Name,
                        GetAlertIdFromCategory(PhysicalDiskCimElement.CategoryEnum.Blacklisted),
                        groupA);
                    if (csAlert != null)
                    {
                        AlertHelper.MaybeRaiseAlert(csAlert);
                    }
                }
                else
                {
                    AlertHelper.MaybeClearAlert(GetAlertIdFromCategory(PhysicalDiskCimElement.CategoryEnum.Blacklisted));
                }

                if (groupC.Count > 0)
                {
                    // The |= keeps a true from groupA when groupC disables nothing.
                    diskDisabled |= DisableDisks(groupC);

                    csAlert = AlertHelper.MakePDAlert(this.Name,
                            GetAlertIdFromCategory(PhysicalDiskCimElement.CategoryEnum.Unsupported),
                            groupC);
                    if (csAlert != null)
                    {
                        AlertHelper.MaybeRaiseAlert(csAlert);
                    }
                }
                else
                {
                    AlertHelper.MaybeClearAlert(GetAlertIdFromCategory(PhysicalDiskCimElement.CategoryEnum.Unsupported));
                }

                // Supported disks are only reported, never disabled.
                if (groupB.Count > 0)
                {
                    csAlert = AlertHelper.MakePDAlert(this.Name,
                            GetAlertIdFromCategory(PhysicalDiskCimElement.CategoryEnum.Supported),
                            groupB);
                    if (csAlert != null)
                    {
                        AlertHelper.MaybeRaiseAlert(csAlert);
                    }
                }
                else
                {
                    AlertHelper.MaybeClearAlert(GetAlertIdFromCategory(PhysicalDiskCimElement.CategoryEnum.Supported));
                }

                // We need to update the cache because we just disabled some disks
                if (diskDisabled)
                {
                    Log.Info("Reloading physical disks because some disks were disabled");
                    // Reloading makes the cache, and the snapshot sent to subscribers afterwards,
                    // show the disabled state; the result is not stored in _physicalDisksLoaded.
                    _physicalDisks.Load();
                }
            }
        }

        /// <summary>
        /// Maps the three handled categories to fixed alert ids; any other category yields
        /// String.Empty.
        /// </summary>
        protected string GetAlertIdFromCategory(PhysicalDiskCimElement.CategoryEnum category)
        {
            if (category == PhysicalDiskCimElement.CategoryEnum.Blacklisted)
            {
                return "WDBlacklistedDriveAlert";
            }
            else
            {
                if (category == PhysicalDiskCimElement.CategoryEnum.Unsupported)
                {
                    return "WDUnsupportedDriveAlert";
                }
                else
                {
                    if (category == PhysicalDiskCimElement.CategoryEnum.Supported)
                    {
                        return "WDSupportedDriveAlert";
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Looks the disk up by its ObjectId key in the CIM scope; any exception from construction
        /// or Get yields null instead.
        /// </summary>
        private PhysicalDiskCimElement GetPhysicalDiskFromCIM(string strObjectId)
        {
            ManagementObject physicalDiskObject;
            string id = strObjectId.Replace("%'", "\"");
            try
            {
                physicalDiskObject = new ManagementObject(Cim.GetScope() + ":NORVENOR_PhysicalDisk.ObjectId='" + id + "'");
                physicalDiskObject.Get();
            }
            catch (Exception)
            {
                return null;
            }

            return new PhysicalDiskCimElement(physicalDiskObject);
        }

        /// <summary>
        /// Finds a cached disk by comparing each cache key with the id Base.ExtractId pulls from
        /// strObjectId; a linear scan that returns null when nothing matches.
        /// </summary>
        private PhysicalDiskCimElement GetPhysicalDiskFromCache(string strObjectId)
        {
            string id = Base.ExtractId(strObjectId, "ObjectId");

            foreach (string cacheObjId in _physicalDisks.Keys)
            {
                if (cacheObjId == id)
                {
                    return (PhysicalDiskCimElement)_physicalDisks[cacheObjId];
                }
            }

            return null;
        }

        //
        // Check whether the event is ours
        //
        private bool IsOurEvent(ManagementBaseObject evt)
        {
            // An event without a SourceClassName gives an empty string here and is rejected.
            string strSource = Base.GetStringVal(evt, "SourceClassName");
            if (strSource == String.Empty)
            {
                return false;
            }

            // Only physical disk and storage pool sources count, and either one triggers the same
            // full rescan.
            if (strSource != "NORVENOR_PhysicalDisk" && strSource != "NORVENOR_StoragePool")
            {
                return false;
            }

            return true;
        }

        //
        // This will handle all interesting events and modify the cache
        //
        private void HandleEvent(object sender, EventArrivedEventArgs args)
        {
            ManagementBaseObject ambo = args.NewEvent;

            if (IsOurEvent(ambo))
            {
                string strObjectId = Base.GetStringVal(ambo, "SourceObjectId");
                // Events without a source object id are ignored.
                if (!String.IsNullOrEmpty(strObjectId))
                {
                    // Delay scan
                    lock (_eventTimerLock)
                    {
                        if (_eventTimer != null)
                        {
                            // Restarting the one-shot timer debounces: events at 0 s, 2 s and 4 s
                            // give a single scan at 9 s, 5000 ms after the last. After Stop the
                            // timer is null, so late events do nothing.
                            _eventTimer.Change(INDICATION_BUFFER_PERIOD, Timeout.Infinite);
                        }
                    }
                }
            }
        }
    }
}
