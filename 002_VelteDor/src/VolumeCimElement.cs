/*
 * Holds one volume read from a ManagementObject: drive letter, drive type, file system, label,
 * health, ObjectId and size. Load fills the fields in a single try block. The drive type and
 * health reads fall back to their Unknown members on failure. GetPrimaryKey returns ObjectId, and
 * Dump writes a one-line summary ending in a newline.
 */
using System;
using System.Linq;
using System.Management;
using WDSoftwareServicesLib;

namespace VelteDor
{
    public class VolumeCimElement : CimElement
    {
        /// <summary>
        /// A space marks a volume with no drive letter read yet.
        /// </summary>
        public char DriveLetter = ' ';
        public DriveTypeEnum DriveType;
        public string FileSystem = string.Empty;
        public string FileSystemLabel = string.Empty;
        public HealthStatusEnum HealthStatus = HealthStatusEnum.Unknown;
        public string ObjectId = string.Empty;
        public UInt64 Size;

        public VolumeCimElement() : base() { }
        public VolumeCimElement(ManagementObject mo) : base(mo) { }

        public override object GetPrimaryKey() 
        { 
            return ObjectId; 
        }

        /// <summary>
        /// If a plain read throws, the error is logged and the fields after it keep their earlier
        /// values. For example, a failed FileSystem read leaves FileSystemLabel, HealthStatus,
        /// ObjectId and Size as they were.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                DriveLetter = Base.GetCharVal(mo, "DriveLetter");
                DriveType = GetDriveType(mo, "DriveType");
                FileSystem = Base.GetStringVal(mo, "FileSystem");
                FileSystemLabel = Base.GetStringVal(mo, "FileSystemLabel");
                HealthStatus = GetHealthStatus(mo, "HealthStatus");
                ObjectId = Base.GetIdVal(mo, "ObjectId");
                Size = Base.GetUInt64Val(mo, "Size");
            }
            catch (Exception ex)
            {
                Log.Except("VolumeCimInfo.Load() exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Leaves out ObjectId and Size.
        /// </summary>
        public override string Dump()
        {
            return string.Format("DriveLetter={0} DriveType={1} FileSystem={2} FileSystemLabel={3} HealthStatus={4}",
                DriveLetter, DriveType, FileSystem, FileSystemLabel, HealthStatus) + System.Environment.NewLine;
        }

        /// <summary>
        /// Reads a 32-bit value, unlike the 16-bit health read. A number above 6 casts to an
        /// unnamed member, and only a failed read gives Unknown.
        /// </summary>
        private DriveTypeEnum GetDriveType(ManagementObject mo, string fieldName)
        {
            try
            {
                return (DriveTypeEnum)(Base.GetUInt32Val(mo, fieldName));
            }
            catch (Exception ex)
            {
                Log.Except("Exception in VolumeCimElement.GetDriveType name={0}: {1}",
                    fieldName, ex.Message);
                return DriveTypeEnum.Unknown;
            }
        }
        private HealthStatusEnum GetHealthStatus(ManagementObject mo, string fieldName)
        {
            try
            {
                return (HealthStatusEnum)(Base.GetUInt16Val(mo, fieldName));
            }
            catch (Exception ex)
            {
                Log.Except("Exception in VolumeCimElement.GetHealthStatus name={0}: {1}",
                    fieldName, ex.Message);
                return HealthStatusEnum.Unknown;
            }
        }

        public enum DriveTypeEnum : int
        {
            Unknown = 0,
            InvalidRootPath,
            Removable,
            Fixed,
            Remote,
            CDROM,
            RAMDisk,
        }

        /// <summary>
        /// Members after Healthy number themselves 1 to 3, and Unknown is 99. GetHealthStatus
        /// returns Unknown when its read fails.
        /// </summary>
        public enum HealthStatusEnum : int
        {
            Healthy = 0,
            ScanNeeded,
            SpotFixNeeded,
            FullRepairNeeded,
            Unknown = 99,
        }
    }
}
