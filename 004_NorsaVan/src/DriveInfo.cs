/*
 * Plain data shapes for drives, controllers, volumes and drive lists, plus the event argument
 * types that carry drive and volume status, temperature and progress changes. The only type with
 * behaviour is DriveWhiteListEntry: it can be built as a field-by-field copy of a DriveListEntry,
 * so a general list entry can be placed in a DriveWhiteList. The List-typed members of DriveList,
 * DriveWhiteList and VolumeInfo are not initialised here, so they stay null until a caller assigns
 * them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

using WDSoftwareServicesLib;
using VelteDor;
using VelteTec;

namespace NorsaVan
{
    public class ControllerInfo
    {
        public string name { get; set; }
        public UInt32 portCount { get; set; }

        public ControllerInfo()
        {
        }
    }

    public class DriveInfo
    {
        //common (unique drive id)
        public UInt32 id { get; set; }
        /// <summary>
        /// Signed, unlike id. DriveStatusEventArg carries the same signed port index, so a status
        /// event can name the slot directly.
        /// </summary>
        public Int32 portIndex { get; set; }
        public DriveStatus status { get; set; }
        public string serial { get; set; }
        public string model { get; set; }
        public UInt64 capacity { get; set; }       // in  bytes

        // whether its a new drive & not a rebuilt drive that was added
        public bool isNew { get; set; }

        // whether this drive is part of the system volume
        public bool isSystem { get; set; }

        // boot order of drive. - will help in labelling "drive 1", "Drive 2" etc
        public int bootIndex { get; set; }

        // domain of the drive.  which controller its hosted on?
        public DriveDomain domain { get; set; }

        // what's the type of the driver?
        public DriveCategory category { get; set; }

        // is the drive present in its slot?
        public bool hasPower { get; set; }

        public DriveInfo()
        {
        }
    }

    public class VolumeInfo
    {
        public UInt32 id { get; set; }
        public string name { get; set; }
        public RaidLevel raidLevel { get; set; }
        public UInt64 capacity { get; set; }       // in  bytes
        public VolumeStatus status { get; set; }
        /// <summary>
        /// Stored as a double beside status. VolumeActionEventArg repeats both, so progress can
        /// travel in an event without a full VolumeInfo.
        /// </summary>
        public double percentComplete { get; set; }
        public bool isSystem { get; set; }
        /// <summary>
        /// Volume membership is recorded as drive serial strings rather than drive ids, which lines
        /// up with DriveInfo.serial, not DriveInfo.id.
        /// </summary>
        public List<String> driveSerials { get; set; }
    }

    public class VolumeActionEventArg : EventArgs
    {
        public UInt32 volumeId { get; set; }
        public VolumeStatus status { get; set; }       
        public double percentComplete { get; set; }
        public VolumeInfo info { get; set; }
    }

    public class DriveStatusEventArg : EventArgs
    {
        public UInt32 driveId { get; set; }
        public DriveStatus status { get; set; }
        public bool present { get; set; }
        public Int32 portIndex { get; set; }
    }

    public class DriveInfoEventArg : EventArgs
    {
        public UInt32 driveId { get; set; }
        public DriveInfo driveInfo { get; set; }
    }

    public class VolumeStatusEventArg : EventArgs
    {
        public UInt32 volumeId { get; set; }
        public VolumeStatus status { get; set; }
        public bool present { get; set; }
        public VolumeInfo info { get; set; }
    }

    public class DriveTemperatureEventArg : EventArgs
    {
        public UInt32 driveId { get; set; }
        public String serial { get; set; }
        public Int32 temperature { get; set; }
        public DriveTemperatureStatus status { get; set; }
        public DriveStatus driveStatus { get; set; }    // only supplied for drive not installed evt
    }

    public class DriveTemperature
    {
        public string serial;
        public int temperature;
    }

    public class DriveFailurePrediction
    {
        public string serial;
        public bool predictionOk;
    }

    public class DriveListEntry 
    {
        public string description { get; set; }
        public string modelData { get; set; }
        public DriveListEntryType type { get; set; }
        public UInt64 size { get; set; }
        /// <summary>
        /// A separate flag beside size, so an entry can be marked as matching any capacity while
        /// size still keeps its own value.
        /// </summary>
        public bool anySize { get; set; }
        public DriveListEntryCategory category { get; set; }
    }

    public class DriveList
    {
        public List<DriveListEntry> entries {get;set;}
    }

    public class DriveWhiteListEntry : DriveListEntry
    {
        public DriveWhiteListEntry()
        { }
        /// <summary>
        /// Copies each of the six DriveListEntry properties one by one. A later change to dle's
        /// value-type properties does not reach this entry.
        /// </summary>
        public DriveWhiteListEntry(DriveListEntry dle)
        {
            description = dle.description;
            modelData = dle.modelData;
            type = dle.type;
            size = dle.size;
            anySize = dle.anySize;
            category = dle.category;
        }
    }

    public class DriveWhiteList
    {
        public List<DriveWhiteListEntry> entries { get; set; }
    }

    public class DriveSecurityPasswordValidationDescription
    {
        public int maxSize { get; set; }
    }
}
