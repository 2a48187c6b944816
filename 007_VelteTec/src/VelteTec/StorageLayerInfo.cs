/*
 * Plain data classes that copy storage state out of CIM element wrappers into a tree: a pool holds
 * physical and virtual disk lists, a virtual disk holds partitions and a storage job list, and a
 * partition holds volumes. Each class fills its fields in Initialize, which maps a null element to
 * empty strings, zeros and Unknown values. Multi-valued status arrays are reduced to a single
 * value, with Unknown when the array is empty. Initialize only creates empty child lists, so the
 * tree has to be filled in after construction. The copy constructors deep-copy the child lists,
 * except for VirtualDiskInfo's job list, which is shared.
 */
using System;
using System.Collections.Generic;
using VelteDor;


namespace VelteTec
{
    /// <summary>
    /// Snapshot of one storage pool. Its disk lists are always non-null after construction, either
    /// freshly empty or deep-copied.
    /// </summary>
    public class StoragePoolInfo
    {
        public string Name;
        public StoragePoolCimElement.HealthStatusEnum HealthStatus;
        public StoragePoolCimElement.OperationalStatusEnum OperationalStatus;
        public List<PhysicalDiskInfo> PhysicalDiskList;
        public string RaidLevel;
        public UInt64 Size;
        public Boolean Unassigned;
        public List<VirtualDiskInfo> VirtualDiskList;

        public StoragePoolInfo()
        {
            Initialize(null);
        }

        public StoragePoolInfo(StoragePoolCimElement spCimElement)
        {
            Initialize(spCimElement);
        }

        /// <summary>
        /// Resets every field. PhysicalDiskList and VirtualDiskList are replaced with new empty
        /// lists, so calling this on a populated object drops its disks. A non-null element must
        /// have a non-null OperationalStatus array, because its Length is read.
        /// </summary>
        public void Initialize(StoragePoolCimElement spCimElement)
        {
            if (spCimElement == null)
            {
                Name = String.Empty;
                HealthStatus = StoragePoolCimElement.HealthStatusEnum.Unknown;
                OperationalStatus = StoragePoolCimElement.OperationalStatusEnum.Unknown;
                Size = 0;
                Unassigned = false;
            }
            else
            {
                Name = spCimElement.FriendlyName;
                HealthStatus = spCimElement.HealthStatus;

                // Only the first status entry is kept; an empty array gives Unknown.
                if (spCimElement.OperationalStatus.Length > 0)
                {
                    OperationalStatus = spCimElement.OperationalStatus[0];
                }
                else
                {
                    OperationalStatus = StoragePoolCimElement.OperationalStatusEnum.Unknown;
                }

                Size = spCimElement.Size;
                // This uses the OperationalStatus value derived above, so it must follow that
                // step. Example: the element reports Unassigned false and its first status is
                // Stopped, so Unassigned becomes true.
                Unassigned = spCimElement.Unassigned || (OperationalStatus == StoragePoolCimElement.OperationalStatusEnum.Stopped);
            }
            // RaidLevel is not taken from the element; it starts empty in both branches.
            RaidLevel = String.Empty;

            PhysicalDiskList = new List<PhysicalDiskInfo>();
            VirtualDiskList = new List<VirtualDiskInfo>();
        }

        /// <summary>
        /// Deep copy: each disk is cloned through its own copy constructor, so changing the copy's
        /// lists or disks leaves the source untouched. The source's lists must be non-null.
        /// </summary>
        public StoragePoolInfo(StoragePoolInfo source)
        {
            Name = source.Name;
            HealthStatus = source.HealthStatus;
            OperationalStatus = source.OperationalStatus;
            Size = source.Size;
            Unassigned = source.Unassigned;
            RaidLevel = source.RaidLevel;

            PhysicalDiskList = new List<PhysicalDiskInfo>();

            foreach (PhysicalDiskInfo pd in source.PhysicalDiskList)
            {
                PhysicalDiskList.Add(new PhysicalDiskInfo(pd));
            }

            VirtualDiskList = new List<VirtualDiskInfo>();

            foreach (VirtualDiskInfo vd in source.VirtualDiskList)
            {
                VirtualDiskList.Add(new VirtualDiskInfo(vd));
            }
        }
    }

