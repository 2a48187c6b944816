/*
 * Reads a storage pool's RAID level, formatted capacity text, operational status and health status
 * once, at construction, and exposes them as read-only values for display.
 */
using VelteDor;
using WDLocale;
using VelteTec;

namespace BSSDashboard
{
    public class ResiliencyInfoViewModel : ViewModelBase
    {
        private string type = string.Empty;
        private string capacity = string.Empty;
        /// <summary>
        /// These defaults remain when no pool is supplied: empty type and capacity, operational
        /// status OK, and the enum's default value for health status.
        /// </summary>
        private StoragePoolCimElement.OperationalStatusEnum operationalStatus = StoragePoolCimElement.OperationalStatusEnum.OK;
        private StoragePoolCimElement.HealthStatusEnum healthStatus;

        public ResiliencyInfoViewModel(StoragePoolInfo storagePoolInfo)
        {
            if (null != storagePoolInfo)
            {
                SetProperties(storagePoolInfo);
            }
        }

        public string Type
        {
            get
            {
                return type;
            }
        }

        public string Capacity
        {
            get
            {
                return capacity;
            }
        }

        public StoragePoolCimElement.OperationalStatusEnum OperationalStatus
        {
            get
            {
                return operationalStatus;
            }
        }

        public StoragePoolCimElement.HealthStatusEnum HealthStatus
        {
            get
            {
                return healthStatus;
            }
        }

        private void SetProperties(StoragePoolInfo storagePoolInfo)
        {
            // A null RaidLevel becomes an empty string, so Type never returns null.
            type = string.IsNullOrEmpty(storagePoolInfo.RaidLevel) ? string.Empty : storagePoolInfo.RaidLevel;
            string sizeOfStorageCap = CommonCode.FormatStorageCapacity_TiB((long)storagePoolInfo.Size);
            // The capacity text is the localized label, one space, then the size formatted in TiB.
            // It is built once here, so it keeps the language that was in effect at construction.
            capacity = LocaleMgr.Instance.LookupString("TOTAL_POOL_CAPACITY_txt") + " " + sizeOfStorageCap;
            
            operationalStatus = storagePoolInfo.OperationalStatus;
            healthStatus = storagePoolInfo.HealthStatus;
        }
    }
}
