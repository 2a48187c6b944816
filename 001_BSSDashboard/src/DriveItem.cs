/*
 * Wraps one physical disk as a bindable item. Create copies each value from a PhysicalDiskInfo
 * through setters that raise change notifications. ActionLink and OnBuyLinkClick branch on the
 * same category and consent rule, so the label shown matches what a click does. CommandBuyClick
 * runs OnBuyLinkClick, which either launches the buy link or opens the unsupported-drive dialog.
 * After the dialog, UpdateProperties reads consent and requested state again from the disk found
 * by UniqueId and re-notifies listeners.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VelteDor;
using WDLocale;
using VelteTec;

namespace BSSDashboard
{
    public class DriveItem : ViewModelBase
    {
        /// <summary>
        /// Builds a new item from one disk record; the item keeps no reference to diskInfo, only
        /// the values copied here.
        /// </summary>
        public static DriveItem Create(PhysicalDiskInfo diskInfo)
        {
            DriveItem driveItem = new DriveItem();

            // A disk not flagged as a data disk is marked as the boot drive.
            driveItem.IsBootDrive = !diskInfo.IsData;
            // Create is static, so it calls the instance DriveNumber on the new item; that method
            // uses only diskInfo, and its label comes from IsData and Bay.
            driveItem.Drive = driveItem.DriveNumber(diskInfo);
            driveItem.OperationalStatus = diskInfo.OperationalStatus;
            driveItem.OperatingStatus = diskInfo.OperatingStatus;
            driveItem.HealthStatus = diskInfo.HealthStatus;
            driveItem.Capacity = diskInfo.Size;
            driveItem.Description = diskInfo.Model;
            driveItem.UniqueId = diskInfo.UniqueId;
            driveItem.DriveExperienceCategory = diskInfo.Category;
            driveItem.DedicatedSpare = diskInfo.DedicatedSpare;
            // Whatever list diskInfo holds is stored as given; a null here reads back as an empty
            // list through the getter.
            driveItem.CurrentStorageJob = diskInfo.CurrentStorageJob;
            driveItem.ConsentToUse = diskInfo.ConsentToUse;
            driveItem.RequestedState = diskInfo.RequestedState;

            return driveItem;
        }

        public bool IsBootDrive
        {
            get
            {
                return _IsBootDrive;
            }
            set
            {
                _IsBootDrive = value;
                OnPropertyChanged("IsBootDrive");
            }
        }

        public string Drive
        {
            get
            {
                return _Drive;
            }
            set
            {
                _Drive = value;
                OnPropertyChanged("Drive");
            }
        }

        public PhysicalDiskCimElement.OperationalStatusEnum OperationalStatus
        {
            get
            {
                return _OperationalStatus;
            }
            set
            {
                _OperationalStatus = value;
                OnPropertyChanged("OperationalStatus");
                // Raising "Status" here and in the OperatingStatus setter makes anything bound to
                // that name re-read it when either status changes.
                OnPropertyChanged("Status");
            }
        }

        public PhysicalDiskCimElement.OperatingStatusEnum OperatingStatus
        {
            get
            {
                return _OperatingStatus;
            }
            set
            {
                _OperatingStatus = value;
                OnPropertyChanged("OperatingStatus");
                OnPropertyChanged("Status");
            }
        }

        public PhysicalDiskCimElement.HealthStatusEnum HealthStatus
        {
            get
            {
                return _HealthStatus;
            }
            set
            {
                _HealthStatus = value;
                OnPropertyChanged("HealthStatus");
            }
        }



        public Double? Capacity
        {
            get
            {
                return _Capacity;
            }
            set
            {
                _Capacity = value;
                OnPropertyChanged("Capacity");
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        public string UniqueId
        {
            get
            {
                return _UniqueId;
            }
            set
            {
                _UniqueId = value;
                OnPropertyChanged("UniqueId");
            }
        }

        public PhysicalDiskCimElement.CategoryEnum DriveExperienceCategory
        {
            get
            {
                return _DriveExperienceCategory;
            }
            set
            {
                _DriveExperienceCategory = value;
                OnPropertyChanged("DriveExperienceCategory");
            }
        }

        /// <summary>
        /// Only an Unsupported drive without consent shows "enable"; every other case, including
        /// an Unsupported drive with consent, shows "buy".
        /// </summary>
        public string ActionLink
        {
            get
            {
                string actionLink = string.Empty;
                switch (this.DriveExperienceCategory)
                {
                    case PhysicalDiskCimElement.CategoryEnum.Unsupported:
                    {
                        if (this.ConsentToUse == true)
                        {
                            actionLink = LocaleMgr.Instance.LookupString("BUY_txt");
                        }
                        else
                        {
                            actionLink = LocaleMgr.Instance.LookupString("ENABLE_txt");
                        }

                        break;
                    }
                    default:
                    {
                        actionLink = LocaleMgr.Instance.LookupString("BUY_txt");
                        break;
                    }
                }
                return actionLink;
            }
            // The assigned value is ignored, because the text is computed in the getter; assigning
            // anything only makes bindings read it again.
            set
            {
                OnPropertyChanged("ActionLink");
            }
        }

        public bool DedicatedSpare
        {
            get
            {
                return _DedicatedSpare;
            }
            set
            {
                _DedicatedSpare = value;
                OnPropertyChanged("DedicatedSpare");
            }
        }

        public List<StorageJobInfo> CurrentStorageJob
        {
            get
            {
                // Null is replaced on read by a new empty list that is stored, so later reads
                // return that same instance and never null.
                if (this._CurrentStorageJob == null)
                {
                    this._CurrentStorageJob = new List<StorageJobInfo>();
                }
                return this._CurrentStorageJob;
            }
            set
            {
                this._CurrentStorageJob = value;
                OnPropertyChanged("CurrentStorageJob");
            }
        }

        public bool ConsentToUse
        {
            get
            {
                return _ConsentToUse;
            }
            set
            {
                _ConsentToUse = value;
                OnPropertyChanged("ConsentToUse");
            }
        }

        public PhysicalDiskCimElement.RequestedStateEnum RequestedState
        {
            get
            {
                return _RequestedState;
            }
            set
            {
                _RequestedState = value;
                OnPropertyChanged("RequestedState");
            }
        }

        public ICommand CommandBuyClick
        {
            get
            {
                // The command is created on first read and cached; its can-execute predicate
                // returns true, so it is always enabled.
                if (this._CommandBuyClick == null)
                {
                    this._CommandBuyClick = new RelayCommand((param) =>
                          {
                              // Holding a lock on this item while handling the click means two
                              // executions on the same item run one after the other.
                              lock (this)
                              {
                                  OnBuyLinkClick();
                              }
                          },
                          (param) => true
                    );
                }
                return this._CommandBuyClick;
            }
        }

        /* Model of a HDD/SSD  */
        private string _Drive = string.Empty;
        private string _Status = string.Empty;
        private Brush _StatusTextColor = Brushes.Black;
        /// <summary>
        /// These defaults (OK, Healthy, Unknown) hold only until Create assigns the disk's real
        /// values.
        /// </summary>
        private PhysicalDiskCimElement.OperationalStatusEnum _OperationalStatus = PhysicalDiskCimElement.OperationalStatusEnum.OK;
        private PhysicalDiskCimElement.OperatingStatusEnum _OperatingStatus = PhysicalDiskCimElement.OperatingStatusEnum.Unknown;
        private PhysicalDiskCimElement.HealthStatusEnum _HealthStatus = PhysicalDiskCimElement.HealthStatusEnum.Healthy;
        private double? _Capacity = 0;
        private string _Description = string.Empty;
        private string _UniqueId = string.Empty;
        private bool _IsBootDrive = false;
        private PhysicalDiskCimElement.CategoryEnum _DriveExperienceCategory = PhysicalDiskCimElement.CategoryEnum.Unknown;
        private List<StorageJobInfo> _CurrentStorageJob = null;
        private bool _DedicatedSpare = false;
        private ICommand _CommandBuyClick = null;
        private bool _ConsentToUse = false;
        private PhysicalDiskCimElement.RequestedStateEnum _RequestedState = PhysicalDiskCimElement.RequestedStateEnum.Unknown;

        /// <summary>
        /// Uses nothing from this item; it passes the disk's data flag and bay number to the shared
        /// converter and returns its label.
        /// </summary>
        public string DriveNumber(PhysicalDiskInfo diskInfo)
        {
            return SensorInfoNameToStringConverter.DriveNumber(diskInfo.IsData, diskInfo.Bay);
        }

        private void OnBuyLinkClick()
        {
            try
            {
                // Only an Unsupported drive without consent opens the dialog; every other
                // category, and Unsupported with consent, launches the buy link.
                switch (DriveExperienceCategory)
                {
                    case PhysicalDiskCimElement.CategoryEnum.Unsupported:
                        if (ConsentToUse == true)
                    {
                        //Launch buy link
                        App.LaunchProcess(App.BuyLink);
                    }
                    else
                    {
                        //Launch Unsupported Drive Dialog
                        var dialog = new UnsupportedDriveDialog(UniqueId);
                        var result = dialog.Popup();
                        // The refresh runs after the dialog returns, whatever its result, before
                        // the boot-drive check below.
                        UpdateProperties();

                        //If the unsupported drive is a boot drive and the user enabled it, show a message box.
                        if (IsBootDrive == true && result == MessageBoxResult.Yes)
                        {
                            var messageBoxText = LocaleMgr.Instance.LookupString("UNSUPPORTED_BOOT_DRIVE_MESSAGE");
                            System.Windows.MessageBox.Show(messageBoxText);
                        }
                    }
                    break;

                    default:
                    //Launch buy link
                    App.LaunchProcess(App.BuyLink);
                    break;
                }
            }
            catch (Exception e)
            {
                // Any exception from launching the link, showing the dialog or refreshing is
                // logged to file and event log and then swallowed, so the command does not throw
                // to its caller.
                App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "DriveItem.OnBuyLinkClick", "Error ", e);
            }
        }

        /// <summary>
        /// The dialog may have changed these drive values outside this object, so consent and
        /// state are read again from the disk and listeners are told to read them again.
        /// </summary>
        private void UpdateProperties()
        {
            // Looks up the disk again by this item's UniqueId and wraps it, so the values read
            // below are current.
            PhysicalDiskCimElement disk = new PhysicalDiskCimElement(NORVENOR_PhysicalDisk.GetPDByUniqueId(UniqueId));
            // Backing fields are written directly, which skips the setters' notifications; the
            // notifications are raised explicitly just below.
            _ConsentToUse = disk.ConsentToUse;
            _RequestedState = disk.RequestedState;
            OnPropertyChanged("DedicatedSpare");
            OnPropertyChanged("ConsentToUse");
            OnPropertyChanged("RequestedState");
            // ActionLink is computed from ConsentToUse, so it must be re-notified; once consent is
            // given, the label changes from the enable text to the buy text.
            OnPropertyChanged("ActionLink");
        }
    }
}
