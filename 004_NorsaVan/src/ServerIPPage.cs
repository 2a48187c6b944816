/*
 * Display page that shows the host name on one line and cycles through this machine's IPv4
 * addresses on the next, one address per redraw. Addresses come from the network port list of a
 * NetworkInfo object, and DNS is used only when that object cannot be created. The host name comes
 * from ServerInfo, or from DNS when ServerInfo's name is empty or the object is unavailable.
 * Change events from either source rebuild the address list under the service's page lock and
 * redraw if the page is shown, and the OnRefresh override also redraws, advancing the rotation.
 * ipLock guards the list and the rotation index between these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WDSoftwareServicesLib;
using VelteTec;
using VelteDor;

using System.Net;

namespace NorsaVan
{
    public class ServerIPPage : AutoRefreshPage
    {
        public NetworkInfo _networkInfo;
        public ServerInfo _serverInfo;
        
        private volatile List<String> ips;
        private volatile int curIpIndex;
        private volatile object ipLock;
        private volatile string hostName = string.Empty;

        public ServerIPPage()
            : base("ServerIPPage", new string[0], 5)
        {
            ips = new List<string>();
            curIpIndex = 0;
            ipLock = new object();

            Anchored = true;
            Enabled = true;

            // Both sources are subscribed during construction, so change events can arrive before
            // the page is first displayed.
            GetNewNetworkInfo();
            GetNewServerInfo();
        }
         
        public void GetNewServerInfo()
        {
            try
            {
                // Stopping the previous instance before replacing it keeps two listeners from
                // raising InfoChanged for the same page.
                if (_serverInfo != null)
                {
                    _serverInfo.StopListening();
                }
                _serverInfo = new ServerInfo();
                _serverInfo.InfoChanged += ServerInfoChanged;
                _serverInfo.StartListening();
            }
            catch (Exception ex)
            {
                Log.Except(ex.Message);
                // On failure the field is left null. GetIp then retries creation and, if that
                // fails again, takes the host name from DNS.
                _serverInfo = null;
            }
        }
        public void GetNewNetworkInfo()
        {
            try
            {
                if (_networkInfo != null)
                {
                    _networkInfo.StopListening();
                }
                _networkInfo = new NetworkInfo();
                _networkInfo.InfoChanged += NetworkInfoChanged;
                _networkInfo.StartListening();
            }
            catch (Exception)
            {
                // A null field makes GetIp try again on its next call and, if it is still null,
                // fill the addresses from DNS instead.
                _networkInfo = null;
            }
        }
        
        private void NetworkInfoChanged(object sender, BaseInfoChangeEventArgs e)
        {
            UpdateIp();
        }


        private void ServerInfoChanged(object sender, BaseInfoChangeEventArgs e)
        {
            UpdateIp();
        }

        protected void UpdateIp()
        {
            // Lock order here is the page lock first, then ipLock inside GetIp and DisplayDefault.
            lock (NorsaVan.GetInstance().PageLock())
            {
                try
                {
                    GetIp();
                    if (Enabled && Displayed)
                        DisplayDefault();
                }
                catch (SystemException ex)
                {
                    Log.Except(ex.Message);
                    return;
                }
            }
        }

        protected bool isIPv4(string ip)
        {
            //since ipv4 address is of the format X.X.X.X, definitely it wont 
            //include any colon, and if ipv6, it should
            return ((!String.IsNullOrEmpty(ip)) && !ip.Contains(':'));
        }
        
        protected void GetIp()
        {
            try
            {
                lock (ipLock)
                {
                    if (_networkInfo == null)
                        GetNewNetworkInfo();

                    // populate with info from CIM layer
                    if (_networkInfo != null)
                    {
                        // The list is emptied before refilling, so addresses that went away drop
                        // out. DisplayDefault holds the same lock and never sees a half-built
                        // list.
                        ips.Clear();
                        List<NetworkPort> networkPortList = _networkInfo.GetNetworkPortList();
                        foreach (NetworkPort netPort in networkPortList)
                        {
                            // Only ports that are not disabled and whose link is up contribute
                            // addresses.
                            if (netPort.State != StateType.Disabled &&
                                netPort.LinkStatus == LinkStatusType.Up)
                            {
                                foreach (NetworkEndpoint netEnd in netPort.EndPoints)
                                {
                                    // add ipv4 address
                                    if (isIPv4(netEnd.IPAddress))
                                    {
                                        Log.Debug("GetIp: Using VelteDor added ip:{0}", netEnd.IPAddress);
                                        ips.Add(netEnd.IPAddress);
                                    }
                                }
                            }
                        }
                    }

                    if (_serverInfo == null)
                        GetNewServerInfo();

                    if (_serverInfo != null)
                    {
                        // An empty ServerInfo host name falls back to DNS without logging, unlike
                        // the branch below.
                        if (!string.IsNullOrEmpty(_serverInfo.HostName))
                            hostName = _serverInfo.HostName;
                        else
                            hostName = Dns.GetHostName();
                    }
                    else
                    {
                        hostName = Dns.GetHostName();
                        Log.Info("GetIp: Using Dns hostname:{0}", hostName);
                    }

                    // add additional ips
                    if (_networkInfo == null && !string.IsNullOrEmpty(hostName))
                    {
                        IPAddress[] addr = Dns.GetHostAddresses(hostName);
                        // concat the defaults only if there were no ips from networkinfo objects
                        if (addr != null)
                        {
                            foreach (IPAddress a in addr)
                            {
                                string ip = a.ToString();
                                // add ipv4 address
                                if (isIPv4(ip))
                                    ips.Add(ip);
                            }
                        }
                    }

                }
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
                return;
            }
        }

        public override void Dispose()
        {
            try
            {
                // Handlers are detached before disposal, so a late InfoChanged cannot call back
                // into a page that is being torn down.
                if (_serverInfo != null)
                {
                    _serverInfo.InfoChanged -= ServerInfoChanged;
                    _serverInfo.Dispose();
                    _serverInfo = null;
                }

                if (_networkInfo != null)
                {
                    _networkInfo.InfoChanged -= NetworkInfoChanged;
                    _networkInfo.Dispose();
                    _networkInfo = null;
                }
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }
        }


        public override void OnRefresh(Object o)
        {
            if (Enabled && Displayed)
                DisplayDefault();
        }

        protected override void DisplayDefault()
        {

            List<string> s = new List<string>();

            lock (ipLock)
            {
                // An empty list triggers a fresh lookup. Monitor locks are re-entrant, so GetIp
                // taking ipLock again on this thread does not block.
                if (ips.Count <= 0)
                {
                    GetIp();
                }

                s.Add(GetHostName());
                // The index wraps before it is read. With ips = [A, B], successive calls show A,
                // B, A, because the index goes 0, 1, then 2 resets to 0. If the list has shrunk,
                // an out-of-range index restarts at 0.
                if (curIpIndex >= ips.Count)
                {
                    curIpIndex = 0;
                }
                if (curIpIndex < ips.Count)
                {
                    s.Add(ips[curIpIndex]);
                }
                else
                {
                    // When there is no address, an empty second line is sent, so the display still
                    // gets two lines.
                    s.Add("");
                }

                curIpIndex++;
            }

            SendToController(s);
        }

        private string GetHostName()
        {
            return hostName;
        }
    }
}
