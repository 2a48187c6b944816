using System;
using System.Collections.Generic;
using System.Threading;
using System.Management;

using WDSoftwareServicesLib;
using VelteDor;
using SysCfg;

namespace VelteTec
{
    /// <summary>
    /// Represents the information associated with the host.
    /// </summary>
    public class StorageInfo : BaseInfo
    {
        /// <summary>
        /// Handlers are called on the worker thread after the pool and physical disk lists have
        /// been rebuilt.
        /// </summary>
        public EventHandler<BaseInfoChangeEventArgs> StoragePoolInfoChanged;

        //The total unallocated size to which Virtual Disks can be created.
        public ulong UnallocatedSize { get { return _unallocatedSize; } }

        // The total allocated size in use by Virtual Disks.
        public ulong AllocatedSize { get { return _allocatedSize; } }

        public NORVENOR_Disk DiskCimList { get { return _diskCimList; } }

        public NORVENOR_PhysicalDisk PhysicalDiskCimList { get { return _physicalDiskCimList; } }

        public NORVENOR_StoragePool StoragePoolCimList { get { return _storagePoolCimList; } }

        public NORVENOR_VirtualDisk VirtualDiskCimList { get { return _virtualDiskCimList; } }

        public NORVENOR_Volume VolumeCimList { get { return _volumeCimList; } }

        public NORVENOR_Partition PartitionCimList { get { return _partitionCimList; } }

        public NORVENOR_ResiliencySetting ResiliencySettingCimList { get { return _resiliencySettingCimList; } }

        public NORVENOR_StoragePoolToPhysicalDisk StoragePoolToPhysicalDiskCimList { get { return _storagePoolToPhysicalDiskCimList; } }

        public NORVENOR_StoragePoolToVirtualDisk StoragePoolToVirtualDiskCimList { get { return _storagePoolToVirtualDiskCimList; } }

        public NORVENOR_VirtualDiskToPhysicalDisk VirtualDiskToPhysicalDiskCimList { get { return _virtualDiskToPhysicalDiskCimList; } }

        public NORVENOR_VirtualDiskToResiliencySetting VirtualDiskToResiliencySettingCimList { get { return _virtualDiskToResiliencySettingCimList; } }

        public NORVENOR_PartitionToVirtualDisk PartitionToVirtualDiskCimList { get { return _partitionToVirtualDiskCimList; } }

        public NORVENOR_PartitionToVolume PartitionToVolumeCimList { get { return _partitionToVolumeCimList; } }

        public NORVENOR_DiskToPartition DiskToPartitionCimList { get { return _diskToPartitionCimList; } }

        /// <summary>
        /// Constructor to create an instance of StorageInfo for the local computer.
        /// </summary>
        public StorageInfo() : this(string.Empty, string.Empty, string.Empty)
        {
        }

        private object StoragePoolListLock = new object();
        private object PhysicalDiskListLock = new object();
        private NORVENOR_Disk _diskCimList = null;
        private NORVENOR_PhysicalDisk _physicalDiskCimList = null;
        private NORVENOR_StoragePool _storagePoolCimList = null;
        private NORVENOR_VirtualDisk _virtualDiskCimList = null;
        private NORVENOR_Volume _volumeCimList = null;
        private NORVENOR_Partition _partitionCimList = null;
        private NORVENOR_ResiliencySetting _resiliencySettingCimList = null;
        private NORVENOR_StoragePoolToPhysicalDisk _storagePoolToPhysicalDiskCimList = null;
        private NORVENOR_StoragePoolToVirtualDisk _storagePoolToVirtualDiskCimList = null;
        private NORVENOR_VirtualDiskToPhysicalDisk _virtualDiskToPhysicalDiskCimList = null;
        private NORVENOR_VirtualDiskToResiliencySetting _virtualDiskToResiliencySettingCimList = null;
        private NORVENOR_PartitionToVirtualDisk _partitionToVirtualDiskCimList = null;
        private NORVENOR_PartitionToVolume _partitionToVolumeCimList = null;
        private NORVENOR_DiskToPartition _diskToPartitionCimList = null;
        private NORVENOR_StorageJobToAffectedStorageObject _storageJobToAffectedStorageObjectCimList = null;

        private List<StoragePoolInfo> _storagePoolList = new List<StoragePoolInfo>();
        private List<PhysicalDiskInfo> _physicalDiskList = new List<PhysicalDiskInfo>();

        private ulong _unallocatedSize = 0;
        private ulong _allocatedSize = 0;

        private volatile StorageInfoListener _listenerThread = null;
        private Thread _workerThread = null;
        private volatile AutoResetEvent _storageChangeEvent = null;
        private volatile AutoResetEvent _storagePoolChangeEvent = null;

        private volatile AutoResetEvent _terminateEvent = null;
        /// <summary>
        /// This holds exactly two handles, filled in the constructor in the order that
        /// StorageChangeEventHandler's switch expects.
        /// </summary>
        private volatile AutoResetEvent[] _storageChangeWaitEvents = new AutoResetEvent[2];
        private volatile bool threadRunning = false;
        private object lockObject = new Object();

