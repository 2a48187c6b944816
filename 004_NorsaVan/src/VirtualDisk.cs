/*
 * Keeps a process-wide cache of disk, virtual disk and storage job data loaded through CIM
 * classes, and publishes for each virtual disk whether it is the boot disk and which of its jobs
 * are unfinished. Start arms a timer that calls Initialize at once and then every 10 seconds until
 * at least one disk loads. After that it subscribes to four storage event queries and releases
 * subscribers waiting to attach. A virtual disk event arms a 3-second one-shot timer whose
 * UpdateVirtualDisks reloads virtual disks and jobs and raises StorageChangedEvent with a fresh
 * snapshot. The singleton instance itself is the lock that serialises loading, snapshots, event
 * raising and Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WDSoftwareServicesLib;
using VelteDor;
using System.Management;
using System.Threading;

namespace NorsaVan
{
    /// <summary>
    /// One entry per virtual disk in a snapshot: the disk element, whether IsBootVD matched it, and
    /// its unfinished jobs from GetJobsForVD.
    /// </summary>
    public class VirtualDiskJobs
    {
        public VirtualDiskCimElement vd;
        public bool isSystem;
        public List<StorageJobCimElement> jobs;
    }

    public class StorageInfoEventArgs
    {
        public List<VirtualDiskJobs> vdjobs;
    }

    public class StorageInfoCache
    {

        /// <summary>
        /// Namespace passed to each CimIndication together with its event query.
        /// </summary>
        private static string NORVENOR_STORAGE_NS = @"\root\wd_technologies";
        private static StorageInfoCache cache = null;
        protected CimIndication _storageArrivalIndication;
        protected CimIndication _storageDepartureIndication;
        protected CimIndication _storageModificationIndication;
        protected CimIndication _storageAlertIndication;
        protected Timer _virtualDiskUpdateTimer;

        // the disks to consider
        protected NORVENOR_Disk _disks;
        // all the virtual disks and thier details
        protected NORVENOR_VirtualDisk _virtualDisks;
        // all the jobs
        protected NORVENOR_StorageJob _jobs;
        // all the job ->vd objects
        protected NORVENOR_StorageJobToAffectedStorageObject _jobToObjects;

        protected bool _stopped;

        /// <summary>
        /// A manual-reset event, so once Initialize sets it, every later subscriber passes straight
        /// through. Start resets it.
        /// </summary>
        private ManualResetEvent _initDataReadyEvent;

        /// <summary>
        /// Set once a load finds disks. Later ticks of _initTimer then return at once.
        /// </summary>
        protected bool _initDone;
        protected Timer _initTimer;

        protected EventHandler<StorageInfoEventArgs> _storageChangedEvent;
        public event EventHandler<StorageInfoEventArgs> StorageChangedEvent
        {
            // Blocks the subscribing thread until the initial data is loaded. It then hands the
            // new handler the current snapshot synchronously, under the cache lock, before adding
            // it, so the handler starts with full state instead of waiting for the next change.
            // After Stop the handler is neither called nor added.
            add
            {
                _initDataReadyEvent.WaitOne();
                lock (cache)
                {
                    if (_stopped)
                        return;
                   
                    StorageInfoEventArgs args = null;
                    args = GetEventArgs();
                    if (args != null)
                        value(this, args);
                }
                _storageChangedEvent += value;
            }
            remove
            {
                _storageChangedEvent -= value;
            }
        }
        
        public static StorageInfoCache GetInstance()
        {
            if (cache == null)
                cache = new StorageInfoCache();
            return cache;
        }

        protected StorageInfoCache()
        {
            _disks = new NORVENOR_Disk();
            _virtualDisks = new NORVENOR_VirtualDisk();
            _jobs = new NORVENOR_StorageJob();
            _jobToObjects = new NORVENOR_StorageJobToAffectedStorageObject();

            _initDataReadyEvent = new ManualResetEvent(false);

            _storageArrivalIndication = new CimIndication(NORVENOR_STORAGE_NS,"Select * From NORVENOR_StorageArrivalEvent",StorageChanged);
            _storageDepartureIndication = new CimIndication(NORVENOR_STORAGE_NS,"Select * From NORVENOR_StorageDepartureEvent",StorageChanged);
            _storageModificationIndication = new CimIndication(NORVENOR_STORAGE_NS,"Select * From NORVENOR_StorageModificationEvent",StorageChanged);
            _storageAlertIndication = new CimIndication(NORVENOR_STORAGE_NS, "Select * From NORVENOR_StorageAlertEvent", StorageChanged);

            // Both timers are created disarmed (due time Timeout.Infinite) and are armed by Start or by storage
            // events.
            _virtualDiskUpdateTimer = new Timer(UpdateVirtualDisks,null,Timeout.Infinite,Timeout.Infinite);
            _initTimer = new Timer(Initialize,null,Timeout.Infinite,Timeout.Infinite);
        }

        public void Start()
        {
            _initDataReadyEvent.Reset();
            // A due time of 0 runs Initialize right away on a timer thread. The 10000 ms period
            // retries until disks appear.
            _initTimer.Change(0, 10000);

        }

        public void Initialize(Object o)
        {
            // Checked outside the lock, so a tick already queued when the timer is disarmed just
            // returns.
            if (_initDone)
                return;

            lock (cache)
            {
                try
                {
                    // Each load is tried separately, so one failing class does not stop the
                    // others. Failures are only logged, and the timer retries.
                    _disks.Load();
                }
                catch (Exception ex)
                {
                    Log.Except("Failed to load virtual disks: {0}", ex);
                }

                try
                {
                    _virtualDisks.Load();
                }
                catch (Exception ex)
                {
                    Log.Except("Failed to load virtual disks: {0}", ex);
                }

                try
                {
                    _jobs.Load();
                    _jobToObjects.Load();
                }
                catch (Exception ex)
                {
                    Log.Except("Failed to load storage jobs: {0}", ex);
                }

                // Readiness depends only on _disks. Failed virtual disk or job loads still let
                // initialisation finish, and they are reloaded only on a later storage event.
                if(_disks.Count>0 )
                {
                    _initDone = true;

                    try
                    {
                        _storageArrivalIndication.Subscribe();
                        _storageDepartureIndication.Subscribe();
                        _storageModificationIndication.Subscribe();
                        _storageAlertIndication.Subscribe();
                    }
                    catch (Exception ex)
                    {
                        Log.Except("Failed to subscribe to storage CIM: {0}", ex);
                    }
                    // Set after subscribing, so a waiting subscriber's first snapshot is taken
                    // with change events already flowing.
                    _initDataReadyEvent.Set();
                    _initTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }

            }
        }

        public void Stop()
        {
            lock (cache)
            {
                _stopped = true;
                _storageArrivalIndication.Unsubscribe();
                _storageDepartureIndication.Unsubscribe();
                _storageModificationIndication.Unsubscribe();
                _storageAlertIndication.Unsubscribe();
                _virtualDiskUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                // Nulling the timer after disarming it makes StorageChanged skip re-arming.
                // _stopped also makes UpdateVirtualDisks and the add accessor return early.
                _virtualDiskUpdateTimer = null;
            }
        }
    

        protected bool IsBootVD(VirtualDiskCimElement vd)
        {
            if (!string.IsNullOrEmpty(vd.Name))
            {
                foreach (CimElement e in _disks.Values)
                {
                    DiskCimElement disk = (DiskCimElement)e;

                    // A virtual disk counts as the boot disk when some disk flagged BootFromDisk
                    // has a serial number equal, by case-sensitive comparison, to the virtual
                    // disk's Name.
                    if (disk.BootFromDisk && String.Compare(disk.SerialNumber,vd.Name)==0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps only jobs linked to this disk's primary key that are not at 100% and not
        /// Completed, Killed or Exception. Links whose job is not loaded are skipped.
        /// </summary>
        protected List<StorageJobCimElement> GetJobsForVD(VirtualDiskCimElement vd)
        {
            List<StorageJobCimElement> l = new List<StorageJobCimElement>();
            // The primary key is cast to a string. Each _jobToObjects entry keys a job and holds
            // an affected object's key, so every entry whose value equals pk names a job for this
            // disk.
            string pk = (String)vd.GetPrimaryKey();
            foreach (var kvp in _jobToObjects)
            {
                if (String.Compare(pk,kvp.Value)==0 && _jobs.ContainsKey(kvp.Key))
                {
                    StorageJobCimElement sjce = (StorageJobCimElement)_jobs[kvp.Key];
                    if (sjce.PercentComplete != 100 && 
                        sjce.State != StorageJobCimElement.JobStateEnum.Completed &&
                        sjce.State != StorageJobCimElement.JobStateEnum.Killed &&
                        sjce.State != StorageJobCimElement.JobStateEnum.Exception)
                    {
                        l.Add(sjce);
                    }
                }
            }
            return l;
        }

        protected StorageInfoEventArgs GetEventArgs()
        {
            StorageInfoEventArgs args = new StorageInfoEventArgs();
            args.vdjobs = new List<VirtualDiskJobs>();
            // The result is always a new object, with an entry for each virtual disk even when it
            // has no jobs.
            foreach (VirtualDiskCimElement vd in _virtualDisks.Values)
            {
                VirtualDiskJobs vdj = new VirtualDiskJobs();
                vdj.vd = vd;
                vdj.isSystem = IsBootVD(vd);
                vdj.jobs = GetJobsForVD(vd);
                args.vdjobs.Add(vdj);
            }

            return args;
        }

        public NORVENOR_VirtualDisk GetVirtualDisks()
        {
            lock (cache)
            {
                lock (_virtualDisks)
                {
                    // Taken under both locks, matching the nesting in UpdateVirtualDisks, so the
                    // clone is never made part-way through a reload.
                    return _virtualDisks.Clone<NORVENOR_VirtualDisk>();
                }
            }
        }

        protected void UpdateVirtualDisks(Object o)
        {
            lock (cache)
            {
                if (_stopped)
                    return;

                lock (_virtualDisks)
                {
                    try
                    {
                        // Load errors are swallowed. Handlers then get a snapshot built from
                        // whatever the collection still holds.
                        _virtualDisks.Load();
                    }
                    catch (Exception)
                    {
                    }
                }
                // Jobs and their links are loaded together under one lock, which keeps them
                // consistent for GetJobsForVD.
                lock (_jobToObjects)
                {
                    try
                    {
                        _jobs.Load();
                        _jobToObjects.Load();
                    }
                    catch (Exception)
                    {
                    }
                }

                // Raised while the cache lock is still held, so handlers run on the timer thread.
                // A handler that waits on another thread needing this lock will deadlock.
                if (_storageChangedEvent != null)
                {
                    StorageInfoEventArgs args = GetEventArgs();
                    if (args != null)
                        _storageChangedEvent(this, args);
                }
            }
        }

        private bool IsOurEvent(ManagementBaseObject evt)
        {
            string className = Base.GetStringVal(evt, "SourceClassName");

            if (className == string.Empty)
                return false;
            if (className != "NORVENOR_VirtualDisk")
                return false;

            return true;
        }

        /// <summary>
        /// Events whose source class is not NORVENOR_VirtualDisk are ignored. Each matching event resets
        /// a one-shot 3-second timer, so a burst of events causes a single reload.
        /// </summary>
        protected void StorageChanged(Object o, EventArrivedEventArgs args)
        {
            ManagementBaseObject evt = args.NewEvent;
            if (IsOurEvent(evt))
            {
                lock (cache)
                {
                    // Change(3000, Infinite) pushes back any pending due time. For example, events
                    // at 0 s and 2 s produce a single reload at about 5 s.
                    if (!_stopped && _virtualDiskUpdateTimer != null)
                        _virtualDiskUpdateTimer.Change(3000, Timeout.Infinite);
                }
            }
        }
    }
}
