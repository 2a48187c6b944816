/*
 * Tracks whether any network port is disabled and opens the network connections dialog on click.
 * The constructor subscribes to App.NetworkInfo.InfoChanged. Each change queues CheckPorts on the
 * UI dispatcher, which rescans the port list and updates the bound PortDisabled flag.
 */
using System.Collections.Generic;

namespace BSSDashboard
{
    public class NetworkInformationDashViewModel : ViewModelBase
    {
        protected System.Windows.Input.ICommand clickCommand;

        /// <summary>
        /// Starts false and stays false until the first InfoChanged event, since the constructor
        /// does not scan ports.
        /// </summary>
        private bool bPortDisabled;

        public NetworkInformationDashViewModel()
        {
            App.NetworkInfo.InfoChanged += InfoChanged;
        }

        private void CheckPorts()
        {
            bool portDisabled = false;

            List<VelteTec.NetworkPort> ports = App.NetworkInfo.GetNetworkPortList();

            // One disabled port is enough to set the flag; an empty list leaves it false.
            foreach (VelteTec.NetworkPort port in ports)
                if (port.State == VelteDor.StateType.Disabled)
                    portDisabled = true;

            PortDisabled = portDisabled;
        }

        public bool PortDisabled
        {
            get { return bPortDisabled; }
            set
            {
                bPortDisabled = value;
                OnPropertyChanged("PortDisabled");
            }
        }

        public System.Windows.Input.ICommand ClickCommand
        {
            get
            {
                if (clickCommand == null)
                {
                    clickCommand = new RelayCommand(
                        param => { lock (this) { this.ShowNetworkConnectivity(); } },
                        param => true
                        );
                }
                return clickCommand;
            }
        }

        #region "Event Handler"

        private void InfoChanged(object sender, VelteTec.BaseInfoChangeEventArgs e)
        {
            SimpleDelegate del = delegate()
            {
                CheckPorts();
            };

            // BeginInvoke returns at once, so the scan runs later on the UI thread rather than on
            // the thread that raised the event.
            App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, del);
        }

        #endregion

        private void ShowNetworkConnectivity()
        {
            NetworkConnectionsDialog dialog = new NetworkConnectionsDialog();
            dialog.ShowDialog();
        }
    }
}
