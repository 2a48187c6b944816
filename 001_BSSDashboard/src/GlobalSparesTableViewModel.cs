/*
 * Loads the global spare drives once, when the object is constructed, sorted by Drive. It also
 * exposes a stored visibility flag for their table.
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
    public class GlobalSparesTableViewModel : ViewModelBase
    {
        ObservableCollection<DriveItem> _GlobalSpares = new ObservableCollection<DriveItem>();
        /// <summary>
        /// Starts true and is recomputed after loading, so the table stays shown only while at
        /// least one global spare exists.
        /// </summary>
        bool _IsGlobalSparesVisible = true;

        public GlobalSparesTableViewModel()
        {
            LoadItems();
        }

        public bool IsGlobalSparesVisible
        {
            get
            {
                return _IsGlobalSparesVisible;
            }
            set
            {
                _IsGlobalSparesVisible = value;
                OnPropertyChanged("IsGlobalSparesVisible");
            }
        }

        public ObservableCollection<DriveItem> GlobalSpares
        {
            set
            {
                _GlobalSpares = value;
                OnPropertyChanged("GlobalSpares");
            }
            get
            {
                return _GlobalSpares;
            }
        }

        private void LoadItems()
        {
            GlobalSpares.Clear();

            List<PhysicalDiskInfo> physicalDisks = App.StorageInfo.GetPhysicalDiskList();
            // DriveItem.Create runs for each matching disk when the collection constructor below
            // enumerates the query.
            var globalSpares = from pdi in physicalDisks where pdi.GlobalSpare select DriveItem.Create(pdi);
            var sortedSpares = from item in globalSpares orderby item.Drive select item;

            GlobalSpares = new ObservableCollection<DriveItem>(sortedSpares);
            // The flag is stored rather than computed, so it must be set after the collection is
            // replaced. With zero global spares it becomes false and the table hides.
            IsGlobalSparesVisible = GlobalSpares.Count > 0;
        }
    }
}
