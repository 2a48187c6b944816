/*
 * Builds a drive table once from the disk list of the storage pool passed to the constructor, with
 * no later refresh. Drives that are not dedicated spares come first, ordered by Drive, followed by
 * the dedicated spares, also ordered by Drive.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using VelteDor;
using WDLocale;
using VelteTec;
using WDSoftwareServicesLib;
using WDUtilities;

namespace BSSDashboard
{
    public class DrivesTableViewModel : ViewModelBase
    {
        ObservableCollection<DriveItem> _Drives = new ObservableCollection<DriveItem>();

        public DrivesTableViewModel(StoragePoolInfo storagePoolInfo)
        {
            LoadItems(storagePoolInfo.PhysicalDiskList);
        }

        public ObservableCollection<DriveItem> DrivesTableInfo
        {
            set
            {
                _Drives = value;
                OnPropertyChanged("DrivesTableInfo");
            }
            get
            {
                return _Drives;
            }
        }

        private void LoadItems(List<PhysicalDiskInfo> disks)
        {
            DrivesTableInfo.Clear();
            // A null or empty list leaves the table cleared and the setter unused, so no
            // replacement collection is announced.
            if (disks != null && disks.Count > 0)
            {
                var data = from pdi in disks where pdi.DedicatedSpare == false select DriveItem.Create(pdi);
                var sortedData = from item in data orderby item.Drive select item;
                var spareData = from pdi in disks where pdi.DedicatedSpare == true select DriveItem.Create(pdi);
                var spareSortedData = from item in spareData orderby item.Drive select item;

                // The sorted non-spares are added before the sorted spares, so every dedicated
                // spare is listed after every other drive, whatever its Drive value.
                SortableObservableCollection<DriveItem> tableData = new SortableObservableCollection<DriveItem>();
                tableData.AddRange(sortedData);
                tableData.AddRange(spareSortedData);
                DrivesTableInfo = tableData;
            }
        }
    }
}
