/*
 * Maintains the rows of the IP information panel and rebuilds them from App.NetworkInfo whenever
 * it raises InfoChanged. The handler queues LoadItems on the UI dispatcher. LoadItems reads the
 * port list and keeps only ports that are neither in a team nor disabled. For each kept port it
 * fills an IPInfoBaseItem with a label, a link rate and type, and the port's addresses joined into
 * one string. The finished collection then replaces IPInfoBaseItems in a single assignment, which
 * raises its change notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows;
using System.Collections.ObjectModel;

using VelteDor;
using VelteTec;
using WDUtilities;

namespace BSSDashboard
{
    public class IPInfoBaseViewModel : ViewModelBase
    {
        #region public members
        private ObservableCollection<IPInfoBaseItem> _IPInfoBaseItems = new ObservableCollection<IPInfoBaseItem>();
        public ObservableCollection<IPInfoBaseItem> IPInfoBaseItems
        {
            get
            {
                return _IPInfoBaseItems;
            }

            set
            {
                _IPInfoBaseItems = value;
                OnPropertyChanged("IPInfoBaseItems");
            }
        }

        public IPInfoBaseViewModel()
        {
            App.NetworkInfo.InfoChanged += InfoChanged;
        }
        #endregion

        private void LoadItems()
        {
            // clear the existing list
            IPInfoBaseItems.Clear();

            // get the available network port list for the local UI
            System.Collections.Generic.List<NetworkPort> networkPorts = App.NetworkInfo.GetNetworkPortList();

            ObservableCollection<IPInfoBaseItem> newitems = new ObservableCollection<IPInfoBaseItem>();
            IPInfoBaseItem item;
            List<string> ipaddrlist;
            foreach (NetworkPort port in networkPorts)
            {
                // Only ports outside a team and not in the Disabled state get a row. Team
                // members and disabled ports are skipped.
                if (port.TeamRole == TeamRoleType.None &&
                   port.State != StateType.Disabled)
                {
                    item = new IPInfoBaseItem();
                    // The IPMI port gets a fixed label and a null link rate. Its LinkType keeps
                    // the default Unknown.
                    if (String.Equals(port.Name,"IPMI")) 
                    {
                        item.Port = "IPMI";
                        item.LinkRate = null;
                    }
                    else
                    {
                        // Other ports get the localized text for ETH_PORT_txt, a space and the
                        // port number. For example, a lookup result of "Port" and port number 2
                        // give "Port 2".
                        item.Port = WDLocale.LocaleMgr.Instance.LookupString("ETH_PORT_txt") + " " + port.PortNumber.ToString();
                        
                        item.LinkRate = port.LinkRate;
                        item.LinkType = port.LinkStatus;
                    }

                    // Collects the IP address of every endpoint on the port, in endpoint order,
                    // for Network.MakeIPAddressString to turn into the single displayed string.
                    ipaddrlist = port.EndPoints.Select(ne => ne.IPAddress).ToList();
                    item.IpAddress = Network.MakeIPAddressString(ipaddrlist);

                    newitems.Add(item);
                }
            }

            IPInfoBaseItems = newitems;
        }

        private void InfoChanged(object sender, VelteTec.BaseInfoChangeEventArgs e)
        {
            SimpleDelegate myDelegate = delegate()
                                            {
                                                LoadItems();
                                            };
            App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, myDelegate);
        }

    }
}
