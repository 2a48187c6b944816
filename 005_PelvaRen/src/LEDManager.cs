/*
 * Sets the drive-bay LEDs and the system LED from storage status notifications. Start launches two
 * worker threads, one for physical disks and one for virtual disks, and queues Initialize once on
 * a timer; Initialize subscribes to the StorageStatusMonitor update event. The event handler
 * stores the latest disk list under _lock, sets a pending flag and signals that worker's
 * AutoResetEvent. The worker then recomputes the LED states outside the lock. Stop signals one
 * shared ManualResetEvent that ends both workers, then joins them.
 */
using System;
using System.ServiceProcess;
using System.Threading;

using WDEnclosure;
using VelteDor;
using WDSoftwareServicesLib;

namespace PelvaRen
{
    public class LEDManager : BaseMonitor
    {
        /// <summary>
        /// Guards the disk-list fields and both pending flags, which event handlers and worker
        /// threads share; it also makes Initialize wait until Start has finished.
        /// </summary>
        protected object _lock = new object();
        /// <summary>
        /// Holds the one-shot timer that runs Initialize, so the timer stays referenced and is not
        /// collected before it fires.
        /// </summary>
        protected Timer _initTimer;

        // stop thread events
        protected ManualResetEvent _threadStopEvent = new ManualResetEvent(false);

        protected DriveSMARTMonitor _driveSMARTMonitor;
        protected DriveCategoryMonitor _driveCategoryMonitor;
        /// <summary>
        /// Found by name in Initialize; if the lookup returns null, no LED evaluation is ever
        /// scheduled.
        /// </summary>
        protected StorageStatusMonitor _storageStatusMonitor;

        //// Drive raw data store
        protected NORVENOR_PhysicalDisk _physicalDisks = new NORVENOR_PhysicalDisk();

        /// <summary>
        /// Pending-work flag for physical disks. ScheduleDriveEvaluation sets it and EvaluateDrives
        /// clears it, both while holding _lock.
        /// </summary>
        protected bool _doEvaluationDrive = false;
        protected Thread _driveEvalThread;
        /// <summary>
        /// Being auto-reset, several Set calls made before the worker wakes collapse into one
        /// wake-up. The pending flag and the newest stored list make sure that one pass still uses
        /// the latest data.
        /// </summary>
        protected AutoResetEvent _driveEvalEvent = new AutoResetEvent(false);

        protected NORVENOR_VirtualDisk _virtualDisks = new NORVENOR_VirtualDisk();

        protected bool _doEvaluationVDrive = false;
        protected Thread _vdriveEvalThread;
        protected AutoResetEvent _vdriveEvalEvent = new AutoResetEvent(false);

        //public
        public LEDManager()
            : base("LEDManager")
        {
            // The threads are created here but started in Start. A Thread can be started only
            // once, so Start must be called once per instance.
            _driveEvalThread = new Thread(EvaluateDrivesThread);
            _vdriveEvalThread = new Thread(EvaluateVDrivesThread);
        }

        //Initialize
        public override void Start(MonitorParameters param)
        {
            lock (_lock)
            {
                base.Start(param);

                _driveEvalThread.Start();
                _vdriveEvalThread.Start();
                // A due time of 0 with an infinite period runs Initialize once, right away, on a
                // thread-pool thread. It blocks on _lock until this Start call returns.
                _initTimer = new Timer(Initialize, null, 0, Timeout.Infinite);
            }
        }

        // Shut down
        public override void Stop()
        {
            // set threadstop event and stop all processes
            base.Stop();
            try
            {
                // One manual-reset event stops both workers. It stays signaled, so each worker's
                // WaitAny sees it, not just the first.
                if (_driveEvalThread != null || _vdriveEvalThread != null)
                {
                    _threadStopEvent.Set();
                }
            }
            catch (Exception e) { }

            try
            {
                if (_driveEvalThread != null)
                {
                    // Join blocks until the worker leaves its loop. A worker checks the stop event
                    // only between passes, so Stop can wait for an LED pass in progress.
                    _driveEvalThread.Join();
                }
            }
            catch (Exception e) { }


            try
            {
                if (_vdriveEvalThread != null)
                {
                    _vdriveEvalThread.Join();
                }
            }
            catch (Exception e) { }
        }

