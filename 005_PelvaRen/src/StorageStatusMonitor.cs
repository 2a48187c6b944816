/*
 * Watches the storage subsystem: polls every 30 seconds until the subsystem, virtual disks and
 * physical disks all load, then raises or clears volume and drive alerts, disables drives that are
 * not allowed, initializes newly seen hard drives and subscribes to storage indications. Each
 * indication re-arms a one-shot timer, so a burst of events ends in one reload and alert pass 3
 * seconds after the last one. The physical-disk timer also re-arms itself for a poll every 5
 * minutes. Subscribers to StorageStatusUpdateEvent wait for the first load, get a full snapshot,
 * then receive VD-only or PD-only updates. _storageLock serializes disk data and reloads, and
 * _eventTimerLock guards the timer fields. Where both locks are held, _storageLock is taken first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Management;
using WDSoftwareServicesLib;
using VelteDor;

namespace PelvaRen
{
    public class StorageStatusMonitor : BaseMonitor
    {
        /// <summary>
        /// Debounce delay in milliseconds. Each qualifying indication pushes the one-shot timer's
        /// due time out by this much, so five events 1 s apart give one reload about 3 s after the
        /// fifth.
        /// </summary>
        protected const int INDICATION_BUFFER_PERIOD = 3000;

        /// <summary>
        /// Held by Initialize, both timer callbacks and the subscribe accessor, so disk reloads,
        /// alert passes and snapshots never overlap.
        /// </summary>
        protected object _storageLock;
        protected NORVENOR_VirtualDisk _virtualDisks;
        protected NORVENOR_PhysicalDisk _physicalDisks;
        /// <summary>
        /// Disk list from the previous HandleNewDrives pass. While it is null, every disk found
        /// counts as new.
        /// </summary>
        protected NORVENOR_PhysicalDisk _oldPhysicalDisks;
        protected bool _initDone;
        /// <summary>
        /// Starts unsignalled and is reset by Start. Subscribers block on it until the first
        /// successful load or until Stop sets it.
        /// </summary>
        private ManualResetEvent _initDataReadyEvent;
        /// <summary>
        /// Separate from _storageLock so HandleEvent can re-arm timers without waiting for a reload
        /// in progress, while Stop may null the fields at the same time.
        /// </summary>
        protected object _eventTimerLock;
        protected Timer _eventTimer;
        protected Timer _eventPDTimer;
        protected Timer _initTimer;
        protected CimIndication _storageArrivalIndication;
        protected CimIndication _storageDepartureIndication;
        protected CimIndication _storageModificationIndication;

        /// <summary>
        /// Both event timers are created with infinite due time and period, so they stay idle until
        /// Initialize or an indication arms them.
        /// </summary>
        public StorageStatusMonitor() : base("StorageStatusMonitor")
        {
            _storageLock = new object();
            _virtualDisks = new NORVENOR_VirtualDisk();
            _physicalDisks = new NORVENOR_PhysicalDisk();
            _physicalDisks.KeepObject = true;
            _eventTimerLock = new object();
            _eventTimer = new Timer(CheckVDAlerts, null, Timeout.Infinite, Timeout.Infinite);
            _eventPDTimer = new Timer(CheckPDAlerts, null, Timeout.Infinite, Timeout.Infinite);
            _initDataReadyEvent = new ManualResetEvent(false);
        }

        public override void Start(MonitorParameters param)
        {
            lock (_storageLock)
            {
                // Clearing _initDone and resetting the ready event makes a restart repeat the full
                // initialization, and new subscribers wait again.
                base.Start(param);
                _initDone = false;
                _initDataReadyEvent.Reset();
                lock (_eventTimerLock)
                {
                    // Stop nulls the event timers, so a restart has to recreate them here.
                    if (_eventTimer == null)
                    {
                        _eventTimer = new Timer(CheckVDAlerts, null, Timeout.Infinite, Timeout.Infinite);
                    }
                    if (_eventPDTimer == null)
                    {
                        _eventPDTimer = new Timer(CheckPDAlerts, null, Timeout.Infinite, Timeout.Infinite);
                    }
                }
                // Due time 0 with a 30000 ms period: Initialize runs at once, then every 30 s
                // until it succeeds and stops this timer itself.
                _initTimer = new Timer(Initialize, null, 0, 30000);
            }
        }

        public override void Stop()
        {
            base.Stop();
            // The timers are stopped and nulled under _eventTimerLock, so an indication handled
            // after this finds null and cannot re-arm them.
            lock (_eventTimerLock)
            {
                if (_eventTimer != null)
                {
                    _eventTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _eventTimer = null;
                }
                if (_eventPDTimer != null)
                {
                    _eventPDTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _eventPDTimer = null;
                }
            }
            lock (_storageLock)
            {
                // Releases any subscriber blocked in the add accessor. Because IsRunning() then
                // fails, that accessor returns without delivering a snapshot or registering the
                // handler.
                _initDataReadyEvent.Set();
            }

            // The subscriptions exist only once Initialize has succeeded, hence the null checks.
            if (_storageArrivalIndication != null) { _storageArrivalIndication.Unsubscribe(); }
            if (_storageDepartureIndication != null) { _storageDepartureIndication.Unsubscribe(); }
            if (_storageModificationIndication != null) { _storageModificationIndication.Unsubscribe(); }
        }

        protected virtual void Initialize(object o)
        {
            lock (_storageLock)
            {
                // _initDone stops a timer tick that was already queued when the init timer was
                // stopped from doing the work again. IsRunning() stops a tick that fires after
                // Stop.
                if (_initDone || !IsRunning())
                {
                    return;
                }
                var cim = new NORVENOR_StorageSubsystem();
                // Initialization needs at least one storage subsystem and successful loads of both
                // disk lists. Otherwise the method returns and the 30-second timer retries.
                if (cim.Load() && cim.Count > 0)
                {
                    if (_virtualDisks.Load() && _physicalDisks.Load())
                    {
                        _initDone = true;
                        _initTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        // Subscribers released here still block on _storageLock until this method
                        // returns, so their snapshot includes the first alert pass and any reload
                        // done by CheckPDAlerts.
                        _initDataReadyEvent.Set();

                        // These overloads use the collections just loaded, without reloading them
                        // or notifying subscribers.
                        CheckVDAlerts();
                        CheckPDAlerts();                       

                        // All three subscriptions share HandleEvent, which acts only on events
                        // whose source is a virtual disk, a physical disk or a storage pool.
                        _storageArrivalIndication = new CimIndication(Cim.GetScope(), "Select * From NORVENOR_StorageArrivalEvent", HandleEvent);
                        _storageArrivalIndication.Subscribe();
                        _storageDepartureIndication = new CimIndication(Cim.GetScope(), "Select * From NORVENOR_StorageDepartureEvent", HandleEvent);
                        _storageDepartureIndication.Subscribe();
                        _storageModificationIndication = new CimIndication(Cim.GetScope(), "Select * From NORVENOR_StorageModificationEvent", HandleEvent);
                        _storageModificationIndication.Subscribe();

                        // On the first start _oldPhysicalDisks is null, so every qualifying drive
                        // found now goes through InitializeNewDrive.
                        HandleNewDrives();

                        Log.Info("Detected {0} physical disks: \n\n{1}\n\n\nDetected {2} virtual disks: \n\n{3}",
                            _physicalDisks.Count,
                            string.Join("\n", _physicalDisks.Select(p => p.Key)),
                            _virtualDisks.Count,
                            string.Join("\n", _virtualDisks.Select(d => d.Value.Dump())));

                        lock (_eventTimerLock)
                        {
                            if (_eventPDTimer != null)
                            {
                                // Starts the 5-minute physical-disk poll. The virtual-disk timer
                                // is not armed here and only runs after an indication.
                                _eventPDTimer.Change(300000, Timeout.Infinite);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backing delegate that the update callbacks invoke. The custom accessor below wraps it
        /// with the initial snapshot.
        /// </summary>
        public event EventHandler<StorageStatusUpdateEventArg> _StorageStatusUpdateEvent;

        public event EventHandler<StorageStatusUpdateEventArg> StorageStatusUpdateEvent
        {
            add
            {
                // Blocks the subscribing thread until the first load completes or Stop runs.
                _initDataReadyEvent.WaitOne();
                lock (_storageLock)
                {
                    if (!IsRunning())
                    {
                        return;
                    }
                    var currentState = new StorageStatusUpdateEventArg();
                    currentState.vdlist = _virtualDisks.Clone<NORVENOR_VirtualDisk>();
                    currentState.pdlist = _physicalDisks.Clone<NORVENOR_PhysicalDisk>();
                    currentState.type = StorageStatusEventType.EventTypeAll;
                    // The new handler is called synchronously on the subscriber's thread while
                    // _storageLock is held, with EventTypeAll and both lists set.
                    value(this, currentState);
                }
                _StorageStatusUpdateEvent += value;
            }
            remove
            {
                _StorageStatusUpdateEvent -= value;
            }
        }

        /// <summary>
        /// Treats a disk as new when no disk in the previous snapshot has both the same ObjectId
        /// and the same SerialNumber. For example, a disk whose serial number changes under an
        /// unchanged ObjectId is initialized again.
        /// </summary>
        protected void HandleNewDrives()
        {
            if (_physicalDisks == null)
            {
                return;
            }

            foreach (PhysicalDiskCimElement dc in _physicalDisks.Values)
            {
                PhysicalDiskCimElement oldDisk = null;
                if (_oldPhysicalDisks != null)
                {
                    foreach (PhysicalDiskCimElement od in _oldPhysicalDisks.Values)
                    {
                        if (od.ObjectId == dc.ObjectId && od.SerialNumber == dc.SerialNumber)
                        {
                            oldDisk = od;
                            break;
                        }
                    }
                }
                if (oldDisk == null)
                {
                    int mvPortBase = -1;
                    int mvPortUnit = -1;
                    // only initialize a drive if it is HDD.  GetMvPortData() will determine this
                    if (Common.GetMvPortData(dc, ref mvPortBase, ref mvPortUnit) && mvPortUnit != -1)
                    {
                        // A nonzero result is logged only. The disk is not tried again, because
                        // the snapshot below includes it anyway.
                        var i = NORVENOR_PhysicalDisk.InitializeNewDrive(dc.Object, 0);
                        if (i != 0)
                        {
                            Log.Warning("InitializeNewDrive on {0}, {1}, {2} failed: {3}", dc.Model, dc.DeviceId, dc.ObjectId, i);
                        }
                    }
                }
            }
            // The snapshot is taken after the loop whatever each initialization returned, so the
            // next pass compares against every disk seen now.
            _oldPhysicalDisks = _physicalDisks.Clone<NORVENOR_PhysicalDisk>();
        }

        /// <summary>
        /// A non-empty list raises the alert built from it, and an empty list clears the alert. If
        /// MakeVDAlert returns null, nothing is raised or cleared on that pass.
        /// </summary>
        protected void CheckProblemVDs(string alertId, List<VirtualDiskCimElement> vds)
        {
            if (vds.Count > 0)
            {
                var a = AlertHelper.MakeVDAlert(Name, alertId, vds);
                if (a != null)
                {
                    AlertHelper.MaybeRaiseAlert(a);
                }
            }
            else
            {
                AlertHelper.MaybeClearAlert(alertId);
            }
        }

        /// <summary>
        /// Sorts volumes into eight lists by activity and degradation, split by BootFromDisk. A
        /// verifying or migrating volume can land in both its activity list and a degraded list.
        /// </summary>
        protected void CheckVDAlerts()
        {
            var rebuildingVDs = new List<VirtualDiskCimElement>();
            var verifyingVDs = new List<VirtualDiskCimElement>();
            var migratingVDs = new List<VirtualDiskCimElement>();
            var degradedVDs = new List<VirtualDiskCimElement>();
            var bootVDDegraded = new List<VirtualDiskCimElement>();
            var bootVDRebuild = new List<VirtualDiskCimElement>();
            var bootVDVerify = new List<VirtualDiskCimElement>();
            var bootVDMigrate = new List<VirtualDiskCimElement>();

            foreach (VirtualDiskCimElement vd in _virtualDisks.Values)
            {
                bool skipDegraded = false;

                // A rebuilding volume goes only to the rebuild lists and skips the degraded scan
                // below, so it never raises both alerts at once.
                if (vd.OperatingStatus == VirtualDiskCimElement.OperatingStatusEnum.Rebuilding) // rebuilding
                {
                    if (vd.BootFromDisk)
                    {
                        bootVDRebuild.Add(vd);       //Boot volume failover
                    }
                    else
                    {
                        rebuildingVDs.Add(vd);       //Rebuild
                    }
                    skipDegraded = true;
                }
                else if (vd.OperatingStatus == VirtualDiskCimElement.OperatingStatusEnum.Verifying) // To be BITS value = 36868
                {
                    if(vd.BootFromDisk)
                    {
                        bootVDVerify.Add(vd);        //Boot volume verify
                    }
                    else
                    {
                        verifyingVDs.Add(vd);        //Verifying alert
                    }
                }
                else if (vd.OperatingStatus == VirtualDiskCimElement.OperatingStatusEnum.Migrating)
                {
                    if (vd.BootFromDisk)
                    {
                        bootVDMigrate.Add(vd);       //Boot volume migrate
                    }
                    else
                    {
                        migratingVDs.Add(vd);        //Migrating alert
                    }
                }

                // A volume counts as degraded if any OperationalStatus entry is Degraded or
                // ActuallyDegraded, or is LostCommunication while DetachedReason is
                // MajorityDisksUnhealthy or Incomplete. A null status array is never degraded.
                if (!skipDegraded)
                {
                    if (vd.OperationalStatus != null)
                    {
                        for (int i = 0; i < vd.OperationalStatus.Length; ++i)
                        {
                            if (vd.OperationalStatus[i] == VirtualDiskCimElement.OperationalStatusEnum.Degraded ||
                                vd.OperationalStatus[i] == VirtualDiskCimElement.OperationalStatusEnum.ActuallyDegraded ||
                                (vd.OperationalStatus[i] == VirtualDiskCimElement.OperationalStatusEnum.LostCommunication &&
                                    (vd.DetachedReason == VirtualDiskCimElement.DetachedReasonEnum.MajorityDisksUnhealthy || vd.DetachedReason == VirtualDiskCimElement.DetachedReasonEnum.Incomplete)))
                            {
                                if (vd.BootFromDisk)
                                {
                                    bootVDDegraded.Add(vd);      //Boot volume degraded
                                }
                                else
                                {
                                    degradedVDs.Add(vd);         //Degraded alert
                                }
                                // Stops at the first match, so a volume with several matching
                                // entries is added only once.
                                break;
                            }
                        }
                    }
                }
            }

            // All eight alert ids are evaluated on every pass, so a condition that has gone away
            // clears its alert.
            CheckProblemVDs("WDVolumeDegradedAlert", degradedVDs);
            CheckProblemVDs("WDVolumeRebuildAlert", rebuildingVDs);
            CheckProblemVDs("WDVolumeVerifyAlert", verifyingVDs);
            CheckProblemVDs("WDVolumeMigrateAlert", migratingVDs);
            CheckProblemVDs("WDBootVolumeDegradedAlert", bootVDDegraded);
            CheckProblemVDs("WDBootVolumeRebuildAlert", bootVDRebuild);
            CheckProblemVDs("WDBootVolumeVerifyAlert", bootVDVerify);
            CheckProblemVDs("WDBootVolumeMigrateAlert", bootVDMigrate);
        }

        /// <summary>
        /// Callback of the debounced VD timer. If the reload fails, neither the alerts nor the
        /// subscribers are updated. The timer is not re-armed, so it runs again only after another
        /// indication.
        /// </summary>
        protected void CheckVDAlerts(object o)
        {
            lock (_storageLock)
            {
                if (!IsRunning())
                {
                    return;
                }
                if (_virtualDisks.Load())
                {
                    CheckVDAlerts();
                    if (_StorageStatusUpdateEvent != null)
                    {
                        var currentState = new StorageStatusUpdateEventArg();
                        currentState.vdlist = _virtualDisks.Clone<NORVENOR_VirtualDisk>();
                        // Only vdlist is filled for EventTypeVD, and pdlist keeps its default.
                        currentState.type = StorageStatusEventType.EventTypeVD;
                        _StorageStatusUpdateEvent(this, currentState);
                    }
                }
            }
        }

        /// <summary>
        /// Same raise-or-clear rule as CheckProblemVDs, using the physical-disk alert builder.
        /// </summary>
        protected void CheckProblemPDs(string alertId, List<PhysicalDiskCimElement> pds)
        {
            if (pds.Count > 0)
            {
                var a = AlertHelper.MakePDAlert(Name, alertId, pds);
                if (a != null)
                {
                    AlertHelper.MaybeRaiseAlert(a);
                }
            }
            else
            {
                AlertHelper.MaybeClearAlert(alertId);
            }
        }

        /// <summary>
        /// Requests the Disabled state only for data drives currently requested Enabled, so drives
        /// already disabled are skipped on later passes. Returns true when at least one request
        /// succeeded.
        /// </summary>
        protected bool DisableDisks(List<PhysicalDiskCimElement> disks)
        {
            bool didDisableDrives = false;
            // disable non-allowed drives
            foreach (var disk in disks)
            {
                // only data drive transition to 'off' state is successful
                if (disk.IsData && disk.RequestedState == PhysicalDiskCimElement.RequestedStateEnum.Enabled)
                {
                    Log.Info("Disabling disk {0} {1}", disk.DataPort, disk.UniqueId);
                    if (!NORVENOR_PhysicalDisk.RequestStateChange(disk.Object, PhysicalDiskCimElement.RequestedStateEnum.Disabled, false))
                    {
                        Log.Warning("Failed to disable disk {0} {1}", disk.DataPort, disk.UniqueId);
                    }
                    else
                    {
                        didDisableDrives = true;
                    }
                }
            }
            return didDisableDrives;
        }

        /// <summary>
        /// The category branches are exclusive. Blacklisted drives, Unsupported drives without
        /// consent and Supported drives go to their own lists and skip the health checks. Every
        /// other drive, including Unsupported ones with consent, gets the failed, SMART and
        /// overtemperature checks, which are independent, so one drive can appear in all three
        /// lists.
        /// </summary>
        protected void CheckPDAlerts()
        {
            bool didDisableDrives = false;
            var failedPDs = new List<PhysicalDiskCimElement>();
            var blacklistedPDs = new List<PhysicalDiskCimElement>();
            var unsupportedPDs = new List<PhysicalDiskCimElement>();
            var supportedPDs = new List<PhysicalDiskCimElement>();
            var smartfailurePDs = new List<PhysicalDiskCimElement>();
            var overTempPDs = new List<PhysicalDiskCimElement>();

            foreach (PhysicalDiskCimElement pd in _physicalDisks.Values)
            {
                bool doOtherChecks = false;
                if (pd.Category == PhysicalDiskCimElement.CategoryEnum.Blacklisted) // blacklisted
                {
                    blacklistedPDs.Add(pd);
                }
                else if (pd.Category == PhysicalDiskCimElement.CategoryEnum.Unsupported && !pd.ConsentToUse) // unsupported and not consented to
                {
                    unsupportedPDs.Add(pd);
                }
                else if (pd.Category == PhysicalDiskCimElement.CategoryEnum.Supported) // Supported
                {
                    supportedPDs.Add(pd);
                }
                else
                {
                    doOtherChecks = true;
                }

                // Other checks are done for only healthy drive
                // Failed drive will also have SMART errors and over temperature flags set.
                if (doOtherChecks && Common.IsDriveFailed(pd))
                {
                    failedPDs.Add(pd);
                }

                if (doOtherChecks && Common.IsDriveSMARTError(pd))
                {
                    smartfailurePDs.Add(pd);
                }

                if (doOtherChecks && Common.IsDriveOvertemp(pd))
                {
                    overTempPDs.Add(pd);
                }


            }

            CheckProblemPDs("WDDriveFailedAlert", failedPDs);
            CheckProblemPDs("WDDriveImminentFailureAlert", smartfailurePDs);
            CheckProblemPDs("WDDriveOverTempAlert", overTempPDs);

            // Drives are disabled before the blacklist and unsupported alerts are raised, and
            // those alerts are built from the states read before disabling.
            if (blacklistedPDs.Count > 0)
            {
                if (DisableDisks(blacklistedPDs))
                {
                    didDisableDrives = true;
                }
            }
            if (unsupportedPDs.Count > 0)
            {
                if (DisableDisks(unsupportedPDs))
                {
                    didDisableDrives = true;
                }
            }

            CheckProblemPDs("WDBlacklistedDriveAlert", blacklistedPDs);
            CheckProblemPDs("WDUnsupportedDriveAlert", unsupportedPDs);
            CheckProblemPDs("WDSupportedDriveAlert", supportedPDs);

            // The reload lets the caller's following snapshot and HandleNewDrives see the changed
            // drive states.
            if (didDisableDrives)
            {
                Log.Info("Reloading physical disks because some disks were disabled");
                _physicalDisks.Load();
            }
        }

        /// <summary>
        /// Runs on the 5-minute poll or 3 s after a physical-disk or pool indication. It re-arms
        /// the timer for 300000 ms at the end even when the load fails, so polling continues, and a
        /// new indication pulls the next run forward to 3 s.
        /// </summary>
        protected void CheckPDAlerts(object o)
        {
            lock (_storageLock)
            {
                if (!IsRunning())
                {
                    return;
                }
                if (_physicalDisks.Load())
                {
                    CheckPDAlerts();
                    if (_StorageStatusUpdateEvent != null)
                    {
                        var currentState = new StorageStatusUpdateEventArg();
                        currentState.pdlist = _physicalDisks.Clone<NORVENOR_PhysicalDisk>();
                        currentState.type = StorageStatusEventType.EventTypePD;
                        _StorageStatusUpdateEvent(this, currentState);
                    }
                    // Runs after subscribers have been notified, against the list that
                    // CheckPDAlerts may just have reloaded.
                    HandleNewDrives();
                }

                lock (_eventTimerLock)
                {
                    if (_eventPDTimer != null)
                    {
                        _eventPDTimer.Change(300000, Timeout.Infinite);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the event's SourceClassName to an update type. Storage pool changes count as
        /// physical-disk events, and any other or empty class name yields EventTypeNone, which
        /// HandleEvent ignores.
        /// </summary>
        private StorageStatusEventType GetEventType(ManagementBaseObject evt)
        {
            string classname = Base.GetStringVal(evt, "SourceClassName");
            if (classname == string.Empty)
            {
                return StorageStatusEventType.EventTypeNone;
            }

            if (classname == "NORVENOR_VirtualDisk")
            {
                return StorageStatusEventType.EventTypeVD;
            }
            if (classname == "NORVENOR_PhysicalDisk" || classname == "NORVENOR_StoragePool")
            {
                return StorageStatusEventType.EventTypePD;
            }
            return StorageStatusEventType.EventTypeNone;
        }

        /// <summary>
        /// Runs on the indication's callback thread and takes only _eventTimerLock, so it never
        /// waits for a reload. It only pushes the matching timer's due time out; the timer callback
        /// does the reload and the alerts.
        /// </summary>
        private void HandleEvent(object sender, EventArrivedEventArgs args)
        {
            var evt = args.NewEvent;

            StorageStatusEventType esrc = StorageStatusEventType.EventTypeNone;
            esrc = GetEventType(evt);

            if (esrc != StorageStatusEventType.EventTypeNone)
            {
                var oid = Base.GetStringVal(evt, "SourceObjectId");
                // Events without a SourceObjectId are ignored even when their class matches.
                if (oid != string.Empty)
                {
                    lock (_eventTimerLock)
                    {
                        if (esrc == StorageStatusEventType.EventTypeVD)
                        {
                            // A null timer means Stop has run, so the event is dropped.
                            if (_eventTimer != null)
                            {
                                _eventTimer.Change(INDICATION_BUFFER_PERIOD, Timeout.Infinite);
                            }
                        }
                        else if (esrc == StorageStatusEventType.EventTypePD)
                        {
                            if (_eventPDTimer != null)
                            {
                                _eventPDTimer.Change(INDICATION_BUFFER_PERIOD, Timeout.Infinite);
                            }
                        }
                    }
                }
            }
        }
    }
}