    /// <summary>
    /// Snapshot of one virtual disk, holding its partitions and an optional list of running storage
    /// jobs.
    /// </summary>
    public class VirtualDiskInfo
    {
        public String Name;
        public VirtualDiskCimElement.HealthStatusEnum HealthStatus;
        public VirtualDiskCimElement.OperatingStatusEnum OperatingStatus;
        public VirtualDiskCimElement.OperationalStatusEnum OperationalStatus;
        public List<PartitionInfo> Partitions;
        public String RaidLevel;
        public UInt64 Size;
        /// <summary>
        /// Null after Initialize, not an empty list, so readers must check for null before
        /// enumerating it.
        /// </summary>
        public List<StorageJobInfo> CurrentStorageJob;

        public VirtualDiskInfo()
        {
            Initialize(null);
        }

        public VirtualDiskInfo(VirtualDiskCimElement vdCimElement)
        {
            Initialize(vdCimElement);
        }

        public void Initialize(VirtualDiskCimElement vdCimElement)
        {
            if (vdCimElement == null)
            {
                Name = String.Empty;
                HealthStatus = VirtualDiskCimElement.HealthStatusEnum.Unknown;
                OperatingStatus = VirtualDiskCimElement.OperatingStatusEnum.Unknown;
                OperationalStatus = VirtualDiskCimElement.OperationalStatusEnum.Unknown;
                Size = 0;
            }
            else
            {
                Name = vdCimElement.FriendlyName;
                HealthStatus = vdCimElement.HealthStatus;
                OperatingStatus = vdCimElement.OperatingStatus;

                // The first entry is the starting value. Any later NoRedundancy entry replaces it,
                // whatever that first value was. Example: [OK, NoRedundancy] gives NoRedundancy,
                // [Degraded, NoRedundancy] also gives NoRedundancy, and [OK] stays OK. The scan
                // stops at the first NoRedundancy it finds.
                if (vdCimElement.OperationalStatus.Length > 0)
                {
                    OperationalStatus = vdCimElement.OperationalStatus[0];

                    for (int i=1; i<vdCimElement.OperationalStatus.Length; i++)
                    {
                        if (vdCimElement.OperationalStatus[i] == VirtualDiskCimElement.OperationalStatusEnum.NoRedundancy)
                        {
                            // "No Redundancy" trumps "OK"
                            OperationalStatus = VirtualDiskCimElement.OperationalStatusEnum.NoRedundancy;
                            break;
                        }
                    }
                }
                else
                {
                    OperationalStatus = VirtualDiskCimElement.OperationalStatusEnum.Unknown;
                }

                // Like StoragePoolInfo, OperationalStatus must be non-null for a non-null element.
                Size = vdCimElement.Size;
            }

            RaidLevel = String.Empty;

            Partitions = new List<PartitionInfo>();
            CurrentStorageJob = null;
        }

        /// <summary>
        /// Partitions are cloned one by one, but the job list reference is shared with the source.
        /// Adding or removing jobs through either object is therefore visible through both.
        /// </summary>
        public VirtualDiskInfo(VirtualDiskInfo source)
        {
            Name = source.Name;
            HealthStatus = source.HealthStatus;
            OperatingStatus = source.OperatingStatus;
            OperationalStatus = source.OperationalStatus;
            Size = source.Size;
            RaidLevel = source.RaidLevel;

            Partitions = new List<PartitionInfo>();

            foreach (PartitionInfo p in source.Partitions)
            {
                Partitions.Add(new PartitionInfo(p));
            }

            CurrentStorageJob = source.CurrentStorageJob; // we don't need a deep copy of Job object
        }
    }

    /// <summary>
    /// Snapshot of one partition and the volumes found on it.
    /// </summary>
    public class PartitionInfo
    {
        public char DriveLetter;
        public UInt32 DiskNumber;
        public bool IsActive;
        public bool IsBoot;
        public bool IsHidden;
        public bool IsOffline;
        public bool IsReadOnly;
        public bool IsShadowCopy;
        public bool IsSystem;
        public PartitionCimElement.OperationalStatusEnum OperationalStatus;
        public UInt64 Size;
        public List<VolumeInfo> Volumes;

        public PartitionInfo()
        {
            Initialize(null);
        }

        public PartitionInfo(PartitionCimElement pCimElement)
        {
            Initialize(pCimElement);
        }

