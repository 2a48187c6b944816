/*
 * Holds one virtual disk read from a ManagementObject: its identity, size, statuses and a boot
 * flag. Load copies each property through typed reads. The status and detach-reason reads fall
 * back to a default member instead of throwing. Dump formats the result for logging. GetPrimaryKey
 * returns ObjectId, so two instances with the same ObjectId share a key.
 */
using System;
using System.Linq;
using System.Management;
using WDSoftwareServicesLib;

namespace VelteDor
{
    public class VirtualDiskCimElement : CimElement
    {
        public UInt64 Size;
        public string FriendlyName = string.Empty;
        public string Name = string.Empty;
        public OperatingStatusEnum OperatingStatus;
        public string ObjectId = string.Empty;
        public HealthStatusEnum HealthStatus = HealthStatusEnum.Unknown;
        /// <summary>
        /// Starts as a one-element array so Dump can read index 0 even when Load never replaced it.
        /// </summary>
        public OperationalStatusEnum[] OperationalStatus = new OperationalStatusEnum[1] { OperationalStatusEnum.Unknown };
        public string UniqueId = string.Empty;
        public bool BootFromDisk;
        public DetachedReasonEnum DetachedReason;

        public VirtualDiskCimElement() : base() {}
        public VirtualDiskCimElement(ManagementObject mo) : base(mo) {}

        public override object GetPrimaryKey() { return ObjectId; }

