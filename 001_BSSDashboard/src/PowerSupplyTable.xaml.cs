/*
 * Supplies the power-supply table with the sensors of type PowerSupply, sorted by name. Building
 * the view model subscribes it to two change events of App.HealthInfo, and either event queues
 * LoadItems on the application dispatcher, which rebuilds the list from a fresh GetSensorInfoList
 * result. IsQuerying starts true and drops to false after the first load, which also switches the
 * grid's header setting. PowerSupplyTable is the control whose XAML presents this data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VelteTec;
using WDSystemConfig;

namespace BSSDashboard
{
    public class PowerSupplyTableViewModel : ViewModelBase
    {
        private ObservableCollection<SensorInfo> _PowerSupplyTableInfo = new ObservableCollection<SensorInfo>();
        private bool isQuerying = true;

        public PowerSupplyTableViewModel()
        {
            App.HealthInfo.InfoChanged += InfoChanged;
            App.HealthInfo.SensorStatusChanged += StatusChanged;
        }

        /// <summary>
        /// Gives "None" until the first LoadItems finishes and "Column" afterwards; the IsQuerying
        /// setter raises the change notice for this property too.
        /// </summary>
        public string DataGridHeadersVisibility
        {
            get
            {
                if (!IsQuerying)
                    return "Column";
                else
                    return "None";
            }
        }

        public bool IsQuerying
        {
            get { return isQuerying; }
            set
            {
                isQuerying = value;
                OnPropertyChanged("IsQuerying");
                OnPropertyChanged("DataGridHeadersVisibility");
            }
        }

        public ObservableCollection<SensorInfo> PowerSupplyTableInfo
        {
            get { return _PowerSupplyTableInfo; }
            set
            {
                _PowerSupplyTableInfo = value;
                OnPropertyChanged("PowerSupplyTableInfo");
            }
        }

        public void LoadItems()
        {
            // Empties the collection currently bound, before the property is replaced below with a
            // new one built from the filtered list.
            PowerSupplyTableInfo.Clear();
            List<SensorInfo> sensorInfoList = App.HealthInfo.GetSensorInfoList();

            // Null entries are dropped by IsPowerSupplySensor before the sort, so OrderBy never
            // reads Name from a null.
            List<SensorInfo> tempList = sensorInfoList.Where(sensor => IsPowerSupplySensor(sensor)).OrderBy(i => i.Name).ToList();

            PowerSupplyTableInfo = new ObservableCollection<SensorInfo>(tempList);
            IsQuerying = false;
        }

        private bool IsPowerSupplySensor(SensorInfo sensor)
        {
            return sensor != null && sensor.Type == ItemType.PowerSupply;
        }

        private void InfoChanged(object sender, BaseInfoChangeEventArgs e)
        {
            SimpleDelegate del = () =>
            {
                LoadItems();

                App.Logger.Log(Logger.Destination.File, Logger.Severity.Information,
              "PowerSupplyTableViewModel.InfoChanged", "Event handler activated");
            };
            // BeginInvoke returns at once and runs the reload later on the dispatcher's thread,
            // where the bound collection is changed.
            App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, del);
        }

        private void StatusChanged(object sender, WDEnclosure.StatusChangeEventArg e)
        {
            SimpleDelegate del = () =>
            {
                LoadItems();

                App.Logger.Log(Logger.Destination.File, Logger.Severity.Information,
              "PowerSupplyTableViewModel.StatusChanged", "Event handler activated");
            };
            App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, del);
        }
    }

    public partial class PowerSupplyTable : UserControl
    {
        public PowerSupplyTable()
        {
            InitializeComponent();
        }
    }
}
