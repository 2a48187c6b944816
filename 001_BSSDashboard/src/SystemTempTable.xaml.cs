/*
 * Supplies the system temperature table: every non-null sensor whose type is neither PowerSupply
 * nor Battery, sorted by the string SensorInfoNameToStringConverter.NameAsString gives for it.
 * Building the view model subscribes it to two App.HealthInfo change events, and each one queues
 * LoadItems on the application dispatcher to rebuild the list from a fresh GetSensorInfoList
 * result. IsQuerying is true until the first load completes, and its setter also refreshes
 * DataGridHeadersVisibility. SystemTempTable is the control whose XAML shows this data.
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
    public class SystemTempTableViewModel : ViewModelBase
    {
        private ObservableCollection<SensorInfo> systemTempTableInfo = new ObservableCollection<SensorInfo>();
        private bool isQuerying = true;

        public SystemTempTableViewModel()
        {
            App.HealthInfo.InfoChanged += InfoChanged;
            App.HealthInfo.SensorStatusChanged += StatusChanged;
        }

        /// <summary>
        /// Returns "None" while IsQuerying is true and "Column" after LoadItems has run.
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

        public ObservableCollection<SensorInfo> SystemTempTableInfo
        {
            get { return systemTempTableInfo; }
            set
            {
                systemTempTableInfo = value;
                OnPropertyChanged("SystemTempTableInfo");
            }
        }

        public void LoadItems()
        {
            SystemTempTableInfo.Clear();
            List<SensorInfo> sensorInfoList = App.HealthInfo.GetSensorInfoList();
            // Sorting uses the converted name string, not Name itself, so the order follows
            // NameAsString's output.
            List<SensorInfo> tempList = sensorInfoList.Where(sensor => IsTempSensor(sensor)).OrderBy(i => SensorInfoNameToStringConverter.NameAsString(i)).ToList();

            SystemTempTableInfo = new ObservableCollection<SensorInfo>(tempList);
            IsQuerying = false;
        }

        /// <summary>
        /// Anything not excluded counts, so every sensor type other than PowerSupply and Battery
        /// lands in this table.
        /// </summary>
        private bool IsTempSensor(SensorInfo sensor)
        {
            return sensor != null 
                && sensor.Type != ItemType.PowerSupply 
                && sensor.Type != ItemType.Battery;
        }

        private void InfoChanged(object sender, BaseInfoChangeEventArgs e)
        {
            SimpleDelegate del = () =>
            {
                LoadItems();

                App.Logger.Log(Logger.Destination.File, Logger.Severity.Information,
              "SystemTempTableViewModel.InfoChanged", "Event handler activated");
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
              "SystemTempTableViewModel.StatusChanged", "Event handler activated");
            };
            App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, del);
        }
    }

    public partial class SystemTempTable : UserControl
    {
        public SystemTempTable()
        {
            InitializeComponent();
        }
    }
}
