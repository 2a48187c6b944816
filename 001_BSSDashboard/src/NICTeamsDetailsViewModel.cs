/*
 * Builds and keeps the list of NIC team rows shown in the details table. The constructor
 * subscribes to App.NetworkInfo change events and then loads once, and every later change event
 * queues a full reload on the application dispatcher. Each reload filters the network port list
 * down to team ports that are not disabled and turns each one into a NICTeamsDetailsItem. It then
 * swaps in a new collection, whose setter also announces HasTeam. A table-level command opens the
 * Network Connections applet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;

namespace BSSDashboard
{
    public class NICTeamsDetailsViewModel : ViewModelBase
    {
        private ObservableCollection<NICTeamsDetailsItem> _NICTeamsDetailsItems = new ObservableCollection<NICTeamsDetailsItem>();

        #region Constructor
        public NICTeamsDetailsViewModel()
        {
            App.NetworkInfo.InfoChanged += new EventHandler<VelteTec.BaseInfoChangeEventArgs>(this.InfoChanged);

            // This auto-property raises no change notification, so a view only sees values set
            // before it binds, like this one.
            TableConfigLinkVisibility = true;

            this.LoadItems();
        }
        #endregion

        #region Public Properties
        public bool TableConfigLinkVisibility
        {
            get;
            set;
        }

        public ObservableCollection<NICTeamsDetailsItem> NICTeamsDetailsItems
        {
            get { return _NICTeamsDetailsItems; }

            set
            {
                _NICTeamsDetailsItems = value;
                OnPropertyChanged("NICTeamsDetailsItems");
                // HasTeam has no field of its own, and this setter is its only change
                // notification, so items added directly to the collection do not refresh views
                // bound to HasTeam.
                OnPropertyChanged("HasTeam");
            }
        }
        #endregion

        #region Computed Properties
        public bool HasTeam
        {
            get
            {
                return NICTeamsDetailsItems != null && NICTeamsDetailsItems.Count > 0;
            }
        }
        #endregion

        #region Private / Helper Methods
        private void LoadItems()
        {
            // Empties the collection that views are currently bound to before the new one replaces
            // it.
            NICTeamsDetailsItems.Clear();

            ObservableCollection<NICTeamsDetailsItem> itms = new ObservableCollection<NICTeamsDetailsItem>();

            List<VelteTec.NetworkPort> nports = App.NetworkInfo.GetNetworkPortList();
            foreach (VelteTec.NetworkPort i in nports)
            {
                // Keeps only ports whose role is Team and whose state is anything but Disabled.
                // For example, a disabled team or a port with any other role is skipped.
                if ((i.TeamRole == VelteDor.TeamRoleType.Team) && (i.State != VelteDor.StateType.Disabled))
                {
                    //At this moment, we are only interested in only NICTeams that are master
                    VelteTec.NetworkTeam nteam = i as VelteTec.NetworkTeam;

                    // Both lists hold one entry per endpoint, in endpoint order, so a team with
                    // two endpoints gives two IP strings and two subnet strings to the formatting
                    // helpers.
                    List<String> ips = new List<string>(i.EndPoints.Select(ne => ne.IPAddress));
                    List<String> subnets = new List<string>(i.EndPoints.Select(ep => ep.Subnet.ToString()));

                    NICTeamsDetailsItem item = new NICTeamsDetailsItem
                    {
                        Name = nteam.TeamName,
                        Mode = nteam.TeammingMode,
                        IpAddress = Network.MakeDetailedIPAddressString(ips),
                        Subnet = Network.MakeDetailedSubnetMaskString(subnets),
                        Vlan = nteam.VLAN.ToString(),
                        LinkRate = nteam.LinkRate,
                        TeamStatus = nteam.TeamStatus,

                        ConfigLinkVisibility = true,
                        UtilizationLinkVisibility = true
                    };
                    itms.Add(item);
                }
            }

            // Assigning through the setter raises both the NICTeamsDetailsItems and HasTeam
            // notifications, and an empty list makes HasTeam false.
            NICTeamsDetailsItems = itms;
        }
        #endregion

        #region Handle the events from leveled down
        private void InfoChanged(object sender, VelteTec.BaseInfoChangeEventArgs e)
        {
            SimpleDelegate d = delegate() { this.LoadItems(); };
            // BeginInvoke queues the reload and returns at once, so LoadItems runs on the
            // dispatcher's thread after this handler has finished.
            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d);
        }
        #endregion

        #region Handling click events
        private System.Windows.Input.ICommand commandTableConfigClick;
        public System.Windows.Input.ICommand CommandTableConfigClick
        {
            get
            {
                if (commandTableConfigClick == null)
                    commandTableConfigClick = new RelayCommand((param) => { lock (this) { this.OnTableConfigLinkClick(); } }, (param) => true);
                return commandTableConfigClick;
            }
        }

        private void OnTableConfigLinkClick()
        {
            ProcessStartInfo procInfo = new ProcessStartInfo { FileName = "control.exe", Arguments = "ncpa.cpl" };
            App.LaunchProcess(procInfo);

            //Log the event
            App.Logger.Log(Logger.Destination.File, Logger.Severity.Information, "NICTeamsDetailsViewModel.OnTableConfigClick", "Table config link clicked");
        }
        #endregion
    }
}