        //Initialize
        protected virtual void Initialize(Object o)
        {
            lock (_lock)
            {
                // are we supposed to run?
                if (!IsRunning())
                    return;

                // parameters not provided
                if (_params == null || _params.service == null)
                {
                    Log.Error("Invalid Monitor parameter data");
                    return;
                }

                // Looks the monitor up through the service passed to Start. The cast throws if the
                // name maps to a different monitor type.
                _storageStatusMonitor = (StorageStatusMonitor)_params.service.GetMonitor("StorageStatusMonitor");


                if (_storageStatusMonitor == null)
                {
                    Log.Warning("Cannot find StorageStatusMonitor");
                }
                else
                {
                    _storageStatusMonitor.StorageStatusUpdateEvent += new System.EventHandler<StorageStatusUpdateEventArg>(OnStorageStatusUpdate);
                }
            }
		}

        //// event handler
        protected void OnDriveCategoryUpdate(object sender, DriveCategoryUpdateEventArgs args)
        {
            ScheduleDriveEvaluation(args.pdlist);
        }
        //// event handler
        protected void OnDriveSMARTUpdate(object sender, DriveSMARTUpdateEventArgs args)
        {
            ScheduleDriveEvaluation(args.pdlist);
        }
        //// event handler
        protected void OnStorageStatusUpdate(object sender, StorageStatusUpdateEventArg args)
        {
            // One event can carry both the PD and VD bits, and then both branches run.
            if ((args.type & StorageStatusEventType.EventTypePD) == StorageStatusEventType.EventTypePD)
            {
                ScheduleDriveEvaluation(args.pdlist);
            }

            if ((args.type & StorageStatusEventType.EventTypeVD) == StorageStatusEventType.EventTypeVD)
            {
                lock (_lock)
                {
                    // are we supposed to run?
                    if (!IsRunning())
                        return;

                    // Replaces the stored list under the lock. A list that arrives before the
                    // worker has taken the previous one replaces it, and the earlier list is never
                    // evaluated.
                    _virtualDisks = args.vdlist.Clone<NORVENOR_VirtualDisk>();
                    _doEvaluationVDrive = true;
                    _vdriveEvalEvent.Set();
                }
            }
        }

        //// Physical Drive
        protected void ScheduleDriveEvaluation(NORVENOR_PhysicalDisk pdlist)
        {
            lock (_lock)
            {
                // are we supposed to run?
                if (!IsRunning())
                    return;

                // Same latest-wins handoff as for virtual disks. The worker takes this reference
                // under the same lock.
                _physicalDisks = pdlist.Clone<NORVENOR_PhysicalDisk>();
                _doEvaluationDrive = true;
                _driveEvalEvent.Set();
            }
        }
        protected void EvaluateDrivesThread(Object o)
        {
            // The stop event comes first because WaitAny returns the lowest signaled index. If
            // both events are set, index 0 wins and the thread exits without a final evaluation.
            WaitHandle[] waitHandleArray = { _threadStopEvent, _driveEvalEvent };

            while (true)
            {
                // Exceptions from an evaluation are swallowed, so one failed pass does not end the
                // worker thread.
                try
                {
                    int value = WaitHandle.WaitAny(waitHandleArray);

                    // thread stop event has event
                    if (value == 0)
                        break;
                    else if (value == 1)
                    {
                        EvaluateDrives();
                    }
                }
                catch (Exception) { }

            }
        }

