/*
 * Shows the storage pools as a list of PoolItem entries and refreshes it whenever App.StorageInfo
 * reports a pool change. The view model subscribes to StoragePoolInfoChanged in its constructor.
 * Each event queues ReloadItems on the application dispatcher, which rebuilds the list through
 * LoadItems and MakePoolItem and then restores the selected index if it still fits. The first pool
 * returned is marked as the boot pool and kept at the top, with the rest sorted by name after it.
 * Scroll button visibility and column width are derived from the item count and re-announced
 * whenever the list is replaced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VelteTec;
using System.Windows.Threading;


namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for PoolStatusControl.xaml
    /// </summary>
    public partial class PoolStatusControl : UserControl
    {
        public PoolStatusControl()
        {
            InitializeComponent();

            DataContext = new PoolStatusViewModel();
        }
    }

    public class PoolStatusViewModel : ViewModelBase
    {
        public PoolStatusViewModel()
        {
            // Nothing else here calls LoadItems, so until the first change event the list stays
            // empty and IsQuerying stays true.
            App.StorageInfo.StoragePoolInfoChanged += InfoChanged;
        }

#region Bound Properties
        ObservableCollection<PoolItem> _PoolItems = new ObservableCollection<PoolItem>();
        public ObservableCollection<PoolItem> PoolItems
        {
            get
            {
                return _PoolItems;
            }
            set
            {
                // The two scroll properties have no setters and read PoolItems.Count, so replacing
                // the collection must raise their change notices too.
                _PoolItems = value;
                OnPropertyChanged("PoolItems");
                OnPropertyChanged("IsScrollButtonsVisible");
                OnPropertyChanged("ScrollButtonColumnWidth");
            }
        }

        public int ScrollButtonColumnWidth
        {
            get
            {
                // For example, 8 pools make the buttons visible and the column 25 wide, while 7 or
                // fewer collapse it to 0.
                return (IsScrollButtonsVisible == Visibility.Collapsed) ? 0 : 25;
            }
        }

        public Visibility IsScrollButtonsVisible
        {
            get
            {
                // The limit is inclusive, so exactly seven items still keeps the buttons
                // collapsed.
                return (PoolItems.Count <= 7) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        int _PoolItemsSelectedIndex;
        public int PoolItemsSelectedIndex
        {
            get
            {
                return _PoolItemsSelectedIndex;
            }
            set
            {
                _PoolItemsSelectedIndex = value;
                OnPropertyChanged("PoolItemsSelectedIndex");
            }
        }
#endregion

#region IsQuerying
        /// <summary>
        /// This starts true and is set false only at the end of LoadItems.
        /// </summary>
        bool isQuerying = true;

        public bool IsQuerying
        {
            get { return isQuerying; }
            set
            {
                isQuerying = value;
                OnPropertyChanged("IsQuerying");
            }
        }
#endregion // IsQuerying

#region LoadItems

        void ReloadItems()
        {
            // The index is saved first because LoadItems swaps in a new collection.
            int prevSel = this.PoolItemsSelectedIndex;

            LoadItems();

            // For example, with index 3 saved and only 2 pools after the reload, 3 is not below 2,
            // so the selection falls back to 0.
            if (prevSel < this.PoolItems.Count)
            {
                this.PoolItemsSelectedIndex = prevSel;
            }
            else
            {
                this.PoolItemsSelectedIndex = 0;
            }
        }

        void LoadItems()
        {
            PoolItems.Clear();

            // The returned list is copied, so the indexing below works on a local list.
            List<VelteTec.StoragePoolInfo> infoList = App.StorageInfo.GetStoragePoolList();

            List<VelteTec.StoragePoolInfo> storageInfoList = new List<VelteTec.StoragePoolInfo>(infoList);
            {
                WDUtilities.SortableObservableCollection<PoolItem> osc = new WDUtilities.SortableObservableCollection<PoolItem>();

                // With no pools, the new collection stays empty but still replaces the old one.
                if (storageInfoList.Count > 0)
                {
                    // The first pool in the returned order is taken as the boot pool and is kept
                    // out of the name sort.
                    osc.Add(MakePoolItem(storageInfoList[0], true));

                    // make list of other pools
                    List<PoolItem> noBootPools = new List<PoolItem>();
                    for (int i = 1; i < storageInfoList.Count; i++)
                    {
                        noBootPools.Add(MakePoolItem(storageInfoList[i], false));
                    }

                    // lastly, sort the other pools by name and add them after the boot pool
                    osc.AddRange(noBootPools.OrderBy( i => i.Name ));
                }
                // Assigning through the setter raises the notices for the list and for both scroll
                // properties.
                PoolItems = osc;

                IsQuerying = false;
            }
        }

#endregion

        /// <summary>
        /// Copies the name, RAID level and health status from the pool info and builds the
        /// resiliency, virtual disk and drives-table view models from it. Only non-boot pools get a
        /// global spares table, so the boot pool leaves GlobalSparesTableInfo unset.
        /// </summary>
        private PoolItem MakePoolItem(StoragePoolInfo currentItem, bool isBootPool)
        {
            PoolItem item = new PoolItem();
            item.Name = currentItem.Name;
            item.StorageType = currentItem.RaidLevel;
            item.StorageStatus = currentItem.HealthStatus;
            item.IsBootPool = isBootPool;
            item.ResiliencyInfo = new ResiliencyInfoViewModel( currentItem);
            item.VirtualDiskInfo = new VirtualDiskViewModel( currentItem);
            item.DrivesTableInfo = new DrivesTableViewModel(currentItem);

            if (!isBootPool)
            {
                item.GlobalSparesTableInfo = new GlobalSparesTableViewModel();
            }

            return item;
        }

        /// <summary>
        /// Builds a virtual disk record from fixed sample values, with one partition holding two
        /// volumes that is added to the partitions list twice.
        /// </summary>
        private VirtualDiskInfo MakeTestVirtualDiskInfo()
        {
            VirtualDiskInfo info = new VirtualDiskInfo();
            info.Name = "";
            info.HealthStatus = VelteDor.VirtualDiskCimElement.HealthStatusEnum.Unknown;
            info.OperationalStatus = VelteDor.VirtualDiskCimElement.OperationalStatusEnum.OK;
            info.RaidLevel = "123";
            info.Size = 123456789;

            VolumeInfo driveInfo = new VolumeInfo();
            driveInfo.DriveLetter = 'Z';
            driveInfo.DriveType = VelteDor.VolumeCimElement.DriveTypeEnum.Fixed;
            driveInfo.FileSystem = "NTFS";
            driveInfo.FileSystemLabel = "BOOGY";
            driveInfo.HealthStatus = VelteDor.VolumeCimElement.HealthStatusEnum.Healthy;
            driveInfo.Size = 100200300;

            VolumeInfo driveInfo2 = new VolumeInfo();
            driveInfo2.DriveLetter = 'Z';
            driveInfo2.DriveType = VelteDor.VolumeCimElement.DriveTypeEnum.Fixed;
            driveInfo2.FileSystem = "NTFS";
            driveInfo2.FileSystemLabel = "BOOGY";
            driveInfo2.HealthStatus = VelteDor.VolumeCimElement.HealthStatusEnum.Unknown;
            driveInfo2.Size = 100200300;

            PartitionInfo partInfo = new PartitionInfo();
            partInfo.DriveLetter = 'Z';
            partInfo.DiskNumber = 20;
            partInfo.IsActive = true;
            partInfo.IsBoot = false;
            partInfo.IsHidden = false;
            partInfo.IsOffline = false;
            partInfo.IsReadOnly = false;
            partInfo.IsShadowCopy = false;
            partInfo.IsSystem = false;
            partInfo.OperationalStatus = VelteDor.PartitionCimElement.OperationalStatusEnum.Failed;
            partInfo.Size = 100200300;
            partInfo.Volumes = new List<VolumeInfo>();
            partInfo.Volumes.Add(driveInfo);
            partInfo.Volumes.Add(driveInfo2);

            info.Partitions = new List<PartitionInfo>();
            info.Partitions.Add(partInfo);
            info.Partitions.Add(partInfo);

            return info;
        }

        /// <summary>
        /// Builds a physical disk record from fixed sample values.
        /// </summary>
        private PhysicalDiskInfo MakePhysicalDiskInfo()
        {
            PhysicalDiskInfo diskInfo = new PhysicalDiskInfo();
            diskInfo.Category = VelteDor.PhysicalDiskCimElement.CategoryEnum.Unknown;
            diskInfo.HealthStatus = VelteDor.PhysicalDiskCimElement.HealthStatusEnum.Warning;
            diskInfo.Model = "QWERASDF1234";
            diskInfo.Name = "Jordan's Drive";
            diskInfo.OperatingStatus = VelteDor.PhysicalDiskCimElement.OperatingStatusEnum.Stopped;
            diskInfo.OperationalStatus = VelteDor.PhysicalDiskCimElement.OperationalStatusEnum.Degraded;
            diskInfo.SerialNumber = "d9d8f7s6djd8djk";
            diskInfo.Size = 1234567890;
            return diskInfo;

        }
        private void InfoChanged(object sender, BaseInfoChangeEventArgs e)
        {
            // The reload is queued on the application dispatcher rather than run in the handler,
            // so the bound collection changes on the dispatcher's thread; BeginInvoke returns
            // without waiting for it.
            SimpleDelegate callback = delegate() { this.ReloadItems(); };
                    
            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, callback);
        }
    }
}
