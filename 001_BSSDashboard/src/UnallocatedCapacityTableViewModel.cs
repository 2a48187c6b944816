/*
 * Keeps a sorted list of enabled drives flagged as unallocated, for a table that is shown only
 * while that list has entries. LoadItems runs only from the storage pool change handler, which
 * queues it on the application dispatcher. The table therefore stays empty until the first change
 * event arrives.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Threading;

using VelteDor;
using WDLocale;
using VelteTec;
using WDSoftwareServicesLib;
using WDUtilities;

namespace BSSDashboard
{
    public class UnallocatedCapacityTableViewModel : ViewModelBase
    {
        private ObservableCollection<DriveItem> unallocatedTableInfo = new ObservableCollection<DriveItem>();
        
        public UnallocatedCapacityTableViewModel()
        {
            App.StorageInfo.StoragePoolInfoChanged += InfoChanged;
        }

        public ObservableCollection<DriveItem> UnallocatedTableInfo
        {
            set
            {
                unallocatedTableInfo = value;
                OnPropertyChanged("UnallocatedTableInfo");
                OnPropertyChanged("IsUnallocatedCapacityTableVisible");
            }
            get
            {
                return unallocatedTableInfo;
            }
        }

        public bool IsUnallocatedCapacityTableVisible
        {
            get
            {
                // Derived from the collection rather than stored, and announced again by the
                // UnallocatedTableInfo setter whenever a new collection is assigned.
                return UnallocatedTableInfo.Count > 0;
            }
        }

        private void LoadItems()
        {
            UnallocatedTableInfo.Clear();

            List<PhysicalDiskInfo> physicalDisks = App.StorageInfo.GetPhysicalDiskList();

            // Requiring IsEnabled keeps disabled drives out even when they are unallocated. The
            // disabled drives table selects exactly those disks instead.
            var unallocated = from pdi in physicalDisks where pdi.Unallocated && pdi.IsEnabled select DriveItem.Create(pdi);
            var sortedUnallocated = from item in unallocated orderby item.Drive select item;

            UnallocatedTableInfo = new ObservableCollection<DriveItem>(sortedUnallocated);
        }

        private void InfoChanged(object sender, BaseInfoChangeEventArgs e)
        {
            SimpleDelegate del = () => { LoadItems(); };
            // BeginInvoke returns at once, and the rebuild runs later on the dispatcher's thread,
            // where the bound collection is replaced.
            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, del);
        }
    }
}
