/*
 * Lists the enabled network ports that are not in a team for the IP details view, and offers links
 * to system tools. IPInfoDetailsViewModel builds one IPInfoDetailsItem per qualifying port in
 * LoadItems. It does this at construction and again, through the UI dispatcher, whenever
 * App.NetworkInfo raises InfoChanged. Each item carries per-port text and its own commands that
 * open the Network Connections applet or Resource Monitor. The view model adds commands for
 * Performance Monitor and for enabling ports.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for IPInfoDetails.xaml
    /// </summary>
    public partial class IPInfoDetails : UserControl
    {
        public IPInfoDetails()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// One row of the details list: subnet, VLAN and MAC text on top of the address and link fields
    /// from IPInfoBaseItem, plus two launch commands.
    /// </summary>
    public class IPInfoDetailsItem : IPInfoBaseItem
    {
        private string subnet = string.Empty;
        private string vlan = string.Empty;
        private string macAddress = string.Empty;

        /// <summary>
        /// Both links start visible; nothing in this class hides them, so only outside code can set
        /// them false.
        /// </summary>
        private bool configLinkVisibility = true;   
        private bool utilizationLinkVisibility = true;

        private System.Windows.Input.ICommand commandConfigClick;
        private System.Windows.Input.ICommand commandUtilizationClick;

        public IPInfoDetailsItem()
        {}

        public string Subnet
        {
            get { return subnet; }
            set
            {
                subnet = value;
                OnPropertyChanged("Subnet");
            }
        }

        public string Vlan
        {
            get { return vlan; }
            set
            {
                vlan = value;
                OnPropertyChanged("Vlan");
            }
        }

        public bool ConfigLinkVisibility
        {
            get { return configLinkVisibility; }
            set
            {
                configLinkVisibility = value;
                OnPropertyChanged("ConfigLinkVisibility");
            }
        }

        public bool UtilizationLinkVisibility
        {
            get { return utilizationLinkVisibility; }
            set
            {
                utilizationLinkVisibility = value;
                OnPropertyChanged("UtilizationLinkVisibility");
            }
        }

        public string MACAddress
        {
            get { return macAddress; }
            set
            {
                macAddress = value;
                OnPropertyChanged("MACAddress");
            }
        }

        public System.Windows.Input.ICommand CommandConfigClick
        {
            get
            {
                // Created on first read and reused; the lock makes calls on the same item run one
                // at a time.
                if (commandConfigClick == null)
                {
                    commandConfigClick = new RelayCommand(
                        param => { lock (this) { this.OnConfigLinkClick(); } },
                        param => true
                        );
                }
                return commandConfigClick;
            }
        }

        public System.Windows.Input.ICommand CommandUtilizationClick
        {
            get
            {
                if (commandUtilizationClick == null)
                {
                    commandUtilizationClick = new RelayCommand(
                        param => { lock (this) { this.OnUtilizationLinkClick(); } },
                        param => true
                        );
                }
                return commandUtilizationClick;
            }
        }

        /// <summary>
        /// Opens the applet through App.LaunchProcess, then records an information entry in the
        /// file log.
        /// </summary>
        private void OnConfigLinkClick()
        {
            System.Diagnostics.ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo();
            procStartInfo.FileName = "control.exe";
            procStartInfo.Arguments = "ncpa.cpl"; //Network Connections control panel

            App.LaunchProcess(procStartInfo);

            App.Logger.Log(Logger.Destination.File, Logger.Severity.Information, "IPInfoDetailsItem.OnConfigLinkClick", "Network Connections control panel applet launched", null, 0);
        }

        /// <summary>
        /// Starts perfmon.exe with /res, which opens Resource Monitor as the log text states, and
        /// logs the same way as the config link.
        /// </summary>
        private void OnUtilizationLinkClick()
        {
            System.Diagnostics.ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo();
            procStartInfo.FileName = "perfmon.exe";
            procStartInfo.Arguments = "/res";
            App.LaunchProcess(procStartInfo);

            App.Logger.Log(Logger.Destination.File, Logger.Severity.Information, "IPInfoDetailsItem.OnUtilizationLinkClick", "Resource Monitor launched", null, 0);
        }
    }

    public class IPInfoDetailsViewModel : ViewModelBase
    {
        private System.Windows.Input.ICommand commandPerfmonClick;
        private System.Windows.Input.ICommand commandEnablePortsClick;

        public IPInfoDetailsViewModel()
        {
            // Subscribed before the initial load below, so any change from this point on queues a
            // further reload.
            App.NetworkInfo.InfoChanged += InfoChanged;

            // These are plain auto-properties, so they are set here before any binding reads them;
            // later changes would raise no notification.
            this.PerfmonLinkVisibility = true;
            this.EnablePortsLinkVisibility = true;

            LoadItems();            
        }

        public bool PerfmonLinkVisibility
        {
            get;
            set;
        }

        public bool EnablePortsLinkVisibility
        {
            get;
            set;
        }

        private System.Collections.ObjectModel.ObservableCollection<IPInfoDetailsItem> _IPInfoDetailsItems = new System.Collections.ObjectModel.ObservableCollection<IPInfoDetailsItem>();
        public System.Collections.ObjectModel.ObservableCollection<IPInfoDetailsItem> IPInfoDetailsItems 
        {
            get
            {
                return _IPInfoDetailsItems;
            }
            set
            {
                _IPInfoDetailsItems = value;
                OnPropertyChanged("IPInfoDetailsItems");
            }
        }

        private void LoadItems()
        {
            // Clears the same collection instance in place, so a bound list empties and refills
            // rather than being replaced.
            this.IPInfoDetailsItems.Clear();

            List<VelteTec.NetworkPort> ports = App.NetworkInfo.GetNetworkPortList();

            foreach (VelteTec.NetworkPort port in ports)
            {
                // Ports that belong to a team in any role get no row, and neither do disabled
                // ports; for example, an enabled team member whose role is not None is skipped.
                if ((port.TeamRole != VelteDor.TeamRoleType.None) || (port.State == VelteDor.StateType.Disabled))
                    continue;

                IPInfoDetailsItem item = new IPInfoDetailsItem();

                // Exact, case-sensitive match on the name; a port called "ipmi" would take the
                // Ethernet branch.
                if (string.Equals(port.Name, "IPMI"))
                {
                    item.Port = "IPMI";
                    item.LinkRate = null; // prevent default display "Not Found"

                    // no stats for IPMI
                }
                else
                {
                    // The label is the localized ETH_PORT_txt string, a space and the port number,
                    // so port 2 reads as that text followed by " 2".
                    item.Port = WDLocale.LocaleMgr.Instance.LookupString("ETH_PORT_txt", null) + " " + port.PortNumber.ToString();
                    item.MACAddress = port.MACAddress;

                    // One subnet string per endpoint, combined by
                    // Network.MakeDetailedSubnetMaskString.
                    List<string> Subnets = port.EndPoints.Select(ep => ep.Subnet.ToString()).ToList();
                    item.Subnet = Network.MakeDetailedSubnetMaskString(Subnets);

                    item.Vlan = port.VLAN.ToString();
                    item.LinkRate = port.LinkRate;
                    item.LinkType = port.LinkStatus;
                }

                // Addresses are filled for every row, IPMI included, one per endpoint in endpoint
                // order.
                var ipAddress = port.EndPoints.Select(ne => ne.IPAddress).ToList();

                item.IpAddress = Network.MakeDetailedIPAddressString(ipAddress);

                _IPInfoDetailsItems.Add(item);
            }

            // Assigns the already-filled collection back to itself so that the setter raises the
            // IPInfoDetailsItems change.
            this.IPInfoDetailsItems = _IPInfoDetailsItems;
        }

        /// <summary>
        /// Lazily created like the other commands in this file; it runs OnPerfmonLinkClick under a
        /// lock on the view model.
        /// </summary>
        public System.Windows.Input.ICommand CommandPerfmonClick
        {
            get
            {
                if (commandPerfmonClick == null)
                {
                    commandPerfmonClick = new RelayCommand(
                        param => { lock (this) { this.OnPerfmonLinkClick(); } },
                        param => true
                        );
                }
                return commandPerfmonClick;
            }
        }

        public System.Windows.Input.ICommand CommandEnablePortsClick
        {
            get
            {
                if (commandEnablePortsClick == null)
                {
                    commandEnablePortsClick = new RelayCommand(
                        param => { lock (this) { this.OnEnablePortsLinkClick(); } },
                        param => true
                        );
                }
                return commandEnablePortsClick;
            }
        }

        #region "Event Handler"

        /// <summary>
        /// The reload, which clears and refills the collection, is queued with BeginInvoke so it
        /// runs on the UI thread, not on the thread that raised the event.
        /// </summary>
        private void InfoChanged(object sender, VelteTec.BaseInfoChangeEventArgs e)
        {
            SimpleDelegate del = delegate()
            {
                LoadItems();
            };

            App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, del);
        }

        #endregion

        /// <summary>
        /// Opens the same Network Connections applet as an item's config link, logged under this
        /// view model's source name.
        /// </summary>
        private void OnEnablePortsLinkClick()
        {
            System.Diagnostics.ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo();
            procStartInfo.FileName = "control.exe";
            procStartInfo.Arguments = "ncpa.cpl"; //Network Connections control panel

            App.LaunchProcess(procStartInfo);

            App.Logger.Log(Logger.Destination.File, Logger.Severity.Information, "IPInfoDetailsviewModel.OnEnablePortsLinkClick", "Network connections control panel applet launched", null, 0);
        }

        private void OnPerfmonLinkClick()
        {
            // Passes only the file name, with no arguments, and unlike the other links writes no
            // log entry.
            App.LaunchProcess("perfmon.exe");
        }

    }
}
