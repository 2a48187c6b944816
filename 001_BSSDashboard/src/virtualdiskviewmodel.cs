/*
 * Builds one VirtualDiskItem for each entry of a storage pool's virtual disk list, in list order,
 * and exposes them as an observable collection. Replacing the whole collection raises a change
 * notification; adds and removes are reported by the collection itself.
 */
using System.Collections.ObjectModel;

using VelteDor;
using WDLocale;
using VelteTec;
using WDUtilities;

namespace BSSDashboard
{
    public class VirtualDiskViewModel : ViewModelBase
    {
        private ObservableCollection<VirtualDiskItem> _VirtualDiskItems = new ObservableCollection<VirtualDiskItem>();

        public VirtualDiskViewModel(StoragePoolInfo storagePoolInfo)
        {
            foreach (VirtualDiskInfo vdi in storagePoolInfo.VirtualDiskList)
            {
                _VirtualDiskItems.Add(new VirtualDiskItem(vdi));
            }
        }

        public ObservableCollection<VirtualDiskItem> VirtualDiskItems
        {
            get { return _VirtualDiskItems; }
            set
            {
                _VirtualDiskItems = value;
                OnPropertyChanged("VirtualDiskItems");
            }
        }

    }
}
