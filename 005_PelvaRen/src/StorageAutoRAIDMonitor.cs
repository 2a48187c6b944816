/*
 * Keeps the boot volume mirrored. A one-shot timer fires 60 seconds after Start, reloads virtual
 * disks and disks, finds the disk the system boots from and matches it to a virtual disk by serial
 * number. It then looks up that virtual disk's storage subsystem and resiliency setting. A RAID1
 * boot virtual disk on model 0x9230 or 0x9480 goes to the rebuild path, and a RAID0 one on 0x9480
 * goes to the migrate path. Both paths pick a replacement physical disk with FindDiskForVDRebuild,
 * delete every virtual disk on it, then ask the subsystem to rebuild or migrate to RAID1; nothing
 * rearms the timer, so each Start yields one check.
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
    class StorageAutoRAIDMonitor : BaseMonitor
    {
        /// <summary>
        /// Serializes Start, Stop and the timer callback, and with them every reload of the
        /// collections below.
        /// </summary>
        protected Object _storageLock = null;

        /// <summary>
        /// Emptied and reloaded on each check; later steps query related objects through each
        /// element's Object.
        /// </summary>
        NORVENOR_VirtualDisk _virtualDisks = null;
        NORVENOR_Disk _disks = null;

        protected Object _eventTimerLock = null;
        protected Timer _eventTimer = null;

        /// <summary>
        /// Set once a too-small candidate has triggered a size alert; it stops further size alerts.
        /// While it is false, each check first clears both size alerts, and Start resets it.
        /// </summary>
        protected bool bGeneratedBootDriveSizeAlert;

        public StorageAutoRAIDMonitor()
            : base("StorageAutoRAIDMonitor")
        {
            _storageLock = new Object();

            _virtualDisks = new NORVENOR_VirtualDisk();
            _disks = new NORVENOR_Disk();
        }
        public override void Start(MonitorParameters param)
        {
            lock (_storageLock)
            {
                base.Start(param);

                bGeneratedBootDriveSizeAlert = false;

                // The timer and its lock are created on each Start; the one-shot timer calls
                // CheckAutoRAIDBoot once, 60000 ms later.
                _eventTimerLock = new Object();
                _eventTimer = new System.Threading.Timer(CheckAutoRAIDBoot, null, 60000, System.Threading.Timeout.Infinite);
            }
        }

        public override void Stop()
        {
            lock (_storageLock)
            {
                base.Stop();
            }

            // The timer is disabled after base.Stop; a callback already waiting on _storageLock
            // then sees IsRunning false and returns.
            lock (_eventTimerLock)
            {
                if (_eventTimer != null)
                {
                    _eventTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _eventTimer = null;
                }
            }
        }

        /// <summary>
        /// Returns the first disk with BootFromDisk set, in the collection's enumeration order, or
        /// null when no disk has it.
        /// </summary>
        protected DiskCimElement FindBootDisk()
        {
            foreach (CimElement ce in _disks.Values)
            {
                DiskCimElement disk = (DiskCimElement)ce;
                if (disk != null && disk.BootFromDisk)
                {
                    return disk;
                }
            }

            return null;
        }

        /// <summary>
        /// Case-sensitive comparison of the disk's serial number with the virtual disk's Name or
        /// FriendlyName; the first match wins. A disk with no serial number matches nothing.
        /// </summary>
        protected VirtualDiskCimElement FindVirtualDiskForDisk(DiskCimElement disk)
        {
            if (String.IsNullOrEmpty(disk.SerialNumber))
            {
                return null;
            }

            foreach (VirtualDiskCimElement vd in _virtualDisks.Values)
            {
                if (vd != null)
                {
                    if (String.Compare(vd.Name, disk.SerialNumber) == 0 ||
                        String.Compare(vd.FriendlyName, disk.SerialNumber) == 0)
                    {
                        return vd;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fetches one object of objectCls by ObjectId, building a path of the form
        /// scope:class.ObjectId='id'. An empty id returns null without a query, and any failure is
        /// logged and also returns null.
        /// </summary>
        protected ManagementObject GetStorageObjectWithId(string objectCls, string objectId)
        {
            ManagementObject o = null;

            if (String.IsNullOrEmpty(objectId))
            {
                return o;
            }

            // "%'" is used instead of quotes; put quotes back in
            String tmp = objectId.Replace("%\'", "\"");

            try
            {
                o = new ManagementObject(Cim.GetScope() + ":" + objectCls + ".ObjectId='" + tmp + "'");
                // Get binds the object now, so a missing object fails inside this try instead of
                // on a later property read.
                o.Get();
            }
            catch (Exception e)
            {
                Log.Warning("Unable to get {2}.ObjectId='{0}': {1}", objectId, e, objectCls);
                o = null;
            }

            return o;
        }

        /// <summary>
        /// Wraps the first associated instance of strResultClass via Factory.Create and attaches
        /// the raw object. Returns null when there is none or the query throws; callers cast the
        /// result to the element type they asked for.
        /// </summary>
        protected CimElement FindFirstRelatedItem(ManagementObject obj, string strResultClass)
        {
            try
            {
                ManagementObjectCollection moc = obj.GetRelated(strResultClass);
                foreach (ManagementObject o in moc)
                {
                    CimElement ce = VelteDor.Factory.Create(strResultClass, o);
                    ce.Object = o;
                    return ce; // return the first one
                }
            }
            catch (Exception e)
            {
                Log.Warning("Unable to get associated {1} object: {0}", e, strResultClass);
            }

            return null;
        }

        /// <summary>
        /// Returns a new list loaded from the NORVENOR_PhysicalDisk objects associated with obj,
        /// empty when there are none. It returns null only when the query or load throws, and
        /// callers treat that as failure.
        /// </summary>
        protected NORVENOR_PhysicalDisk FindPhysicalDisksForObject(ManagementObject obj)
        {
            try
            {
                ManagementObjectCollection moc = obj.GetRelated("NORVENOR_PhysicalDisk");

                NORVENOR_PhysicalDisk pdList = new NORVENOR_PhysicalDisk();
                pdList.KeepObject = true;
                pdList.Load(moc);
                return pdList;
            }
            catch (Exception e)
            {
                Log.Warning("Unable to get associated physical disks: {0}", e);
            }

            return null;
        }
        /// <summary>
        /// Same pattern as FindPhysicalDisksForObject, for the virtual disks associated with obj.
        /// </summary>
        protected NORVENOR_VirtualDisk FindVirtualDisksForObject(ManagementObject obj)
        {
            try
            {
                ManagementObjectCollection moc = obj.GetRelated("NORVENOR_VirtualDisk");

                NORVENOR_VirtualDisk vdList = new NORVENOR_VirtualDisk();
                vdList.KeepObject = true;
                vdList.Load(moc);
                return vdList;
            }
            catch (Exception e)
            {
                Log.Warning("Unable to get associated virtual disks: {0}", e);
            }

            return null;
        }

        /// <summary>
        /// Returns the number after the only colon of DeviceId, so p:7 gives 7. An empty id, or one
        /// without exactly one colon, gives -1, which matches none of the allowed ports.
        /// </summary>
        protected int GetMarvellPDPortNumber(PhysicalDiskCimElement pd)
        {
            if (String.IsNullOrEmpty(pd.DeviceId))
            {
                return -1;
            }

            string[] a = pd.DeviceId.Split(':');
            if (a.Length != 2)
            {
                return -1;
            }

            return Int32.Parse(a[1]);
        }

        /// <summary>
        /// Reads ObjectId from the element's underlying management object. Returns an empty string
        /// when the element or its object is null.
        /// </summary>
        protected string GetRealObjectId(CimElement ci)
        {
            if (ci == null || ci.Object == null)
            {
                return String.Empty;
            }

            return VelteDor.Base.GetStringVal(ci.Object, "ObjectId");
        }

        /// <summary>
        /// Deletes every virtual disk associated with pd through the subsystem. A failed delete is
        /// logged and the loop goes on, but the result becomes false, so one failure out of three
        /// deletes still stops the rebuild or migrate. A disk with no virtual disks returns true,
        /// and a failed lookup returns false.
        /// </summary>
        protected Boolean CleanPhysicalDisk(PhysicalDiskCimElement pd, StorageSubsystemCimElement subsystem)
        {
            Boolean bRet = true;
            UInt32 rc = 0;

            NORVENOR_VirtualDisk vdList = FindVirtualDisksForObject(pd.Object);
            if (vdList == null)
            {
                return false;
            }
            foreach (VirtualDiskCimElement vd in vdList.Values)
            {
                String objectId = GetRealObjectId(vd);
                rc = NORVENOR_StorageSubsystem.DeleteVirtualDisk(subsystem, objectId);
                if (rc != 0)
                {
                    Log.Warning("CleanPhysicalDisk: Failed to delete virtual disk {0}: {1}", objectId, rc);
                    bRet = false;
                    continue;
                }

                Log.Info("CleanPhysicalDisk: Deleted virtual disk {0}", objectId);
            }
            return bRet;
        }

        /// <summary>
        /// Picks the first physical disk of the boot subsystem that can join the boot virtual disk,
        /// in enumeration order, or returns null. When a too-small disk is seen, it may raise a
        /// size alert as a side effect.
        /// </summary>
        protected PhysicalDiskCimElement FindDiskForVDRebuild(VirtualDiskCimElement bootVirtualDisk, StorageSubsystemCimElement bootVDSubsystem)
        {
            NORVENOR_PhysicalDisk bootPhysicalDisks = FindPhysicalDisksForObject(bootVirtualDisk.Object);
            if (bootPhysicalDisks == null)
            {
                return null;
            }

            // A count of 0 or of 2 or more both end the search here.
            if (bootPhysicalDisks.Count != 1)
            {
                Log.Warning("FindDiskForVDRebuild: boot virtual disk has {0} physical disks", bootPhysicalDisks.Count);
                return null;
            }

            NORVENOR_PhysicalDisk pdList = FindPhysicalDisksForObject(bootVDSubsystem.Object);
            if (pdList == null)
            {
                return null;
            }

            foreach (PhysicalDiskCimElement pd in pdList.Values)
            {
                int iMarvPortNum = -1;
                bool bPhysicalDiskUsed = false;

                // Skips disks with no DeviceId and system disks; JBOD disks are used only with
                // ConsentToUse.
                if (String.IsNullOrEmpty(pd.DeviceId))
                {
                    continue;
                }
                if (pd.Category == PhysicalDiskCimElement.CategoryEnum.SystemDisk)
                {
                    continue;
                }

                if (pd.Category == PhysicalDiskCimElement.CategoryEnum.JBOD)
                {
                    if (!pd.ConsentToUse)
                    {
                        continue;
                    }
                }

                // Skips the disk that already backs the boot virtual disk, matched by serial
                // number.
                foreach (PhysicalDiskCimElement bootPhysicalDisk in bootPhysicalDisks.Values)
                {
                    if (bootPhysicalDisk.SerialNumber == pd.SerialNumber)
                    {
                        bPhysicalDiskUsed = true;
                        break;
                    }
                }

                if (bPhysicalDiskUsed)
                {
                    continue;
                }

                // Allowed ports depend on the subsystem model: 0 or 1 for 0x9230, and 0 or 7 for
                // 0x9480. Any other model rejects every disk.
                iMarvPortNum = GetMarvellPDPortNumber(pd);
                if (bootVDSubsystem.Model == "0x9230")
                {
                    switch (iMarvPortNum)
                    {
                        case 0:
                        case 1:
                            // these are our ports
                            break;
                        default:
                            continue;
                    }
                }
                else if (bootVDSubsystem.Model == "0x9480")
                {
                    switch (iMarvPortNum)
                    {
                        case 0:
                        case 7:
                            // these are our ports
                            break;
                        default:
                            continue;
                    }
                }
                else
                {
                    continue;
                }

                // A disk smaller than the boot virtual disk is skipped. Only the first such disk
                // in a run raises an alert: port 0 uses the Drive0 alert id, and port 1 or 7 uses
                // the Drive1 id.
                if (pd.Size < bootVirtualDisk.Size)
                {
                    if (!bGeneratedBootDriveSizeAlert)
                    {
                        // generate an alert that we are removing this drive because it's too small
                        List<PhysicalDiskCimElement> pdAList = new List<PhysicalDiskCimElement>();
                        String alertId;
                        if (iMarvPortNum == 0)
                        {
                            alertId = "WDBootDrive0SizeFailureAlert";
                        }
                        else
                        {
                            alertId = "WDBootDrive1SizeFailureAlert";
                        }
                        pdAList.Add(pd);
                        AlertCimElement alert = AlertHelper.MakePDAlert(Name, alertId, pdAList);
                        if (alert != null)
                        {
                            AlertHelper.MaybeRaiseAlert(alert);
                        }

                        // Set even when MakePDAlert returned null, so no further size alert is
                        // made until Start resets the flag.
                        bGeneratedBootDriveSizeAlert = true;
                    }

                    continue;
                }


                // this is a good drive candidate
                return pd;
            }

            return null;
        }

        /// <summary>
        /// Handles a RAID1 boot volume. It skips the volume when it is busy, resumes a suspended
        /// rebuild job and leaves any other rebuild job alone. Otherwise, when any
        /// OperationalStatus entry is Degraded or ActuallyDegraded, it cleans a candidate disk and
        /// starts a rebuild onto it.
        /// </summary>
        protected void CheckAutoRAIDBootRebuild(VirtualDiskCimElement bootVirtualDisk, StorageSubsystemCimElement bootVDSubsystem)
        {
            PhysicalDiskCimElement bootNewPD = null;
            UInt32 rc = 0;
            Boolean bDegraded = false;

            // if the virtual disk is busy, we can't do anything about it now
            if (bootVirtualDisk.OperatingStatus == VirtualDiskCimElement.OperatingStatusEnum.Busy ||
                bootVirtualDisk.OperatingStatus == VirtualDiskCimElement.OperatingStatusEnum.InService ||
                bootVirtualDisk.OperatingStatus == VirtualDiskCimElement.OperatingStatusEnum.OK_Info)
            {
                Log.Warning("CheckAutoRAIDBootRebuild: virtual disk is busy {0}", bootVirtualDisk.OperatingStatus.ToString());
                return;
            }

            // look for a paused rebuild in progress
            if (bootVirtualDisk.OperatingStatus == VirtualDiskCimElement.OperatingStatusEnum.Degraded)
            {
                StorageJobCimElement sj = (StorageJobCimElement)FindFirstRelatedItem(bootVirtualDisk.Object, "NORVENOR_StorageJob");

                if (sj != null && sj.JobType == StorageJobCimElement.JobTypeEnum.Rebuild)
                {
                    if (sj.State == StorageJobCimElement.JobStateEnum.Suspended)
                    {
                        // try to resume it
                        Log.Warning("CheckAutoRAIDBootRebuild: virtual disk {0} rebuild paused, attempt to resume", GetRealObjectId(bootVirtualDisk));
                        // Asking the suspended job to Start is the resume; any nonzero return code
                        // counts as failure.
                        rc = NORVENOR_StorageJob.RequestStateChange(sj, StorageJobCimElement.JobRequestStateEnum.Start);
                        if (rc != 0)
                        {
                            Log.Warning("CheckAutoRAIDBootRebuild: Failed to start resume on virtual disk {0}: {1}", GetRealObjectId(bootVirtualDisk), rc);
                            return;
                        }

                        Log.Info("CheckAutoRAIDBootRebuild: Rebuild resumed on virtual disk {0}", GetRealObjectId(bootVirtualDisk));
                    }
                    else
                    {
                        Log.Warning("CheckAutoRAIDBootRebuild: virtual disk {0} rebuild is in state {1}",
                            GetRealObjectId(bootVirtualDisk),
                            sj.State.ToString());
                    }
                    return;
                }
            }

            // Scans all entries, and either degraded value is enough.
            foreach (VirtualDiskCimElement.OperationalStatusEnum os in bootVirtualDisk.OperationalStatus)
            {
                if (os == VirtualDiskCimElement.OperationalStatusEnum.ActuallyDegraded)
                {
                    bDegraded = true;
                    break;
                }
                else if (os == VirtualDiskCimElement.OperationalStatusEnum.Degraded)
                {
                    bDegraded = true;
                    break;
                }
            }

            if (!bDegraded)
            {
                return;
            }

            // this virtual disk needs attention, find a physical disk that is a good candidate for rebuilding
            bootNewPD = FindDiskForVDRebuild(bootVirtualDisk, bootVDSubsystem);

            if (bootNewPD == null)
            {
                Log.Warning("CheckAutoRAIDBootRebuild: Unable to find a physical disk for VD rebuild");
                return;
            }

            // Cleaning must succeed before the rebuild request is sent; if any delete fails, no
            // rebuild starts.
            if (!CleanPhysicalDisk(bootNewPD, bootVDSubsystem))
            {
                Log.Warning("CheckAutoRAIDBootRebuild: Failed to clean physical disk {0}", GetRealObjectId(bootNewPD));
                return;
            }
            // ok. start the rebuild
            Log.Info("CheckAutoRAIDBootRebuild: Starting rebuild on virtual disk {0} with physical disk {1}",
                GetRealObjectId(bootVirtualDisk),
                GetRealObjectId(bootNewPD));

            // The rebuild names the boot virtual disk and a one-element array holding the
            // candidate's ObjectId; a nonzero return code means it did not start.
            rc = NORVENOR_StorageSubsystem.RebuildVirtualDisk(bootVDSubsystem, GetRealObjectId(bootVirtualDisk), new string[] { GetRealObjectId(bootNewPD) });
            if (rc != 0)
            {
                Log.Warning("CheckAutoRAIDBootRebuild: Failed to start rebuild on virtual disk {0}: {1}",
                    GetRealObjectId(bootVirtualDisk),
                    rc);
                return;
            }

            Log.Info("CheckAutoRAIDBootRebuild: Rebuild started on virtual disk {0}", GetRealObjectId(bootVirtualDisk));
        }

        /// <summary>
        /// Handles a RAID0 boot volume. It acts only when the volume is not busy or Degraded and
        /// its first OperationalStatus entry is OK. It then cleans a candidate disk and asks the
        /// subsystem to migrate the volume to RAID1 with it.
        /// </summary>
        protected void CheckAutoRAIDBootMigrate(VirtualDiskCimElement bootVirtualDisk, StorageSubsystemCimElement bootVDSubsystem)
        {
            PhysicalDiskCimElement bootNewPD = null;
            UInt32 rc = 0;
            Boolean bNormal = false;

            // if the virtual disk is busy, we can't do anything about it now
            if (bootVirtualDisk.OperatingStatus == VirtualDiskCimElement.OperatingStatusEnum.Busy ||
                bootVirtualDisk.OperatingStatus == VirtualDiskCimElement.OperatingStatusEnum.InService ||
                bootVirtualDisk.OperatingStatus == VirtualDiskCimElement.OperatingStatusEnum.OK_Info ||
                bootVirtualDisk.OperatingStatus == VirtualDiskCimElement.OperatingStatusEnum.Degraded)
            {
                Log.Warning("CheckAutoRAIDBootMigrate: virtual disk is busy {0}", bootVirtualDisk.OperatingStatus.ToString());
                return;
            }

            // make sure the first operational status of the virtual disk is normal
            foreach (VirtualDiskCimElement.OperationalStatusEnum os in bootVirtualDisk.OperationalStatus)
            {
                if (os == VirtualDiskCimElement.OperationalStatusEnum.OK)
                {
                    bNormal = true;
                }
                break;
            }

            if (!bNormal)
            {
                Log.Warning("CheckAutoRAIDBootMigrate: boot virtual disk is not in normal state");
                return;
            }

            // find a physical disk that is a good candidate for the migrate
            bootNewPD = FindDiskForVDRebuild(bootVirtualDisk, bootVDSubsystem);

            if (bootNewPD == null)
            {
                Log.Warning("CheckAutoRAIDBootMigrate: Unable to find a physical disk for VD migrate");
                return;
            }

            if (!CleanPhysicalDisk(bootNewPD, bootVDSubsystem))
            {
                Log.Warning("CheckAutoRAIDBootMigrate: Failed to clean physical disk {0}", GetRealObjectId(bootNewPD));
                return;
            }
            // ok. start the migrate
            Log.Info("CheckAutoRAIDBootMigrate: Starting migrate on virtual disk {0} with physical disk {1}",
                GetRealObjectId(bootVirtualDisk),
                GetRealObjectId(bootNewPD));

            rc = NORVENOR_StorageSubsystem.MigrateVirtualDisk(bootVDSubsystem, GetRealObjectId(bootVirtualDisk), new string[] { GetRealObjectId(bootNewPD) }, "RAID1");
            if (rc != 0)
            {
                Log.Warning("CheckAutoRAIDBootMigrate: Failed to start migrate on virtual disk {0}: {1}",
                    GetRealObjectId(bootVirtualDisk),
                    rc);
                return;
            }

            Log.Info("CheckAutoRAIDBootMigrate: Migrate started on virtual disk {0}", GetRealObjectId(bootVirtualDisk));
        }

        /// <summary>
        /// Timer callback. The whole check runs under _storageLock, and any exception is logged
        /// rather than passed to the timer thread.
        /// </summary>
        protected void CheckAutoRAIDBoot(Object o)
        {
            lock (_storageLock)
            {
                if (!IsRunning())
                {
                    return;
                }

                try
                {
                    if (!bGeneratedBootDriveSizeAlert)
                    {
                        // clear this out so we can try again
                        AlertHelper.MaybeClearAlert("WDBootDrive0SizeFailureAlert");
                        AlertHelper.MaybeClearAlert("WDBootDrive1SizeFailureAlert");
                    }

                    // Both collections are emptied and reloaded on every check.
                    _virtualDisks.Clear();
                    _disks.Clear();

                    _virtualDisks.KeepObject = true;
                    _disks.KeepObject = true;

                    // Either load failing ends this check, and because the timer is one-shot, no
                    // retry happens until the next Start.
                    if (!_virtualDisks.Load())
                    {
                        Log.Warning("LoadObjects: Failed to load virtual disks");
                        return;
                    }

                    if (!_disks.Load())
                    {
                        Log.Warning("LoadObjects: Failed to load disks");
                        return;
                    }

                    DiskCimElement bootDisk = FindBootDisk();
                    if (bootDisk == null)
                    {
                        Log.Warning("CheckAutoRAIDBoot: Unable to find boot disk");
                        return;
                    }

                    VirtualDiskCimElement bootVirtualDisk = FindVirtualDiskForDisk(bootDisk);
                    if (bootVirtualDisk == null)
                    {
                        Log.Warning("CheckAutoRAIDBoot: Unable to find boot virtual disk");
                        return;
                    }

                    // The subsystem and the resiliency setting are each the first related item of
                    // the boot virtual disk.
                    StorageSubsystemCimElement bootVDSubsystem = (StorageSubsystemCimElement)FindFirstRelatedItem(bootVirtualDisk.Object, "NORVENOR_StorageSubsystem");
                    if (bootVDSubsystem == null)
                    {
                        Log.Warning("CheckAutoRAIDBoot: Unable to find boot storage subsystem");
                        return;
                    }

                    ResiliencySettingCimElement bootVDResiliencySetting = (ResiliencySettingCimElement)FindFirstRelatedItem(bootVirtualDisk.Object, "NORVENOR_ResiliencySetting");
                    if (bootVDResiliencySetting == null)
                    {
                        Log.Warning("CheckAutoRAIDBoot: Unable to find boot virtual disk resiliency setting");
                        return;
                    }

                    Log.Info("CheckAutoRAIDBoot: Found boot disk {0} with associated virtual disk {1},{2} with {3} resiliency setting on subsystem {4}",
                        bootDisk.Number, bootVirtualDisk.FriendlyName,
                        GetRealObjectId(bootVirtualDisk),
                        bootVDResiliencySetting.Name,
                        bootVDSubsystem.Model);

                    // Exact string matches choose the path; any other setting and model
                    // combination is logged above and nothing more is done.
                    if (bootVDResiliencySetting.Name == "RAID1" &&
                        (bootVDSubsystem.Model == "0x9230" || bootVDSubsystem.Model == "0x9480"))
                    {
                        CheckAutoRAIDBootRebuild(bootVirtualDisk, bootVDSubsystem);
                    }
                    else if (bootVDResiliencySetting.Name == "RAID0" &&
                        (bootVDSubsystem.Model == "0x9480"))
                    {
                        CheckAutoRAIDBootMigrate(bootVirtualDisk, bootVDSubsystem);
                    }
                }
                catch (Exception e)
                {
                    Log.Warning("Exception in CheckAutoRAIDBoot: {0}",
                        e);
                }
            }
        }
    }
}
