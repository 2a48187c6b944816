/*
 * Holds display data for the IPMI interface as bindable string properties. IPMIBaseItem adds
 * nothing to NetworkInfoBaseItem beyond a distinct type, and IPMIDetailsItem extends it with port,
 * MAC, subnet, VLAN, configuration and utilization text.
 */
namespace BSSDashboard
{
    public class IPMIBaseItem : NetworkInfoBaseItem
    {
        public IPMIBaseItem()
        {
        }
    }

    public class IPMIDetailsItem : IPMIBaseItem
    {
        /// <summary>
        /// All six fields start empty rather than null, so bound text shows blank until a setter
        /// runs.
        /// </summary>
        private string port = string.Empty;
        private string macAddress = string.Empty;
        private string subnet = string.Empty;
        private string vlan = string.Empty;
        private string configString = string.Empty;
        private string utilizationString = string.Empty;

        public IPMIDetailsItem()
        {
        }

        public string Port
        {
            get { return port; }

            // Each setter stores the value and raises the change with no equality check, so
            // assigning the same value or null still notifies bindings.
            set
            {
                port = value;
                this.OnPropertyChanged("Port");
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

        public string ConfigString
        {
            get { return configString; }

            set
            {
                configString = value;
                OnPropertyChanged("ConfigString");
            }
        }

        public string UtilizationString
        {
            get { return utilizationString; }

            set
            {
                utilizationString = value;
                OnPropertyChanged("UtilizationString");
            }
        }
    }
}