        public void Initialize(PartitionCimElement pCimElement)
        {
            if (pCimElement == null)
            {
                DiskNumber = 0;
                // With no element the drive letter defaults to a space character, not '\0'.
                // VolumeInfo uses the same default.
                DriveLetter = ' ';
                IsActive = false;
                IsBoot = false;
                IsHidden = false;
                IsOffline = false;
                IsReadOnly = false;
                IsShadowCopy = false;
                IsSystem = false;
                OperationalStatus = PartitionCimElement.OperationalStatusEnum.Unknown;
                Size = 0;
            }
            else
            {
                DiskNumber = pCimElement.DiskNumber;
                DriveLetter = pCimElement.DriveLetter;
                IsActive = pCimElement.IsActive;
                IsBoot = pCimElement.IsBoot;
                IsHidden = pCimElement.IsHidden;
                IsOffline = pCimElement.IsOffline;
                IsReadOnly = pCimElement.IsReadOnly;
                IsShadowCopy = pCimElement.IsShadowCopy;
                IsSystem = pCimElement.IsSystem;
                OperationalStatus = pCimElement.OperationalStatus;
                Size = pCimElement.Size;
            }

            // Always a new empty list, in both branches; volumes are added after construction.
            Volumes = new List<VolumeInfo>();
        }

        /// <summary>
        /// Deep copy: each volume is cloned, so the copy's Volumes list is independent of the
        /// source's.
        /// </summary>
        public PartitionInfo(PartitionInfo source)
        {
            DiskNumber = source.DiskNumber;
            DriveLetter = source.DriveLetter;
            IsActive = source.IsActive;
            IsBoot = source.IsBoot;
            IsHidden = source.IsHidden;
            IsOffline = source.IsOffline;
            IsReadOnly = source.IsReadOnly;
            IsShadowCopy = source.IsShadowCopy;
            IsSystem = source.IsSystem;
            OperationalStatus = source.OperationalStatus;
            Size = source.Size;

            Volumes = new List<VolumeInfo>();

            foreach (VolumeInfo v in source.Volumes)
            {
                Volumes.Add(new VolumeInfo(v));
            }
        }
    }

    /// <summary>
    /// Leaf of the tree, with no child lists. Every field is a value type or a string, so a
    /// field-by-field copy fully separates the copy from its source.
    /// </summary>
    public class VolumeInfo
    {
        public char DriveLetter;
        public VolumeCimElement.DriveTypeEnum DriveType;
        public String FileSystem;
        public String FileSystemLabel;
        public VolumeCimElement.HealthStatusEnum HealthStatus;
        public UInt64 Size;

        public VolumeInfo()
        {
            Initialize(null);
        }

        public VolumeInfo(VolumeCimElement vCimElement)
        {
            Initialize(vCimElement);
        }

        /// <summary>
        /// A non-null element's values are taken as they are, with no reduction of status arrays.
        /// </summary>
        public void Initialize(VolumeCimElement vCimElement)
        {
            if (vCimElement == null)
            {
                DriveLetter = ' ';
                DriveType = VolumeCimElement.DriveTypeEnum.Unknown;
                FileSystem = String.Empty;
                FileSystemLabel = String.Empty;
                HealthStatus = VolumeCimElement.HealthStatusEnum.Unknown;
                Size = 0;
            }
            else
            {
                DriveLetter = vCimElement.DriveLetter;
                DriveType = vCimElement.DriveType;
                FileSystem = vCimElement.FileSystem;
                FileSystemLabel = vCimElement.FileSystemLabel;
                HealthStatus = vCimElement.HealthStatus;
                Size = vCimElement.Size;
            }
        }

        public VolumeInfo(VolumeInfo source)
        {
            DriveLetter = source.DriveLetter;
            DriveType = source.DriveType;
            FileSystem = source.FileSystem;
            FileSystemLabel = source.FileSystemLabel;
            HealthStatus = source.HealthStatus;
            Size = source.Size;
        }
    }

    /// <summary>
    /// Snapshot of one storage job. It is stored in VirtualDiskInfo.CurrentStorageJob.
    /// </summary>
    public class StorageJobInfo
    {
        public Boolean DeleteOnCompletion;
        public String Description;
        public TimeSpan ElapsedTime;
        public UInt16 ErrorCode;
        public String ErrorDescription;
        public Boolean IsBackgroundTask;
        public StorageJobCimElement.JobTypeEnum JobType;
        public StorageJobCimElement.TimeFormatEnum LocalOrUtcTime;
        public String Name;
        public StorageJobCimElement.OperationalStatusEnum OperationalStatus;
        public String OtherRecoveryAction;
        public UInt16 PercentComplete;
        public StorageJobCimElement.RecoveryActionEnum RecoveryAction;
        public StorageJobCimElement.JobStateEnum State;
        public String Status;
        public String StatusDescription;
        public TimeSpan TimeBeforeRemoval;
        public DateTime TimeOfLastStateChange;
        public DateTime TimeSubmitted;

