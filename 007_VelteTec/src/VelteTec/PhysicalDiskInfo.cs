using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace VelteTec
{
    /// <summary>
    /// Translation layer physical disk class
    /// </summary>
    public class PhysicalDiskInfo
    {
        /// <summary>
        /// -1 when the disk could not be placed in a bay, otherwise the 0-based bay index with 0 as
        /// the leftmost bay.
        /// </summary>
        private Int32 bay;
        public Int32 Bay
        {
            get { return bay; }
            set { bay = value; }
        }

        private Boolean bootFromDisk;
        /// <summary>
        /// Is system definition media
        /// </summary>
        public Boolean BootFromDisk 
        {
            get { return bootFromDisk; }
            set { bootFromDisk = value; }
        }

        private Boolean canPool;
        /// <summary>
        /// Whether or this drive can be added to a pool.
        /// In general, uninitialized drives and drives that are not protected can be added.
        /// </summary>
        public Boolean CanPool
        {
            get { return canPool; }
            set { canPool = value; }
        }

        private VelteDor.PhysicalDiskCimElement.CategoryEnum category;
        /// <summary>
        /// Physical disk usage categories
        /// </summary>
        public VelteDor.PhysicalDiskCimElement.CategoryEnum Category 
        { 
            get { return category; }
            set { category = value; }
        }

        private Int32 dataPort;
        public Int32 DataPort
        {
            get { return dataPort; }
            set { dataPort = value; }
        }

        private String name;
        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        private VelteDor.PhysicalDiskCimElement.HealthStatusEnum healthStatus;
        public VelteDor.PhysicalDiskCimElement.HealthStatusEnum HealthStatus 
        {
            get { return healthStatus; }
            set { healthStatus = value; }
        }

        private Boolean isData;
        public Boolean IsData
        {
            get { return isData; }
            set { isData = value; }
        }

        private Boolean isUnassigned;
        /// <summary>
        /// Determines if this drive has no pool name set.
        /// This does NOT mean that the drive is available for a pool.
        /// If this physical disk is part of a pool that was removed from a pool
        /// without having its track removed from it, the pool name would be
        /// unassigned but the track would still be registered on it.
        /// </summary>
        public Boolean IsUnassigned
        {
            get { return isUnassigned; }
            set { isUnassigned = value; }
        }

        private Boolean jBODMode;
        public Boolean JBODMode
        {
            get { return jBODMode; }
            set { jBODMode = value; }
        }

        private String model;
        public String Model
        {
            get { return model; }
            set { model = value; }
        }

        private VelteDor.PhysicalDiskCimElement.OperatingStatusEnum operatingStatus;
        public VelteDor.PhysicalDiskCimElement.OperatingStatusEnum OperatingStatus
        {
            get { return operatingStatus; }
            set { operatingStatus = value; }
        }

        private VelteDor.PhysicalDiskCimElement.OperationalStatusEnum operationalStatus;
        public VelteDor.PhysicalDiskCimElement.OperationalStatusEnum OperationalStatus
        {
            get { return operationalStatus; }
            set { operationalStatus = value; }
        }

        private String serialNumber;
        public String SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        private UInt64 size;
        public UInt64 Size
        {
            get { return size; }
            set { size = value; }
        }

        private UInt16 temperature;
        public UInt16 Temperature
        {
            get { return temperature; }
            set { temperature = value; }
        }

        private String uniqueId;
        public String UniqueId
        {
            get { return uniqueId; }
            set { uniqueId = value; }
        }

        private VelteDor.PhysicalDiskCimElement.UsageEnum usage;
        public VelteDor.PhysicalDiskCimElement.UsageEnum Usage 
        {
            get { return usage; }
            set { usage = value; }
        }

        private Boolean consentToUse;
        /// <summary>
        /// Allow creation of Storage Spaces on this drive, or allow this drive to be added to a Storage Pool. 
        /// Admin must set this inline with the Set-PhysicalDisk cmdlet.
        /// </summary>
        public Boolean ConsentToUse
        {
            get { return consentToUse; }
            set { consentToUse = value; }
        }

        private VelteDor.PhysicalDiskCimElement.RequestedStateEnum requestedState;
        /// <summary>
        /// Physical disk drives can be explicitly "Disabled" for use.
        /// Ensure that an enabled drive is not excluded when enumerating physical disks.
        /// </summary>
        public VelteDor.PhysicalDiskCimElement.RequestedStateEnum RequestedState
        {
            get { return requestedState; }
            set { requestedState = value; }
        }

        private String storagePool;
        public String StoragePool
        {
            get { return storagePool; }
            set { storagePool = value; }
        }

        private Boolean supportJBODMode;
        public Boolean SupportJBODMode
        {
            get { return supportJBODMode; }
            set { supportJBODMode = value; }
        }

        public Boolean Unallocated
        {
            get
            {
                // A poolable disk that is Disabled or in an Unknown requested state is not
                // unallocated. A default-built record is therefore never unallocated.
                return ((CanPool == true) && (RequestedState == VelteDor.PhysicalDiskCimElement.RequestedStateEnum.Enabled));
            }
        }

        public Boolean UnallocatedForJBOD
        {
            get
            {
                // Needs both a free, enabled disk and an enclosure that reports JBOD support.
                return Unallocated && SupportJBODMode;
            }
        }

        /// <summary>
        /// Global spare represents physical drives that have the Storage Spaces usage set to spare
        /// and that are not currently in use by a Storage Pool
        /// </summary>
        public Boolean GlobalSpare
        {
            get
            {
                // Null and empty pool names both count as "no pool". This and DedicatedSpare
                // differ only in that test, so a disk is never both.
                return ((String.IsNullOrEmpty(StoragePool) == true) && (CanPool == false) && (Usage == VelteDor.PhysicalDiskCimElement.UsageEnum.HotSpare));
            }
        }

        /// <summary>
        /// Indicates a physical drive that has the Storage Spaces usage set to Spare and that is currently in use by a Storage Pool (although not used for any Spaces)
        /// </summary>
        public Boolean DedicatedSpare
        {
            get
            {
                return ((String.IsNullOrEmpty(StoragePool) == false) && (CanPool == false) && (Usage == VelteDor.PhysicalDiskCimElement.UsageEnum.HotSpare));
            }
        }

        /// <summary>
        /// Indicates whether or not current physical disk is enabled
        /// </summary>
        public Boolean IsEnabled
        {
            get
            {
                // Only the Enabled state counts; Unknown is treated as not enabled.
                return (RequestedState == VelteDor.PhysicalDiskCimElement.RequestedStateEnum.Enabled);
            }
        }

        /// <summary>
        /// Null after the parameterless constructor or Initialize(null), and an empty list after
        /// loading from a CIM element. Callers have to allow for both.
        /// </summary>
        public List<StorageJobInfo> CurrentStorageJob;

        public PhysicalDiskInfo()
        {
            // Produces a placeholder record: empty strings, -1 bay and port, and Unknown enums.
            Initialize(null);
        }
        
        public PhysicalDiskInfo(VelteDor.PhysicalDiskCimElement pdCimElement)
        {
            Initialize(pdCimElement);
        }

        /// <summary>
        /// Every field is overwritten on each call, so a record can be reloaded in place. Reloading
        /// replaces CurrentStorageJob with a fresh list and drops any jobs already attached.
        /// </summary>
        public void Initialize(VelteDor.PhysicalDiskCimElement pdCimElement)
        {
            if (pdCimElement == null)
            {
                BootFromDisk = false;
                CanPool = false;
                Category = VelteDor.PhysicalDiskCimElement.CategoryEnum.Unknown;
                // -1 for bay and data port means "no position known". Real bays are 0-based from
                // the leftmost slot.
                Bay = -1;
                DataPort = -1;
                Name = string.Empty;
                HealthStatus = VelteDor.PhysicalDiskCimElement.HealthStatusEnum.Unknown;
                IsData = false;
                IsUnassigned = false;
                JBODMode = false;
                Model = string.Empty;
                OperatingStatus = VelteDor.PhysicalDiskCimElement.OperatingStatusEnum.Unknown;
                OperationalStatus = VelteDor.PhysicalDiskCimElement.OperationalStatusEnum.Unknown;
                SerialNumber = string.Empty;
                Size = 0;
                Temperature = 0;
                UniqueId = string.Empty;
                Usage = VelteDor.PhysicalDiskCimElement.UsageEnum.Unknown;
                StoragePool = string.Empty;
                SupportJBODMode = false;
                // Left null rather than empty, unlike a CIM-based load.
                CurrentStorageJob = null;
                ConsentToUse = false;
                RequestedState = VelteDor.PhysicalDiskCimElement.RequestedStateEnum.Unknown;
            }
            else
            {
                BootFromDisk = pdCimElement.BootFromDisk;
                CanPool = pdCimElement.CanPool;
                Category = pdCimElement.Category;
                Name = pdCimElement.FriendlyName;
                IsData = pdCimElement.IsData;
                DataPort = pdCimElement.DataPort;

                // Need to do this otherwise some PDs that are not on the USM board will appear as if they're on the USM board
                Bay = -1;
                // Order matters: a data drive is placed by DataPort even if BootFromDisk is also
                // set, and the device id is only looked at when IsData is false.
                if (IsData){
                    // It's a bay/pool drive.
                    // The COM layer expects 0-based bay. 0 = leftmost physical bay
                    // The DataPort starts at "1", not zero and is ordered right to left
                    // So convert the pd layer DataPort value to what the COM layer expects.
                    Bay = WDEnclosure.Drive.ConvertDataPortToBay((Int32)pdCimElement.DataPort);
                } else if (BootFromDisk) {
                    // This is the boot drive
                    Bay = WDEnclosure.Drive.ConvertDeviceIdToBay(pdCimElement.DeviceId);
                } else {
                    // These are the drives on the SOM board (BA-USM)
                    string[] deviceIdComponents = pdCimElement.DeviceId.Split(':');
                    // Only SOM-board drives get a bay here. The device id must have at least two
                    // parts split on ':', and the first part must start with "mv" in any letter
                    // case. Every other non-data, non-boot drive keeps the -1 bay.
                    if ((deviceIdComponents.Length >= 2) &&
                        (string.Compare(deviceIdComponents[0], 0, "mv", 0, 2, true) == 0))
                    {
                        Bay = WDEnclosure.Drive.ConvertDeviceIdToBay(pdCimElement.DeviceId);
                    }
                }

                HealthStatus = pdCimElement.HealthStatus;
                IsUnassigned = pdCimElement.IsPhysicalDiskUnassigned;
                JBODMode = pdCimElement.JBODMode;
                Model = pdCimElement.Model;
                OperatingStatus = pdCimElement.OperatingStatus;

                // A disk can report several operational states. An empty list gives Unknown and a
                // single entry is taken as is. With more entries, the first one that is neither OK
                // nor Unknown wins, so [OK, Degraded] gives Degraded, while [OK, OK] leaves the
                // value at Unknown.
                if (pdCimElement.OperationalStatus.Length == 0) {
                    OperationalStatus = VelteDor.PhysicalDiskCimElement.OperationalStatusEnum.Unknown;
                } else if (pdCimElement.OperationalStatus.Length == 1) {
                    OperationalStatus = pdCimElement.OperationalStatus[0];
                } else {
                    OperationalStatus = VelteDor.PhysicalDiskCimElement.OperationalStatusEnum.Unknown;
                    foreach (VelteDor.PhysicalDiskCimElement.OperationalStatusEnum status in pdCimElement.OperationalStatus) {
                        if ((status != VelteDor.PhysicalDiskCimElement.OperationalStatusEnum.OK) && 
                            (status != VelteDor.PhysicalDiskCimElement.OperationalStatusEnum.Unknown) ) {
                            OperationalStatus = status;
                            break;
                        }
                    }
                }

                // Only leading whitespace is removed from the serial number; trailing characters
                // are kept.
                SerialNumber = pdCimElement.SerialNumber.TrimStart();
                Size = pdCimElement.Size;
                Temperature = pdCimElement.Temperature;
                UniqueId = pdCimElement.UniqueId;
                Usage = pdCimElement.Usage;
                StoragePool = pdCimElement.StoragePool;
                SupportJBODMode = pdCimElement.SupportsJBOD;
                // Storage jobs do not come from the CIM element; the list always starts empty
                // after a load.
                CurrentStorageJob = new List<StorageJobInfo>();
                ConsentToUse = pdCimElement.ConsentToUse;
                RequestedState = pdCimElement.RequestedState;
            }
        }

        /// <summary>
        /// Builds a deep copy of the job list: each job is re-created through its own copy
        /// constructor, so editing the copy's jobs leaves the source alone. The source must not be
        /// null.
        /// </summary>
        public PhysicalDiskInfo(PhysicalDiskInfo source)
        {
            this.BootFromDisk = source.BootFromDisk;
            this.CanPool = source.CanPool;
            this.Category = source.Category;
            this.Name = source.Name;
            this.IsData = source.IsData;
            this.DataPort = source.DataPort;
            this.Bay = source.Bay;
            this.HealthStatus = source.HealthStatus;
            this.IsUnassigned = source.IsUnassigned;
            this.JBODMode = source.JBODMode;
            this.Model = source.Model;
            this.OperatingStatus = source.OperatingStatus;
            this.OperationalStatus = source.OperationalStatus;
            this.SerialNumber = source.SerialNumber;
            this.Size = source.Size;
            this.Temperature = source.Temperature;
            this.UniqueId = source.UniqueId;
            this.Usage = source.Usage;
            this.StoragePool = source.StoragePool;
            this.SupportJBODMode = source.SupportJBODMode;
            // Always non-null here, even when the source list was null.
            this.CurrentStorageJob = new List<StorageJobInfo>();
            if (source.CurrentStorageJob != null)
            {
                foreach (StorageJobInfo job in source.CurrentStorageJob)
                {
                    this.CurrentStorageJob.Add(new StorageJobInfo(job));
                }
            }
            this.ConsentToUse = source.ConsentToUse;
            this.RequestedState = source.RequestedState;
        }
    }
}