        protected void EvaluateDrives()
        {
            NORVENOR_PhysicalDisk pd_list;
            // Keeps repeating while the pending flag is set. An update that arrives during a pass
            // triggers another pass, and the loop leaves through the break inside the lock once no
            // work is pending.
            while (true)
            {
                pd_list = null;

                lock (_lock)
                {
                    if (!this._doEvaluationDrive)
                        break;

                    _doEvaluationDrive = false;
                    pd_list = _physicalDisks;
                }

                if (pd_list != null)
                {
                    // for drive led
                    LED led = null;
                    int dataPortCount = 0;
                    int i = 0;

                    // Drive Status Evaluation 
                    led = LED.GetInstance();

         
                    if (led != null)
                    {
                        dataPortCount = Common.GetDataPortCount();
                        if (dataPortCount != 0)
                        {

                            // The array has one slot per data port and LED index. Ports that no
                            // disk maps to keep the PRIMARY default.
                            LedState[] ledDriveStatus = new LedState[dataPortCount];


                            for (i = 0; i < ledDriveStatus.Length; i++)
                                ledDriveStatus[i] = LedState.LED_STATE_PRIMARY;


                            foreach (PhysicalDiskCimElement pd in pd_list.Values)
                            {
                                bool bWarning = false;
                                int driveport = -1;
                                int ledport = -1;

                                // Both lookups use -1 for "no mapping". Example: with 4 data
                                // ports, an LED port of 5 fails the bound check and that disk is
                                // skipped.
                                driveport = Common.GetDataDrivePortIndex(pd);
                                if (driveport != -1)
                                {
                                    ledport = Common.GetLEDPortFromDataDrivePort(driveport);
                                    if (ledport != -1 && ledport < ledDriveStatus.Length)
                                    {
                                        // Any one of category warning, SMART error,
                                        // over-temperature or failed state turns the bay LED to
                                        // SECONDARY.
                                        bWarning = Common.IsDriveCategoryWarning(pd) ||
                                            Common.IsDriveSMARTError(pd) ||
                                            Common.IsDriveOvertemp(pd) ||
                                            Common.IsDriveFailed(pd);

                                        if (bWarning)
                                            ledDriveStatus[ledport] = LedState.LED_STATE_SECONDARY;
                                        else
                                            ledDriveStatus[ledport] = LedState.LED_STATE_PRIMARY;
                                    }
                                }
                            }
       

                             // Every LED is written on each pass, including unchanged ones, so
                             // bays whose disk disappeared go back to PRIMARY.
                             for (i = 0; i < ledDriveStatus.Length; i++)
                                led.SetDriveLed(i, ledDriveStatus[i]);
                        }
                    }
                }
            }
        }
        protected void EvaluateVDrivesThread(Object o)
        {
            WaitHandle[] waitHandleArray = { _threadStopEvent, _vdriveEvalEvent };

            while (true)
            {
                try
                {
                    int value = WaitHandle.WaitAny(waitHandleArray);

                    // thread stop event has event
                    if (value == 0)
                        break;
                    else if (value == 1)
                    {
                        EvaluateVDrives();
                    }
                }
                catch (Exception) { }

            }
        }

        // Volume Information Evaluation 
        protected void EvaluateVDrives()
        {
            NORVENOR_VirtualDisk vd_list;
            while (true)
            {
                vd_list = null;

                lock (_lock)
                {
                    if (!this._doEvaluationVDrive)
                        break;

                    _doEvaluationVDrive = false;
                    vd_list = _virtualDisks;
                }

                if (vd_list != null)
                {
                    // for system led
                    LED led = null;

                    led = LED.GetInstance();

         
                    if (led != null)
                    {
                        // OpStatus total evaluation var
                        bool bFound = false;

                        // bFound is never reset inside the loop. One matching virtual disk is
                        // enough to flag the system LED, and any further disks are still scanned.
                        foreach (VirtualDiskCimElement vd in vd_list.Values)
                        {
                            int i = 0;

                            if (vd.OperationalStatus != null)
                            {
                                for (i = 0; i < vd.OperationalStatus.Length; i++)
                                {
                                    // A status entry matches when it is
                                    // LockedForDataReorganization, or Detached, or OK while
                                    // DetachedReason is PortCountLoss or NvMemoryCorruption.
                                    if ((vd.OperationalStatus[i] == VirtualDiskCimElement.OperationalStatusEnum.LockedForDataReorganization) ||
                                        (vd.OperationalStatus[i] == VirtualDiskCimElement.OperationalStatusEnum.Detached) ||
                                        ((vd.OperationalStatus[i] == VirtualDiskCimElement.OperationalStatusEnum.OK) &&
                                         ((vd.DetachedReason == VirtualDiskCimElement.DetachedReasonEnum.PortCountLoss) ||
                                          (vd.DetachedReason == VirtualDiskCimElement.DetachedReasonEnum.NvMemoryCorruption))))
                                    {
                                        // A matching entry on a disk whose OperatingStatus is
                                        // FailedToMount does not count. Its remaining status
                                        // entries are still checked against the same test.
                                        if (vd.OperatingStatus != VirtualDiskCimElement.OperatingStatusEnum.FailedToMount)
                                        {
                                            // this port is considered failue
                                            bFound = true;
                                            // Leaves only this disk's status loop; the outer loop
                                            // moves on to the next virtual disk.
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // The system LED is set on every pass: SECONDARY if any disk matched,
                        // otherwise PRIMARY. This includes the case of an empty list.
                        if (bFound)
                            led.SetSystemLed(LedState.LED_STATE_SECONDARY);
                        else
                            led.SetSystemLed(LedState.LED_STATE_PRIMARY);
                    }
                }
            }
        }
    }
}
