/*
 * Row model for one NIC team in the details table. It adds subnet, VLAN, MAC address and
 * link-visibility values to the fields it inherits, plus two click commands. Each setter stores
 * the value and then raises a change notification under the property's own name, so bound views
 * refresh. Each command is created on first read. When run, it opens a Windows tool through
 * App.LaunchProcess and then writes an information entry to the file log.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace BSSDashboard
{
    public class NICTeamsDetailsItem : NICTeamsBaseItem
    {
        #region Private Data
        private String subnet = String.Empty;
        private String vlan = String.Empty;
        private bool configLinkVisibility;
        private bool utilizationLinkVisibility;
        private String configString = String.Empty;
        private String utilizationString = String.Empty;
        private String macAddress = String.Empty;

        /// <summary>
        /// Created lazily by the command getters below and then reused, so each item returns the
        /// same command object on every read.
        /// </summary>
        private System.Windows.Input.ICommand commandConfigClick;
        private System.Windows.Input.ICommand commandUtilizationClick;
        #endregion

        #region Public Properties
        public String Subnet
        {
            get { return subnet; }

            set
            {
                subnet = value;
                OnPropertyChanged("Subnet");
            }
        }

        public String Vlan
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

        public String MACAddress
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
                // The command runs its click handler while holding this item's lock, and its
                // can-execute test always returns true, so the link is always enabled.
                if (commandConfigClick == null)
                    commandConfigClick = new RelayCommand((param) => { lock (this) { this.OnConfigLinkClick(); } }, (param) => true);
                return commandConfigClick;
            }
        }

        public System.Windows.Input.ICommand CommandUtilizationClick
        {
            get
            {
                if (commandUtilizationClick == null)
                    commandUtilizationClick = new RelayCommand((param) => { lock (this) { this.OnUtilizationLinkClick(); } }, (param) => true);
                return commandUtilizationClick;
            }
        }
        #endregion

        #region Handle click events
        private void OnConfigLinkClick()
        {
            // control.exe with the ncpa.cpl argument opens the Network Connections applet.
            ProcessStartInfo p = new ProcessStartInfo { FileName = "control.exe", Arguments = "ncpa.cpl" };
            // Logging comes after the launch call, so the entry is written only once
            // App.LaunchProcess returns. Its source is built by reflection from the type and
            // method name, for example NICTeamsDetailsItem.OnConfigLinkClick.
            App.LaunchProcess(p);

            //Log the event
            App.Logger.Log(Logger.Destination.File, Logger.Severity.Information, MethodInfo.GetCurrentMethod().ReflectedType.Name + "." +
                MethodInfo.GetCurrentMethod().Name, "Network Connections control panel applet launched");
        }

        private void OnUtilizationLinkClick()
        {
            // perfmon.exe with the /res argument opens Resource Monitor rather than the
            // Performance Monitor console.
            ProcessStartInfo p = new ProcessStartInfo { FileName = "perfmon.exe", Arguments = "/res" };
            App.LaunchProcess(p);

            //Log the event
            App.Logger.Log(Logger.Destination.File, Logger.Severity.Information, MethodInfo.GetCurrentMethod().ReflectedType.Name + "." +
                MethodInfo.GetCurrentMethod().Name, "Resource Monitor launched");
        }
        #endregion
    }
}
