/*
 * Groups the view models shown for one storage pool: its name, storage type, health, resiliency,
 * virtual disks, drives and global spares. Only IsBootPool raises a change notification; the other
 * properties are plain auto-properties that raise none.
 */
using VelteDor;
using WDLocale;
using VelteTec;
using WDUtilities;

namespace BSSDashboard
{
    public class PoolItem : ViewModelBase
    {
        #region ViewModelProperties
        public string Name { get; set; }
        public string StorageType { get; set; }
        public StoragePoolCimElement.HealthStatusEnum StorageStatus { get; set; }
        public ResiliencyInfoViewModel ResiliencyInfo { get; set; }
        public VirtualDiskViewModel VirtualDiskInfo { get; set; }
        public DrivesTableViewModel DrivesTableInfo { get; set; }
        public GlobalSparesTableViewModel GlobalSparesTableInfo { get; set; }
        private bool isBootPool;
        public bool IsBootPool
        {
            get { return isBootPool; }
            set { isBootPool = value; OnPropertyChanged("IsBootPool"); }
        } 
        #endregion
    }
}