        /// <summary>
        /// Properties are read in order inside one try block. If a plain read throws, the error is
        /// logged and every later property keeps its previous value; for example, a failed Size
        /// read leaves both status fields and HealthStatus untouched. The status readers handle
        /// their own failures, so they do not cut the sequence short.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                FriendlyName = Base.GetStringVal(mo, "FriendlyName");
                Name = Base.GetStringVal(mo, "Name");
                UniqueId = Base.GetStringVal(mo, "UniqueId");
                this.ObjectId = Base.GetIdVal(mo, "ObjectId");
                Size = Base.GetUInt64Val(mo, "Size");
                OperatingStatus = GetOperatingStatus(mo, "OperatingStatus");
                OperationalStatus = GetOperationalStatus(mo, "OperationalStatus");
                HealthStatus = GetHealthStatus(mo, "HealthStatus");
                // Always false here; NORVENOR_VirtualDisk.Load fills it in afterwards from the
                // matching disk.
                BootFromDisk = false;
                this.DetachedReason = GetDetachedReason(mo, "DetachedReason");
            }
            catch (Exception ex)
            {
                Log.Except("VirtualDiskCimInfo.Load() exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Unlike NORVENOR_VirtualDisk's matcher, this one searches the shared NORVENOR_Disk
        /// instance. When no serial number matches, it returns a new empty DiskCimElement rather
        /// than null.
        /// </summary>
        private DiskCimElement GetDiskInfo(string serialNumber)
        {
            NORVENOR_Disk disks = NORVENOR_Disk.GetInstance();
            DiskCimElement diskInfo = new DiskCimElement();

            foreach (var entry in disks)
            {
                DiskCimElement elem = (DiskCimElement)entry.Value;
                if (string.Compare(elem.SerialNumber, serialNumber) == 0)
                {
                    diskInfo = elem;
                    break;
                }
            }

            return diskInfo;
        }

        /// <summary>
        /// Status values are joined with commas; for example, [OK, Degraded] prints as
        /// "OK,Degraded". FriendlyName opens the text, the other fields follow on a tab-indented
        /// part, and the newline comes last because {0} sits at the end of the format.
        /// </summary>
        public override string Dump()
        {
            string opStatus = OperationalStatus[0].ToString();
            for (int i = 1; i < OperationalStatus.Length; i++)
            {
                opStatus += "," + OperationalStatus[i].ToString();
            }

            return string.Format(
                "{1}" +
                "\tName={2} Size={3} BootFromDisk={4} HealthStatus={5} OpStatus={6} UniqueId={7}{0}",
                Environment.NewLine,
                FriendlyName, Name, Size, BootFromDisk, HealthStatus, opStatus, UniqueId);
        }

        /// <summary>
        /// A cast to an enum accepts any number, so an unlisted value passes through unnamed.
        /// Reserved is returned only when the read itself throws.
        /// </summary>
        protected OperatingStatusEnum GetOperatingStatus(ManagementObject mo, string fieldName)
        {
            try
            {
                return (OperatingStatusEnum)(Base.GetUInt16Val(mo, fieldName));
            }
            catch
            {
                return OperatingStatusEnum.Reserved;
            }
        }
        /// <summary>
        /// Never returns an empty array: a null or empty read becomes a single Unknown. Otherwise
        /// each number is cast in position, so a read of [2, 49233] becomes [OK, ActuallyDegraded].
        /// </summary>
        protected OperationalStatusEnum[] GetOperationalStatus(ManagementObject mo, string fieldName)
        {
            OperationalStatusEnum[] status = null;
            UInt16[] uiOperationalStatus = Base.GetUInt16ArrayVal(mo, fieldName);

            if (uiOperationalStatus != null && uiOperationalStatus.Length > 0)
            {
                status = new OperationalStatusEnum[uiOperationalStatus.Length];
                for (int i = 0; i < uiOperationalStatus.Length; ++i)
                {
                    try
                    {
                        status[i] = (OperationalStatusEnum)uiOperationalStatus[i];
                    }
                    catch (Exception ex)
                    {
                        Log.Except("Exception in VirtualDiskCimElement.GetOperationalStatus() name={0}: {1}. Unable to parse enum value {2}",
                            fieldName, ex.Message, uiOperationalStatus[i]);
                        status[i] = OperationalStatusEnum.Unknown;
                    }
                }
            }
            else
            {
                status = new OperationalStatusEnum[1] { OperationalStatusEnum.Unknown };
            }

            return status;
        }
        /// <summary>
        /// Returns Unknown (5) when the read throws; any other number is cast unchanged.
        /// </summary>
        protected HealthStatusEnum GetHealthStatus(ManagementObject mo, string fieldName)
        {
            try
            {
                return (HealthStatusEnum)(Base.GetUInt16Val(mo, fieldName));
            }
            catch (Exception ex)
            {
                Log.Except("Exception in VirtualDiskCimElement.GetHealthStatus name={0}: {1}",
                    fieldName, ex.Message);
                return HealthStatusEnum.Unknown;
            }
        }
        /// <summary>
        /// Returns Unknown when the read throws. Unknown is 0 and differs from None, which is 1.
        /// </summary>
        protected DetachedReasonEnum GetDetachedReason(ManagementObject mo, string fieldName)
        {
            try
            {
                return (DetachedReasonEnum)(Base.GetUInt16Val(mo, fieldName));
            }
            catch (Exception)
            {
                return DetachedReasonEnum.Unknown;
            }
        }

        public enum DetachedReasonEnum : int
        {
            Unknown = 0,
            None = 1,
            ByPolicy = 2,
            MajorityDisksUnhealthy = 3,
            Incomplete = 4,
            PortCountLoss = 5,
            NvMemoryCorruption = 6,
        }

        /// <summary>
        /// Has no members for 3 or 4, and Unknown is 5. This differs from VolumeCimElement's
        /// HealthStatusEnum, where Unknown is 99.
        /// </summary>
        public enum HealthStatusEnum : int
        {
            Healthy = 0,
            Warning = 1,
            Unhealthy = 2,
            Unknown = 5
        }

        /// <summary>
        /// Members from Unknown through Reserved number themselves 0 to 17. Only the later members
        /// carry explicit values. Reserved is also what GetOperatingStatus returns when a read
        /// fails.
        /// </summary>
        public enum OperatingStatusEnum : int
        {
            Unknown = 0,
            NotAvailable,
            Servicing,
            Starting,
            Stopping,
            Stopped,
            Aborted,
            Dormant,
            Completed,
            Migrating,
            Emigrating,
            Immigrating,
            Snapshotting,
            ShuttingDown,
            InTest,
            Transitioning,
            InService,
            Reserved,
            Initializing = 36865,
            Rebuilding = 36866,
            Verifying = 36868,
            Degraded = 36872,
            Busy = 36880,
            OK_Info = 36896,
            FailedToMount = 36928
        }

        /// <summary>
        /// Members from Unknown through Relocating number themselves 0 to 19, and the remaining
        /// members have explicit values.
        /// </summary>
        public enum OperationalStatusEnum : int
        {
            Unknown = 0,
            Other,
            OK,
            Degraded,
            Stressed,
            PredictiveFailure,
            Error,
            NonRecoverableError,
            Starting,
            Stopping,
            Stopped,
            InService,
            NoContact,
            LostCommunication,
            Aborted,
            Dormant,
            SupportingEntityInError,
            Completed,
            PowerMode,
            Relocating,
            ActuallyDegraded = 49233,
            Detached = 53250,
            Incomplete = 53251,
            LockedForDataReorganization = 53252,
            NoRedundancy = 53253,
        }
    }
}
