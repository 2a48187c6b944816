/*
 * Represents a checkable drive entry with a name and a unique id; only IsChecked raises a change
 * notification, while Name and UUId are plain auto-properties.
 */
using VelteTec;

namespace BSSDashboard
{
    public class PhysicalDriveItem : ModelBase
    {
        private bool isChecked;

        public PhysicalDriveItem()
        {
        }

        public PhysicalDriveItem(PhysicalDiskInfo diskInfo)
        {
        }

        public string Name { get; set; }
        public string UUId { get; set; }
        
        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; OnPropertyChanged("IsChecked"); }
        }
        private void clone(PhysicalDiskInfo diskInfo)
        {
            this.Name = diskInfo.Name;
            this.UUId = diskInfo.UniqueId;
        }
    }
}