        static WD_MODEL_PLATFORM platform;
        /// <summary>
        /// Constructor to create an instance of StorageInfo.  
        /// </summary>
        /// <param name="remoteComputer">Name of the computer to connect to.</param>
        /// <param name="username">The user name to be used for the connection operation.</param>
        /// <param name="password">The password to use for the connection.</param>
        /// <returns>An instance of the StorageInfo object.</returns>
        public StorageInfo(String remoteComputer, String username, String password) : base(remoteComputer, username, password)
        {
            // This field is static, so every instance shares the platform read by the most
            // recently constructed StorageInfo. CalculateStorageSize depends on it.
            platform = Identity.GetModelPlatform();
            threadRunning = true;
            _terminateEvent = new AutoResetEvent(false);
            _storageChangeEvent = new AutoResetEvent(false);
            _storagePoolChangeEvent = new AutoResetEvent(false);
            // The slot order matters. Terminate must stay at index 0 so it has priority in
            // WaitAny, and index 1 is the reload case in StorageChangeEventHandler.
            _storageChangeWaitEvents[0] = _terminateEvent;
            _storageChangeWaitEvents[1] = _storageChangeEvent;
            // The worker only waits. Nothing is loaded until Load or RaiseInfoChanged sets the
            // change event.
            _workerThread = new Thread(new ThreadStart(StorageChangeEventHandler));
            _workerThread.Start();
        }

        /// <summary>
        /// Gets a copy of the list of storage pools that have been loaded.
        /// </summary>
        /// <returns>A list of storage pool info objects that describe an enumeration of the storage pools found.</returns>
        public List<StoragePoolInfo> GetStoragePoolList()
        {
            // Each entry is a new StoragePoolInfo built from the stored one, so the caller's list
            // is separate from the internal one. The lock stops a reload from clearing the list
            // while it is copied.
            List<StoragePoolInfo> spList = new List<StoragePoolInfo>();
            lock (StoragePoolListLock)
            {
                foreach (StoragePoolInfo info in _storagePoolList)
                {
                    spList.Add(new StoragePoolInfo(info));
                }
            }

            return spList;
        }

        public List<PhysicalDiskInfo> GetPhysicalDiskList()
        {
            // Each entry is a new PhysicalDiskInfo built from the stored one. The lock stops
            // LoadPhysicalDiskInfo from clearing the list while it is copied.
            List<PhysicalDiskInfo> pdList = new List<PhysicalDiskInfo>();
            lock (PhysicalDiskListLock)
            {
                foreach (PhysicalDiskInfo info in _physicalDiskList)
                {
                    pdList.Add(new PhysicalDiskInfo(info));
                }
            }

            return pdList;
        }

        public void StartListening()
        {
            try
            {
                // The previous listener is stopped first, so at most one listener exists at a
                // time.
                StopListening();
                _listenerThread = new StorageInfoListener(this);
                _listenerThread.Start();
            }
            catch (SystemException e)
            {
                Log.Except(e.Message);
            }
        }

        public void StopListening()
        {
            if (_listenerThread != null)
            {
                _listenerThread.Stop();
                _listenerThread = null;
            }
        }


        /// <summary>
        /// Loads this instance for Logical pool(based on virtual disk)
        /// </summary>
        public override void Load()
        {
            // This only signals the worker and returns at once. The data is loaded asynchronously,
            // and completion is reported through InfoChanged and StoragePoolInfoChanged.
            if (_storageChangeEvent != null)
            {
                _storageChangeEvent.Set();
            }
        }

        /// <summary>
        /// Loads unallocated disks for JBOD.
        /// </summary>
        public void LoadUnallocatedDiskforJBOD()
        {
            // This runs on the caller's thread, not the worker. It refreshes the disk tables and
            // GetPhysicalDiskList, but does not recompute sizes, rebuild pools or raise events.
            LoadPhysicalDiskCim();
            LoadPhysicalDiskInfo();
        }

        /// <summary>
        /// Release all resources.  
        /// </summary>
        /// <returns></returns>
        public override void Dispose()
        {
            StopListening();
            // The flag and the terminate event together end the loop. The wait is bounded at two
            // seconds, so Dispose always returns.
            threadRunning = false;
            _terminateEvent.Set();
            if (_workerThread != null && _workerThread.IsAlive)
            {
                _workerThread.Join(2000);
                _workerThread = null;
            }
        }

        public override void RaiseInfoChanged()
        {
            Log.Debug("StorageInfo.RaiseInfoChanged()");
            if (_storageChangeEvent != null)
            {
                _storageChangeEvent.Set();
            }
        }

        public bool RequestStateChange(string uniqueId, PhysicalDiskCimElement.RequestedStateEnum requestState, Boolean consentToUse)
        {

            // The disk is looked up by UniqueId, and the result is passed unchanged to the state
            // change call.
            ManagementObject moPhysicalDisk = VelteDor.NORVENOR_PhysicalDisk.GetPDByUniqueId(uniqueId);

            return VelteDor.NORVENOR_PhysicalDisk.RequestStateChange(moPhysicalDisk,
                    requestState, consentToUse);
        }

        public bool SetLocationIndicator(string uniqueId, bool enable)
        {
            NORVENOR_PhysicalDisk norvenor_pd = NORVENOR_PhysicalDisk.GetInstance();
            return norvenor_pd.SetLocationIndicator(uniqueId, enable);
        }

