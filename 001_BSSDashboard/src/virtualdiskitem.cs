/*
 * Presents one virtual disk for read-only display. The constructor copies name, size, RAID level,
 * statuses and storage jobs from a VirtualDiskInfo and builds, once, a text block describing the
 * volumes on its partitions. The getters derive display text from those fields: capacity through
 * CapacityToStringConverter, status words through the virtual-disk status converters, and a
 * rebuild percentage from the first storage job. ExpanderHeaderTooltip joins these into one line.
 * Fields are assigned only during construction, and no property raises a change notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelteTec;
using VelteDor;
using WDUtilities;

namespace BSSDashboard
{
    public class VirtualDiskItem : ViewModelBase
    {
        #region ViewModelProperties

        public string ExpanderHeaderTooltip
        {
            get
            {
                // The converters are called with null target type, parameter and culture, so only
                // the enum value drives their output.
                VirtualDiskCimElementOperationalStatusToStringConverter operationalStatusConverter = new VirtualDiskCimElementOperationalStatusToStringConverter();
                string operationalStatus = (string)operationalStatusConverter.Convert(OperationalStatus, null, null, null);

                VirtualDiskCimElementHealthStatusToStringConverter healthStatusConverter = new VirtualDiskCimElementHealthStatusToStringConverter();
                string healthStatus = (string)healthStatusConverter.Convert(HealthStatus, null, null, null);

                // Six values are joined by single spaces; when RebuildingStatus is empty, the line
                // ends in a trailing space.
                return string.Format("{0} {1} {2} {3} {4} {5}", CapacitySize, Name, RAIDLevel, operationalStatus, healthStatus, RebuildingStatus);
            }
        }

        public string CapacitySize
        {
            get
            {
                // CapacityToSize returns an empty string if the conversion fails, so this never
                // throws.
                return this.CapacityToSize(this.size);
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public string RAIDLevel
        {
            get
            {
                return this.raidLevel;
            }
        }

        public VirtualDiskCimElement.HealthStatusEnum HealthStatus
        {
            get
            {
                return this.healthStatus;
            }
        }

        public VirtualDiskCimElement.OperationalStatusEnum OperationalStatus
        {
            get
            {
                return this.operationalStatus;
            }
        }

        public string RebuildingStatus
        {
            get
            {
                string result = string.Empty;
                // The operational status must be InService and the operating status Rebuilding;
                // either alone leaves the text empty.
                if (this.operationalStatus == VirtualDiskCimElement.OperationalStatusEnum.InService &&
                    this.operatingStatus == VirtualDiskCimElement.OperatingStatusEnum.Rebuilding)
                {
                    // The list comes from the VirtualDiskInfo as given and may be null, hence the
                    // check.
                    if (this.currentStorageJob != null)
                    {
                        // For now we will only handle one Job since there should ever be at most one
                        foreach (StorageJobInfo job in this.currentStorageJob)
                        {
                            // A negative PercentComplete leaves the text empty, even while
                            // rebuilding.
                            if (job.PercentComplete >= 0)
                            {
                                // The localized REBUILDING_txt text is used as the format pattern,
                                // with the percentage as argument {0}.
                                result = string.Format(WDLocale.LocaleMgr.Instance.LookupString("REBUILDING_txt"), job.PercentComplete);
                            }
                            break;  //see above comment
                        }
                    }
                }
                return result;
            }
        }

        public string VirtualDiskVolumeDetails
        {
            get
            {
                return this.virtualDiskVolumeDetails;
            }
        }

        #endregion

        #region Fields
        private string name;
        private long size;
        private string raidLevel;
        private VirtualDiskCimElement.HealthStatusEnum healthStatus;
        private VirtualDiskCimElement.OperationalStatusEnum operationalStatus;
        private VirtualDiskCimElement.OperatingStatusEnum operatingStatus;
        private string virtualDiskVolumeDetails;
        private List<StorageJobInfo> currentStorageJob;
        #endregion

        #region Constructor
        /// <summary>
        /// Sets every field to an empty or Unknown value so that the parameterless form has no
        /// nulls.
        /// </summary>
        public VirtualDiskItem()
        {
            // defaults
            this.name = string.Empty;
            this.size = 0;
            this.raidLevel = string.Empty;
            this.healthStatus = VirtualDiskCimElement.HealthStatusEnum.Unknown;
            this.operationalStatus = VirtualDiskCimElement.OperationalStatusEnum.Unknown;
            this.operatingStatus = VirtualDiskCimElement.OperatingStatusEnum.Unknown;
            this.virtualDiskVolumeDetails = string.Empty;
            this.currentStorageJob = new List<StorageJobInfo>();
        }

        /// <summary>
        /// Runs the defaults first through this(), then overwrites them from vdi; the volume
        /// details are built from vdi.Partitions and not stored from Clone.
        /// </summary>
        public VirtualDiskItem(VirtualDiskInfo vdi) : this()
        {
            this.Clone(vdi);
            this.virtualDiskVolumeDetails = this.BuildDetailsString(vdi.Partitions);
        }
        #endregion

        #region Private Methods
        private void Clone(VirtualDiskInfo vdi)
        {
            this.name = vdi.Name;
            // Size is kept as a long; CapacityToSize converts it back to double for display.
            this.size = (long)vdi.Size;
            this.raidLevel = vdi.RaidLevel;
            this.healthStatus = vdi.HealthStatus;
            this.operationalStatus = vdi.OperationalStatus;
            this.operatingStatus = vdi.OperatingStatus;
            // The same list instance is kept, not a copy, so this replaces the empty default list
            // and may set it to null.
            this.currentStorageJob = vdi.CurrentStorageJob;
        }

        /// <summary>
        /// Each volume is written as "Volume", then on indented lines its label, its capacity (with
        /// the drive letter when present) and its file system.
        /// </summary>
        private string BuildDetailsString(List<PartitionInfo> Partitions)
        {
            StringBuilder returnString = new StringBuilder();

            // Four spaces indent the detail lines under each "Volume" heading.
            string tabString = "    ";

            foreach (PartitionInfo pi in Partitions)
            {
                // A newline separates a partition's volumes from earlier text; partitions with no
                // volumes add nothing.
                if (returnString.Length > 0 && pi.Volumes.Count > 0)
                {
                    returnString.Append("\n");
                }
                foreach (VolumeInfo vi in pi.Volumes)
                {
                    returnString.Append("Volume");
                    returnString.Append("\n");

                    returnString.Append(tabString);
                    returnString.Append(vi.FileSystemLabel);
                    returnString.Append("\n");

                    returnString.Append(tabString);
                    returnString.Append(this.CapacityToSize((long)vi.Size));
                    // A space character means the volume has no drive letter, so the drive-letter
                    // suffix is left out.
                    if (vi.DriveLetter != ' ')
                    {
                        returnString.Append(", ");
                        returnString.Append(WDLocale.LocaleMgr.Instance.LookupString("DRIVE_LETTER_txt"));
                        returnString.Append(" ");
                        returnString.Append(vi.DriveLetter);
                    }
                    returnString.Append("\n");

                    returnString.Append(tabString);
                    returnString.Append(vi.FileSystem);

                    
                }
            }

            return returnString.ToString();
        }

        /// <summary>
        /// Any exception from the converter is swallowed and an empty string is returned.
        /// </summary>
        private string CapacityToSize(long size)
        {
            string result = string.Empty;

            try
            {
                CapacityToStringConverter converter = new CapacityToStringConverter();
                // The value is passed as a double with string as the target type, with null
                // parameter and culture.
                result = (string)converter.Convert((double)size, typeof(string), null, null);
            }
            catch
            {
            }

            return result;
        }
        #endregion
    }
}