        public StorageJobInfo()
        {
            Initialize(null);
        }

        public StorageJobInfo(StorageJobCimElement sjCimElement)
        {
            Initialize(sjCimElement);
        }

        public void Initialize(StorageJobCimElement sjCimElement)
        {
            if (sjCimElement == null)
            {
                DeleteOnCompletion = false;
                Description = String.Empty;
                // new TimeSpan() is zero, and new DateTime() below is DateTime.MinValue; these
                // mark the empty defaults.
                ElapsedTime = new TimeSpan();
                ErrorCode = 0;
                ErrorDescription = String.Empty;
                IsBackgroundTask = false;
                JobType = StorageJobCimElement.JobTypeEnum.Unknown;
                LocalOrUtcTime = StorageJobCimElement.TimeFormatEnum.Unknown;
                Name = String.Empty;
                OperationalStatus = StorageJobCimElement.OperationalStatusEnum.Unknown;
                OtherRecoveryAction = String.Empty;
                PercentComplete = 0;
                RecoveryAction = StorageJobCimElement.RecoveryActionEnum.Unknown;
                State = StorageJobCimElement.JobStateEnum.Unknown;
                Status = String.Empty;
                StatusDescription = String.Empty;
                TimeBeforeRemoval = new TimeSpan();
                TimeOfLastStateChange = new DateTime();
                TimeSubmitted = new DateTime();
            }
            else
            {
                DeleteOnCompletion = sjCimElement.DeleteOnCompletion;
                Description = sjCimElement.Description;
                ElapsedTime = sjCimElement.ElapsedTime;
                ErrorCode = sjCimElement.ErrorCode;
                ErrorDescription = sjCimElement.ErrorDescription;
                IsBackgroundTask = sjCimElement.IsBackgroundTask;
                JobType = sjCimElement.JobType;
                LocalOrUtcTime = sjCimElement.LocalOrUtcTime;
                Name = sjCimElement.Name;
                // Same rule as the other classes: the first status entry, or Unknown when the
                // array is empty. The array must be non-null.
                if (sjCimElement.OperationalStatus.Length > 0) OperationalStatus = sjCimElement.OperationalStatus[0]; else OperationalStatus = StorageJobCimElement.OperationalStatusEnum.Unknown;
                OtherRecoveryAction = sjCimElement.OtherRecoveryAction;
                PercentComplete = sjCimElement.PercentComplete;
                RecoveryAction = sjCimElement.RecoveryAction;
                State = sjCimElement.State;
                Status = sjCimElement.Status;
                // StatusDescription is an array on the element; only its first string is kept, and
                // an empty array gives String.Empty.
                if (sjCimElement.StatusDescription.Length > 0) StatusDescription = sjCimElement.StatusDescription[0]; else StatusDescription = String.Empty;
                TimeBeforeRemoval = sjCimElement.TimeBeforeRemoval;
                TimeOfLastStateChange = sjCimElement.TimeOfLastStateChange;
                TimeSubmitted = sjCimElement.TimeSubmitted;
            }
        }

        /// <summary>
        /// A field-by-field copy of value types and strings, which is enough to keep the copy
        /// independent of the source.
        /// </summary>
        public StorageJobInfo(StorageJobInfo source)
        {
            DeleteOnCompletion = source.DeleteOnCompletion;
            Description = source.Description;
            ElapsedTime = source.ElapsedTime;
            ErrorCode = source.ErrorCode;
            ErrorDescription = source.ErrorDescription;
            IsBackgroundTask = source.IsBackgroundTask;
            JobType = source.JobType;
            LocalOrUtcTime = source.LocalOrUtcTime;
            Name = source.Name;
            OperationalStatus = source.OperationalStatus;
            OtherRecoveryAction = source.OtherRecoveryAction;
            PercentComplete = source.PercentComplete;
            RecoveryAction = source.RecoveryAction;
            State = source.State;
            Status = source.Status;
            StatusDescription = source.StatusDescription;
            TimeBeforeRemoval = source.TimeBeforeRemoval;
            TimeOfLastStateChange = source.TimeOfLastStateChange;
            TimeSubmitted = source.TimeSubmitted;
        }
    }
}