        public bool GetSubsystemJBODMode()
        {
            NORVENOR_StorageSubsystem norvenor_ss = NORVENOR_StorageSubsystem.GetInstance();
            // The subsystem is reloaded before reading, so the mode reflects current hardware
            // state rather than the last cached load.
            norvenor_ss.Load();
            return norvenor_ss.GetJBODMode();
        }
        public bool SetSubsystemJBODMode(bool enable)
        {
            NORVENOR_StorageSubsystem norvenor_ss = NORVENOR_StorageSubsystem.GetInstance();
            // The subsystem is reloaded before the change, so SetJBODMode acts on current state.
            norvenor_ss.Load();
            return norvenor_ss.SetJBODMode(enable);
        }
        /// <summary>
        /// The single-disk form wraps the id in a one-item list and follows the same rules as the
        /// list form.
        /// </summary>
        public bool SetDiskJBODMode(string uniqueId, bool enable)
        {
            List<string> uidList = new List<string>();
            uidList.Add(uniqueId);
            return SetDiskJBODMode(uidList, enable);
        }

        /// <summary>
        /// When enabling, nothing changes and false is returned if the subsystem does not support
        /// JBOD mode. If the subsystem is not yet in JBOD mode, it is switched on first, and then
        /// SetJBODModeExcept is called with the list and false.
        /// </summary>
        public bool SetDiskJBODMode(List<string> uniqueIdList, bool enable)
        {
            bool result = false;
            NORVENOR_PhysicalDisk norvenor_pd = NORVENOR_PhysicalDisk.GetInstance();
            if (enable)
            {
                NORVENOR_StorageSubsystem norvenor_ss = NORVENOR_StorageSubsystem.GetInstance();
                bool isJBODMode = false;
                if (norvenor_ss.SupportJBODMode(out isJBODMode))
                {
                    if (isJBODMode)
                    {
                        result = norvenor_pd.SetJBODMode(uniqueIdList, enable);
                    }
                    else
                    {
                        // If switching the subsystem fails, no disk is touched and the result
                        // stays false.
                        if (norvenor_ss.SetJBODMode(true))
                        {
                            result = norvenor_pd.SetJBODModeExcept(uniqueIdList, false); ;
                        }
                    }

                }
            }
            else
            {
                // Disabling changes only the listed disks and leaves the subsystem mode as it is.
                result = norvenor_pd.SetJBODMode(uniqueIdList, enable);

            }
            return result;
        }

        #region private functions

