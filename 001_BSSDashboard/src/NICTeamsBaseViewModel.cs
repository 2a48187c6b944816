/*
 * Keeps a bindable list of enabled NIC teams, rebuilt from the port list in App.NetworkInfo
 * whenever that source raises InfoChanged. The handler queues LoadItems on the application
 * dispatcher. LoadItems then builds one row per team port and swaps in a new collection, which
 * refreshes bindings to NICTeamItems and ContainsData.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VelteDor;
using VelteTec;

namespace BSSDashboard
{
    public class NICTeamsBaseViewModel : ViewModelBase
    {
        private ObservableCollection<NICTeamsBaseItem> items = new ObservableCollection<NICTeamsBaseItem>();

        public NICTeamsBaseViewModel()
        {
            // The list stays empty until the first InfoChanged, because the constructor never
            // calls LoadItems.
            App.NetworkInfo.InfoChanged += InfoChanged;
        }

        #region Properties

        public ObservableCollection<NICTeamsBaseItem> NICTeamItems
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged("NICTeamItems");
                // ContainsData is derived from the collection, so it must be re-announced whenever
                // the collection is replaced.
                OnPropertyChanged("ContainsData");
            }
        }

        public bool ContainsData
        {
            // A null or empty collection gives false.
            get { return NICTeamItems != null && NICTeamItems.Count > 0; }
        }
        #endregion

        private void LoadItems()
        {
            NICTeamItems.Clear();
            
            // Rows go into a fresh collection that is assigned once at the end, so listeners see
            // one replacement rather than one notification per Add.
            ObservableCollection<NICTeamsBaseItem> teams = new ObservableCollection<NICTeamsBaseItem>();
            List<NetworkPort> portList = App.NetworkInfo.GetNetworkPortList();
            foreach(NetworkPort port in portList)
            {
                // Only the port in the Team role represents the team; member ports are skipped.
                if(port.TeamRole == TeamRoleType.Team && port.State != StateType.Disabled)
                {
                    NetworkTeam team = port as NetworkTeam;
                    List<string> ipAddressList = port.EndPoints.Select(ne => ne.IPAddress).ToList();
                    NICTeamsBaseItem item = new NICTeamsBaseItem
                    {
                        Name = (team.TeamName),
                        Mode = (team.TeammingMode),
                        IpAddress = Network.MakeIPAddressString(ipAddressList),
                        LinkRate = (team.LinkRate),
                        TeamStatus = team.TeamStatus
                    };
                    teams.Add(item);
                }
            }
            NICTeamItems = teams;
        }

        private void InfoChanged(object sender, BaseInfoChangeEventArgs e)
        {
            SimpleDelegate del = delegate()
            {
                LoadItems();
            };
            // BeginInvoke queues LoadItems without waiting, so the bound collection is rebuilt on
            // the dispatcher's thread whichever thread raised the event.
            App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, del);
        }

    }
}
