/*
 * Keeps a sorted list of the drives reported as not enabled, for a table that is shown only while
 * that list has entries. The constructor subscribes to the storage pool change event, and each
 * event queues LoadItems on the application dispatcher. LoadItems is public and can also be called
 * directly; nothing is loaded until one of these happens.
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
    public class DisabledDrivesTableViewModel : ViewModelBase
    {
        private ObservableCollection<DriveItem> disabledDrivesTableInfo = new ObservableCollection<DriveItem>();
        
        public DisabledDrivesTableViewModel()
        {
            App.StorageInfo.StoragePoolInfoChanged += InfoChanged;
        }

        public ObservableCollection<DriveItem> DisabledDrivesTableInfo
        {
            set
            {
                disabledDrivesTableInfo = value;
                OnPropertyChanged("DisabledDrivesTableInfo");
                OnPropertyChanged("IsDisabledDrivesTableVisible");
            }
            get
            {
                return this.disabledDrivesTableInfo;
            }
        }

        public bool IsDisabledDrivesTableVisible
        {
            get
            {
                // Computed from the current collection rather than stored, and announced again by
                // the DisabledDrivesTableInfo setter whenever a new collection is assigned.
                return DisabledDrivesTableInfo.Count > 0;
            }
        }

        public void LoadItems()
        {
            DisabledDrivesTableInfo.Clear();

            List<PhysicalDiskInfo> physicalDisks = App.StorageInfo.GetPhysicalDiskList();

            // The query is deferred, so DriveItem.Create runs once per disabled disk when the new
            // collection enumerates it.
            var disabledDrives = from pdi in physicalDisks where !pdi.IsEnabled select DriveItem.Create(pdi);
            var sortedDisabled = from item in disabledDrives orderby item.Drive select item;

            DisabledDrivesTableInfo = new ObservableCollection<DriveItem>(sortedDisabled);
        }

        private void InfoChanged(object sender, BaseInfoChangeEventArgs e)
        {
            SimpleDelegate del = () => { LoadItems(); };

            // BeginInvoke queues the reload without waiting, so the collection is rebuilt on the
            // dispatcher's thread instead of the thread that raised the event.
            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, del);
        }
    }
}