        private void StorageChangeEventHandler()
        {
            while (threadRunning)
            {
                try
                {
                    // WaitAny returns the lowest signalled index, so a pending terminate wins over
                    // a pending reload. Several Set calls on the AutoResetEvent before the worker
                    // wakes are merged into a single reload.
                    int index = WaitHandle.WaitAny(_storageChangeWaitEvents);
                    switch (index)
                    {
                        case 0:  //TerminateThread
                            threadRunning = false;
                            break;
                        case 1:
                            Log.Debug("StorageInfo.StorageChangeEventHandler: Calling CalculateStorageSize()");
                            // The disk tables must be reloaded before the sizes are computed.
                            // InfoChanged fires before the pool lists are rebuilt, so its handlers
                            // see the new sizes but may still get the old pools. Only
                            // StoragePoolInfoChanged means GetStoragePoolList is current.
                            LoadPhysicalDiskCim();
                            CalculateStorageSize();
                            // The delegate is copied to a local so that a handler removed between
                            // the null check and the call cannot cause a null invoke. All handlers
                            // run on the worker thread, and a slow handler holds up the next
                            // reload.
                            EventHandler<BaseInfoChangeEventArgs> infoChanged = InfoChanged;
                            if (infoChanged != null)
                            {
                                Log.Debug("StorageInfo.StorageChangeEventHandler(): Notifying client of InfoChanged event");
                                infoChanged(this, new BaseInfoChangeEventArgs(this));
                            }
                            Log.Debug("StorageInfo.StorageChangeEventHandler: Calling LoadStoragePoolInfo()");
                            LoadStoragePoolInfo();
                            LoadPhysicalDiskInfo();
                            infoChanged = StoragePoolInfoChanged;
                            if (infoChanged != null)
                            {
                                Log.Debug("StorageInfo.StorageChangeEventHandler(): Notifying client of StoragePoolInfoChanged event");
                                infoChanged(this, new BaseInfoChangeEventArgs(this));
                            }
                            break;

                    }
                }
                catch (Exception e)
                {
                    // A failed cycle is logged and the loop waits again. The lists and sizes keep
                    // whatever the failed cycle had written up to that point.
                    Log.Except("Exception in StoragechangeEventHandler(): {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Only the first associated resiliency setting is used. The result is an empty string when
        /// there is none.
        /// </summary>
        private string GetVirtualDiskRaidLevel(VirtualDiskCimElement vdCimElement)
        {
            string vdObjectId = (string)vdCimElement.GetPrimaryKey();
            string rsName = string.Empty;
            // to provide RaidLevel(rsName), we first find it by using VirtualDiskToResiliencySettingAssoc table
            // then making this to map to ResiliencySetting table
            NORVENOR_VirtualDiskToResiliencySetting instance = NORVENOR_VirtualDiskToResiliencySetting.GetInstance();
            List<CimElement> rscList;
            rscList = instance.GetSecondary(vdObjectId);
            foreach (CimElement cimel in rscList)
            {
                ResiliencySettingCimElement rsCimElement = (ResiliencySettingCimElement)cimel;
                rsName = rsCimElement.Name;
                break;
            }

            return rsName;
        }

        /// <summary>
        /// Only the first associated resiliency setting is used. The result is an empty string when
        /// there is none.
        /// </summary>
        private string GetStoragePoolRaidLevel(string spObjectId)
        {
            string rsName = string.Empty;
            //Find ResillencySetting instance which stCimElement is associated.
            VelteDor.NORVENOR_StoragePoolToResiliencySetting instance = NORVENOR_StoragePoolToResiliencySetting.GetInstance();
            List<CimElement> rssList = instance.GetSecondary(spObjectId);
            foreach (CimElement cimEl in rssList)
            {
                ResiliencySettingCimElement rsCimElement = (ResiliencySettingCimElement)cimEl;
                rsName = rsCimElement.Name;
                break;
            }
            return rsName;
        }

        private void LoadBootPoolInfo()
        {
            //calling LoadStoragePoolInfo();
            try
            {
                StoragePoolInfo bootStorageInfo = new StoragePoolInfo();

                string bootSerialNumber = string.Empty;

                //Find the disk that is the boot disk and get the serial number
                //of that disk
                foreach (KeyValuePair<object, CimElement> pair in _diskCimList)
                {
                    DiskCimElement disk = (DiskCimElement)pair.Value;
                    if (disk.BootFromDisk == true)
                    {
                        bootStorageInfo.Size = disk.Size;
                        bootSerialNumber = disk.SerialNumber;
                        break;
                    }
                }

                //We now know the serial number of the boot disk from the enclosure 
                //call above.  We can now iterate through the list of all virtual disks
                //and figure out which one is the boot virtual disk.  We look for the virtual
                //disk whose Name is equal to the serial number of the boot disk and grab
                //the object ID.  We can now use the object ID to find the associated pool friendly name (name of the 
                // Virtual Disk will be the same)
                bootStorageInfo.VirtualDiskList = new List<VirtualDiskInfo>();
                string vdObjectId = string.Empty;
                if (!string.IsNullOrEmpty(bootSerialNumber))
                {
                    NORVENOR_VirtualDisk vdEnum = NORVENOR_VirtualDisk.GetInstance();
                    foreach (KeyValuePair<object, CimElement> pair in vdEnum)
                    {
                        VirtualDiskCimElement vdCimElement = (VirtualDiskCimElement)pair.Value;
                        if (vdCimElement != null)
                        {
                            // The comparison is ordinal-insensitive but case-sensitive, and a
                            // match on either Name or FriendlyName is enough. Only the first
                            // matching virtual disk is used.
                            if (String.Compare(vdCimElement.Name, bootSerialNumber) == 0 ||
                                String.Compare(vdCimElement.FriendlyName, bootSerialNumber) == 0)
                            {
                                vdObjectId = vdCimElement.ObjectId;
                                VirtualDiskInfo info = new VirtualDiskInfo(vdCimElement);
                                info.RaidLevel = GetVirtualDiskRaidLevel(vdCimElement);
                                info.Size = vdCimElement.Size;
                                info.Partitions = GetPartitions(vdCimElement);
                                info.CurrentStorageJob = GetCurrentStorageJob((string)vdCimElement.GetPrimaryKey());
                                bootStorageInfo.VirtualDiskList.Add(info);
                                bootStorageInfo.HealthStatus = (StoragePoolCimElement.HealthStatusEnum)info.HealthStatus;
                                // This cast between two different enum types relies on their
                                // numeric values lining up.
                                bootStorageInfo.OperationalStatus = (StoragePoolCimElement.OperationalStatusEnum)info.OperationalStatus;
                                bootStorageInfo.RaidLevel = info.RaidLevel;
                                break;
                            }
                        }
                    }

                    //in the case that Assoc table is invalid( case of importing storage pool disk), 
                    //vdObjectId will be empty, so that Name will be empty as well, even though it is
                    //the boot pool. So better to handle this case not to make Configuration service
                    //fail because of empty Name. 
                    if (!string.IsNullOrEmpty(vdObjectId))
                    {
                        // The first pool in the association gives the boot pool its name. If none
                        // is found, Name keeps its default value.
                        List<CimElement> spList = _storagePoolToVirtualDiskCimList.GetPrimary(vdObjectId);
                        if (spList.Count > 0)
                        {
                            bootStorageInfo.Name = ((StoragePoolCimElement)spList[0]).FriendlyName;
                        }
                    }
                }
                
                bootStorageInfo.PhysicalDiskList = new List<PhysicalDiskInfo>();
                // empty vdObjectId means the Virtual Disk is actually not associated with Storage Pool
                // so instead of query, direct pointer to _physicalDiskCimList - get the first PD.
                if(string.IsNullOrEmpty(vdObjectId))
                {
                    Log.Error("scenario that could happen with disk import, retrieve all the disks from _physicalDiskCimList instead of via Associaiton Table");
                    lock (lockObject)
                    foreach (KeyValuePair<object, CimElement> p in _physicalDiskCimList)
                    {
                        PhysicalDiskCimElement pdCimElement = (PhysicalDiskCimElement)p.Value;
                        if (pdCimElement == null)
                        {
                            continue;
                        }
                        PhysicalDiskInfo info = new PhysicalDiskInfo(pdCimElement);
                        info.CurrentStorageJob = GetCurrentStorageJob((string)pdCimElement.GetPrimaryKey());
                        bootStorageInfo.PhysicalDiskList.Add(info);
                        break;
                    }
                }
                else
                {
                    NORVENOR_VirtualDiskToPhysicalDisk vdPdInstance = NORVENOR_VirtualDiskToPhysicalDisk.GetInstance();
                    List<CimElement> pdList = vdPdInstance.GetSecondary(vdObjectId);
                    foreach (CimElement cimEl in pdList)
                    {
                        PhysicalDiskCimElement pdCimElement = (PhysicalDiskCimElement)cimEl;
                        if (pdCimElement != null)
                        {
                            PhysicalDiskInfo info = new PhysicalDiskInfo(pdCimElement);
                            info.CurrentStorageJob = GetCurrentStorageJob((string)pdCimElement.GetPrimaryKey());
                            bootStorageInfo.PhysicalDiskList.Add(info);
                        }
                    }
                }
                

                // The boot pool is always kept at index 0. The caller has cleared the list and
                // holds StoragePoolListLock, so this method is not safe to call on its own.
                if (_storagePoolList.Count == 0)
                {
                    _storagePoolList.Add(bootStorageInfo);
                }
                else
                {
                    _storagePoolList.RemoveAt(0);
                    _storagePoolList.Insert(0, bootStorageInfo);
                }

            }
            catch (SystemException e)
            {
                Log.Except(e.Message);
            }
            return;

        }

        /// <summary>
        /// Gets the current storage job.
        /// Jobs that are complete, failed or completed with errors or skipped items are left out,
        /// so the amount of current storage jobs may differ from the amount of displayed jobs.
        /// </summary>
        /// <param name="primaryKey">The primary key.</param>
        /// <returns>Current storage jobs that are still in progress.</returns>
        private List<StorageJobInfo> GetCurrentStorageJob(string primaryKey)
        {
            List<StorageJobInfo> storageJobInfoList = new List<StorageJobInfo>();
            List<CimElement> list = VelteDor.NORVENOR_StorageJobToAffectedStorageObject.GetInstance().GetPrimary(primaryKey);
            if (list.Count > 0)
            {
                foreach (CimElement cim in list)
                {
                    StorageJobCimElement job = (StorageJobCimElement)cim;

                    // Jobs at 100 percent, or in a failed or error-completed state, are dropped.
                    // Every other state is returned, even with no progress yet.
                    if (job.PercentComplete != 100 &&
                        job.State != StorageJobCimElement.JobStateEnum.Exception
                        && job.State != StorageJobCimElement.JobStateEnum.CompletedWithErrors
                        && job.State != StorageJobCimElement.JobStateEnum.CompletedWithFailedOrSkippedItems)
                    {
                        storageJobInfoList.Add(new StorageJobInfo(job));
                    }
                }
            }
            return storageJobInfoList;
        }

        private List<PartitionInfo> GetPartitions(VirtualDiskCimElement vdCimElement)
        {
            string vdObjectId = (string)vdCimElement.GetPrimaryKey();

            List<PartitionInfo> partitionInfoList = new List<PartitionInfo>();

            NORVENOR_PartitionToVirtualDisk instance = NORVENOR_PartitionToVirtualDisk.GetInstance();
            List<CimElement> pList = instance.GetPrimary(vdObjectId);
            foreach (CimElement cimEl in pList)
            {
                PartitionCimElement partCimElement = (PartitionCimElement)cimEl;
                if (partCimElement != null)
                {
                    PartitionInfo info = new PartitionInfo(partCimElement);
                    info.Volumes = new List<VolumeInfo>();
                    List<CimElement> volList = NORVENOR_PartitionToVolume.GetInstance().GetSecondary((string)partCimElement.GetPrimaryKey());
                    foreach (CimElement cimEl2 in volList)
                    {
                        VolumeCimElement volCimElement = (VolumeCimElement)cimEl2;
                        if (volCimElement != null)
                        {
                            VolumeInfo volInfo = new VolumeInfo(volCimElement);
                            info.Volumes.Add(volInfo);
                        }
                    }
                    partitionInfoList.Add(info);
                }
            }
            return partitionInfoList;
        }

        private List<PartitionInfo> GetPartitions(PhysicalDiskCimElement pdCimElement)
        {
            List<PartitionInfo> partitionInfoList = new List<PartitionInfo>();
            
            // A physical disk is matched to a disk by a case-sensitive serial number compare, and
            // the first match wins. With no match, the result is an empty list.
            string serialNum = pdCimElement.SerialNumber;

            bool findDisk = false;
            NORVENOR_Disk norvenorDisk = NORVENOR_Disk.GetInstance();
            string diskId = string.Empty;
            foreach (DiskCimElement disk in norvenorDisk.Values)
            {
                if (string.Compare(disk.SerialNumber, serialNum) == 0)
                {
                    findDisk = true;
                    diskId = (string)disk.GetPrimaryKey();
                    break;
                }
            }

            if (findDisk)
            {
                NORVENOR_DiskToPartition instance = NORVENOR_DiskToPartition.GetInstance();

                List<CimElement> partitionList = instance.GetSecondary(diskId);
                foreach (CimElement cimEl in partitionList)
                {
                    PartitionCimElement partCimElement = (PartitionCimElement)cimEl;
                    if (partCimElement != null)
                    {
                        PartitionInfo info = new PartitionInfo(partCimElement);
                        info.Volumes = new List<VolumeInfo>();
                        List<CimElement> volList = NORVENOR_PartitionToVolume.GetInstance().GetSecondary((string)partCimElement.GetPrimaryKey());
                        foreach (CimElement cimEl2 in volList)
                        {
                            VolumeCimElement volCimElement = (VolumeCimElement)cimEl2;
                            if (volCimElement != null)
                            {
                                VolumeInfo volInfo = new VolumeInfo(volCimElement);
                                info.Volumes.Add(volInfo);
                            }
                        }
                        partitionInfoList.Add(info);
                    }
                }
            }
            return partitionInfoList;
        }

        /// <summary>
        /// Pool membership for physical disks comes from comparing the pool's FriendlyName with the
        /// disk's StoragePool string, not from the association table. A pool is listed only if it
        /// is assigned and at least one disk qualifies, even when it has virtual disks.
        /// </summary>
        private void LoadNonBootPoolInfo()
        {
            //Now that we have all of the cim instances, we're going to build the list of all of the storage pools.
            //To do this, walk through the list of all storage pools from the NORVENOR_StoragePool Instances' (which might include
            //the boot pool) and create our list of StorageInfo objects which itself has more list depending on how many
            //virtual disks and physical disks a storage pool has.
            NORVENOR_StoragePool storagePool = NORVENOR_StoragePool.GetInstance();
            foreach (CimElement cimEl in storagePool.Values)
            {
                StoragePoolCimElement spCimElement = (StoragePoolCimElement)cimEl;
                if (spCimElement == null)
                {
                    continue;
                }

                StoragePoolInfo spInfo = new StoragePoolInfo(spCimElement);
                spInfo.RaidLevel = string.Empty;
                spInfo.Size = spCimElement.Size;
                spInfo.VirtualDiskList = new List<VirtualDiskInfo>();
                //Find virtual disks that have an association to this storage pool and add them to our list
                NORVENOR_StoragePoolToVirtualDisk spToVirtualDiskAssoc = NORVENOR_StoragePoolToVirtualDisk.GetInstance();
                List<CimElement> vdList = spToVirtualDiskAssoc.GetSecondary(spCimElement.ObjectId);
                foreach (CimElement cimEl2 in vdList)
                {
                    VirtualDiskCimElement vdCimElement = (VirtualDiskCimElement)cimEl2;
                    // Boot virtual disks are skipped because LoadBootPoolInfo already reports them
                    // in the pool at index 0.
                    if (vdCimElement != null && !(vdCimElement.BootFromDisk))
                    {
                        VirtualDiskInfo info = new VirtualDiskInfo(vdCimElement);
                        info.RaidLevel = GetVirtualDiskRaidLevel(vdCimElement);
                        info.Partitions = GetPartitions(vdCimElement);
                        info.CurrentStorageJob = GetCurrentStorageJob((string)vdCimElement.GetPrimaryKey());
                        spInfo.VirtualDiskList.Add(info);
                    }
                }

                //Find all of the physical disks which are associated with this storage pool and add them to our list.
                spInfo.PhysicalDiskList = new List<PhysicalDiskInfo>();
                lock (lockObject)
                foreach (CimElement cimEl3 in _physicalDiskCimList.Values)
                {
                    PhysicalDiskCimElement pdCimElement = (PhysicalDiskCimElement)cimEl3;
                    if (pdCimElement == null)
                    {
                        continue;
                    }
                    if (string.Compare(spCimElement.FriendlyName, pdCimElement.StoragePool) == 0)
                    {
                        bool addDisk = false;

                        //by definition in V1, unallocatedPhysicalDiskCimElement(PD) object has
                        //FriendlyName and Storage Pool properties with the same value.
                        //FriendlyName does not localized in the health mgmt API so that
                        //use the FriendlyName instead of using isUnallocated().

                        //A PARTIAL physical disk has a Storage Pool property value which matches
                        //the Storage Pool's friendly name even if it has been yanked out of the
                        //enclosure. The driver will automatically remove the association by 
                        //not including it in the ShowPhysicalDisk query.  However, this means that
                        //we need to remove those disks manually. With this value, we know the disk
                        //was once part of a storage pool, but has been removed. The driver will 
                        //not automatically remove these PARTIAL disks because actions may need to be
                        //performed to the disk before it is removed from its storage pool.
                        if (pdCimElement.Category == PhysicalDiskCimElement.CategoryEnum.Unallocated)
                        {
                            // > 0 ok ==> boot disk == Name as the PD...in which no one owns Associations...       
                        }
                        else if (pdCimElement.BootFromDisk)
                        {
                            // no - on boot disk
                        }
                        else if (!pdCimElement.IsData)
                        {
                            // no - Not a data disk
                        }
                        else if (pdCimElement.IsPartial)
                        {
                            //This is for the scenario where we have a partial
                            //pooled disk that is yanked, but the virtual pool
                            //is still intact.
                            if (!(pdCimElement.BootFromDisk))
                            {
                                addDisk = true;

                            }
                        }
                        else if (pdCimElement.CanPool)
                        {
                            // no - on boot disk or unpoolable
                        }
                        else
                        {
                            addDisk = true;
                        }

                        if (addDisk)
                        {
                            PhysicalDiskInfo info = new PhysicalDiskInfo(pdCimElement);
                            info.CurrentStorageJob = GetCurrentStorageJob((string)pdCimElement.GetPrimaryKey());
                            // An unassigned pool is never listed itself. Instead, each qualifying
                            // disk becomes its own single-disk pool, built from a copy of spInfo.
                            if (!spInfo.Unassigned)
                            {
                                spInfo.PhysicalDiskList.Add(info);
                            }
                            else
                            {
                                //Need to create a storage pool to display this physical disk
                                //in the pool,  The physical disk will be assigned to this new
                                //storage pool.
                                StoragePoolInfo sp = new StoragePoolInfo(spInfo);
                                // For example, a disk in bay 3 gives the name "Disk 3".
                                sp.Name = string.Format("Disk {0}", info.Bay);
                                sp.Unassigned = false;
                                sp.PhysicalDiskList.Add(info);
                                sp.Size = pdCimElement.Size;

                                // create new virtual disk info
                                VirtualDiskInfo vdi = new VirtualDiskInfo();
                                // The synthetic virtual disk copies the disk's size, state and
                                // partitions. It has a fixed "Simple" RAID level and no CIM
                                // element behind it.
                                vdi.RaidLevel = "Simple";
                                vdi.Size = pdCimElement.Size;
                                vdi.OperatingStatus = (VirtualDiskCimElement.OperatingStatusEnum)info.OperatingStatus;
                                // This cast between two different enum types relies on their
                                // numeric values lining up.
                                vdi.OperationalStatus = (VirtualDiskCimElement.OperationalStatusEnum)info.OperationalStatus;
                                vdi.HealthStatus = (VirtualDiskCimElement.HealthStatusEnum)info.HealthStatus;
                                vdi.Partitions = GetPartitions(pdCimElement);

                                sp.RaidLevel = vdi.RaidLevel;
                                sp.VirtualDiskList.Add(vdi);
                                _storagePoolList.Add(sp);

                            }
                        }
                    }
                }                

                if (!(spInfo.Unassigned) && (spInfo.PhysicalDiskList.Count > 0))
                {
                     _storagePoolList.Add(spInfo);
                }
            }

        }



        private void LoadPhysicalDiskCim()
        {
            // Every table is replaced under lockObject, so CalculateStorageSize never reads a mix
            // of old and new tables. The subsystem and its disk association load before
            // NORVENOR_PhysicalDisk, and that order should be kept.
            lock (lockObject)
            {
                _storagePoolToPhysicalDiskCimList = NORVENOR_StoragePoolToPhysicalDisk.GetInstance();
                _storagePoolToPhysicalDiskCimList.Load();

                _virtualDiskToPhysicalDiskCimList = NORVENOR_VirtualDiskToPhysicalDisk.GetInstance();
                _virtualDiskToPhysicalDiskCimList.Load();

                _diskCimList = NORVENOR_Disk.GetInstance();
                _diskCimList.Load();

                _virtualDiskCimList = NORVENOR_VirtualDisk.GetInstance();
                _virtualDiskCimList.Load();

                _storagePoolCimList = NORVENOR_StoragePool.GetInstance();
                _storagePoolCimList.Load();

                // Prepare NORVENOR_StorageSubsystem, in order to get the JBOD mode information
                // and whether JBOD mode is on or off.
                
                NORVENOR_StorageSubsystem ssInstance = NORVENOR_StorageSubsystem.GetInstance();
                ssInstance.Load();
                NORVENOR_StorageSubsystemToPhysicalDisk ssPdassoc = NORVENOR_StorageSubsystemToPhysicalDisk.GetInstance();
                ssPdassoc.Load();

                _physicalDiskCimList = NORVENOR_PhysicalDisk.GetInstance();
                _physicalDiskCimList.Load();

            }
        }


        /// <summary>
        /// Only enabled data disks that are neither virtual nor boot disks are counted, and the
        /// first matching branch decides each disk. Example with three such 4 TB disks: one in JBOD
        /// mode, one with no pool that CanPool, and one in an assigned pool. That gives Allocated =
        /// 8 TB and Unallocated = 4 TB.
        /// </summary>
        private void CalculateStorageSize()
        {
            ulong tmpUnalloc, tmpAlloc;
            lock (lockObject)
            {
                Log.Debug("Start CalculateStorageSize");
                tmpUnalloc = 0;
                tmpAlloc = 0;
                foreach (PhysicalDiskCimElement cimEl in _physicalDiskCimList.Values)
                {
                    if( cimEl.RequestedState != PhysicalDiskCimElement.RequestedStateEnum.Enabled )
                    {
                        continue;
                    }
                    if( cimEl.IsData == false )
                    {
                        continue;
                    }
                    if( cimEl.IsVirtualDisk )
                    {
                        continue;
                    }
                    if( cimEl.BootFromDisk )
                    {
                        continue;
                    }
                    // Partial disks count as allocated only on the IAMS platform. On any other
                    // platform they are left out of both totals.
                    if (cimEl.IsPartial)
                    {
                        if (platform == WD_MODEL_PLATFORM.WD_PLATFORM_IAMS)
                        {
                            tmpAlloc += cimEl.Size;
                        }
                        continue;
                    }
                    else if (cimEl.JBODMode == true)
                    {
                        tmpAlloc += cimEl.Size;
                    }
                    else if (string.IsNullOrEmpty(cimEl.StoragePool))
                    {
                        // empty PD Storage Pool means the disk is unallocated - not assigned to any storage pool
                        // in RM E45, medium/high endurance disks can be stand alone as a Storage Pool disk
                        if (cimEl.CanPool)
                        {
                            tmpUnalloc += cimEl.Size;
                        }
                        else
                        {
                            tmpAlloc += cimEl.Size;
                        }
                    }
                    else if (cimEl.StoragePoolOperationalStatus == StoragePoolCimElement.OperationalStatusEnum.Mismatch)
                    {
                        // DALMEVIA Label bug, issue - MS Cluster If has it, driver could not change it
                        tmpUnalloc += cimEl.Size;
                    }
                    else if (cimEl.IsStoragePoolUnassigned == false)
                    {
                        tmpAlloc += cimEl.Size;
                    }
                    else // unsupported FS volume
                    {
                        // On non-IAMS platforms, a disk in an unassigned pool is left out of both
                        // totals.
                        if (platform == WD_MODEL_PLATFORM.WD_PLATFORM_IAMS)
                        {
                            tmpUnalloc += cimEl.Size; // 'unallocated' but counted as 'allocated unavailable' on the UI
                        }
                    }
                    
                }
                // The totals are built in locals and stored together at the end, so the fields
                // never hold a running sum.
                _allocatedSize = tmpAlloc;
                _unallocatedSize = tmpUnalloc;

                Log.Debug("Allocated={0} Unallocated={1}", _allocatedSize, _unallocatedSize);
            }
        }

        private void LoadPhysicalDiskInfo()
        {
            // Readers in GetPhysicalDiskList wait for the whole rebuild, so they never see the
            // cleared list.
            lock (PhysicalDiskListLock)
            {
                if (_physicalDiskList == null)
                {
                    _physicalDiskList = new List<PhysicalDiskInfo>();
                }
                else
                {
                    _physicalDiskList.Clear();
                }

                lock (lockObject)
                foreach (KeyValuePair<object, CimElement> pair in _physicalDiskCimList)
                {
                    PhysicalDiskCimElement pdcimEl = (PhysicalDiskCimElement)pair.Value;
                    PhysicalDiskInfo pdInfo = new PhysicalDiskInfo(pdcimEl);
                    // Disks with a negative Bay are left out of the list returned by
                    // GetPhysicalDiskList.
                    if (pdInfo.Bay < 0)
                    {
                        continue;
                    }
                    pdInfo.CurrentStorageJob = GetCurrentStorageJob((string)pdcimEl.GetPrimaryKey());
                    _physicalDiskList.Add(pdInfo);
                }
            }
        }

        private void LoadStoragePoolInfo()
        {
            Log.Debug("Start GetBootVolumeInfo");
            //Walk through the list of all of the storage pools and correlate the disks that belong to them.            

            _virtualDiskToResiliencySettingCimList = NORVENOR_VirtualDiskToResiliencySetting.GetInstance();
            _virtualDiskToResiliencySettingCimList.Load();

            _resiliencySettingCimList = NORVENOR_ResiliencySetting.GetInstance();
            _resiliencySettingCimList.Load();

            _volumeCimList = NORVENOR_Volume.GetInstance();
            _volumeCimList.Load();
            
            _partitionCimList = NORVENOR_Partition.GetInstance();
            _partitionCimList.Load();

            _partitionToVolumeCimList = NORVENOR_PartitionToVolume.GetInstance();
            _partitionToVolumeCimList.Load();
           
            _partitionToVirtualDiskCimList = NORVENOR_PartitionToVirtualDisk.GetInstance();
            _partitionToVirtualDiskCimList.Load();

            NORVENOR_StorageJob stInstance = NORVENOR_StorageJob.GetInstance();
            stInstance.Load();
            _storageJobToAffectedStorageObjectCimList = NORVENOR_StorageJobToAffectedStorageObject.GetInstance();
            _storageJobToAffectedStorageObjectCimList.Load();
           
            _storagePoolToVirtualDiskCimList = NORVENOR_StoragePoolToVirtualDisk.GetInstance();
            _storagePoolToVirtualDiskCimList.Load();

            _diskToPartitionCimList = NORVENOR_DiskToPartition.GetInstance();
            _diskToPartitionCimList.Load();

            // Clearing and rebuilding happen under the same lock as GetStoragePoolList, so readers
            // never see a half-built list. The boot pool must be loaded first because it takes
            // index 0.
            lock (StoragePoolListLock)
            {
                if (_storagePoolList == null)
                {
                    _storagePoolList = new List<StoragePoolInfo>();
                }
                else
                {
                    _storagePoolList.Clear();
                }

                LoadBootPoolInfo();

                LoadNonBootPoolInfo();
            }
        }
        #endregion
    }

}
