/*
 * Keeps a list of network ports built from WMI/CIM data and rebuilds it on Load or on a change
 * notification. LoadNetworkProperties refreshes the CIM collections. AddAdapters then turns each
 * CIM network port into a NetworkPort or NetworkTeam, places profiled hardware ports after the
 * rest in port-number order, and links team members to their teams. StartListening creates a
 * NetworkInfoListener whose events call RaiseInfoChanged, which reloads the list before notifying
 * subscribers. Readers get cloned snapshots from GetNetworkPortList, taken under the lock the
 * rebuild holds, and the IPMI helpers parse fixed offsets of raw RequestResponse replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using VelteDor;
using WDSoftwareServicesLib;
using WDSystemConfig;

namespace VelteTec
{
    public class NetworkInfo : BaseInfo
    {
        /// <summary>
        /// A new list is assigned on every AddAdapters run, and it is read or written only while
        /// NetworkPortListLock is held, so no reader iterates a half-built list.
        /// </summary>
        private List<NetworkPort> NetworkPorts = new List<NetworkPort>();
        /// <summary>
        /// Locking on this fixed object keeps working even though AddAdapters swaps the list
        /// instance; a lock taken on NetworkPorts itself would be on a different object after each
        /// rebuild.
        /// </summary>
        private object NetworkPortListLock = new object();

        /// <summary>
        /// Holds at most one listener; volatile so each read sees the latest assignment made by
        /// StartListening or StopListening on any thread.
        /// </summary>
        private volatile NetworkInfoListener _workerThread = null;
        

		#region Public Methods
		
		/// <summary>
		/// Delegates to the three-argument constructor with the default computer and credential
		/// values inherited from BaseInfo.
		/// </summary>
		public NetworkInfo() : this(_defaultComputer, _defaultUsername, _defaultPassword) { }

        public NetworkInfo(string remoteComputer, string username, string password)
            : base(remoteComputer, username, password)
        {
        }

        public void StartListening()
        {
            try
            {
                // Stopping first means a repeated call replaces the running listener instead of
                // leaving it active, so only one listener feeds RaiseInfoChanged at a time.
                StopListening();

                _workerThread = new NetworkInfoListener(this);
                _workerThread.Start();
            }
            catch (SystemException e)
            {
                // Only SystemException-derived failures are logged here; any other exception
                // reaches the caller.
                Log.Except ( e.Message);
            }
        }

        public void StopListening()
        {
            if (_workerThread != null)
            {
                // Stop runs while the listener is still referenced, and the field is cleared
                // afterwards; a second StopListening call finds null and does nothing.
                _workerThread.Stop();
                _workerThread = null;
            }
        }

        #endregion
        #region - - overrides - -

		public override void Load ()
		{
			// Runs a full synchronous rebuild; calling Load again discards the port list and
			// builds it anew.
			LoadNetworkProperties ();
		}
		
		public override void Dispose ()
		{
			// Only stops the listener; the last built port list stays readable through
			// GetNetworkPortList.
			StopListening();
		}
		
        public override void RaiseInfoChanged()
        {
            // Copying the delegate to a local keeps the null check and the invocation on the same
            // value, even if a subscriber detaches between them.
            EventHandler<BaseInfoChangeEventArgs> handler = InfoChanged;
            // With no subscribers nothing is reloaded; when there are subscribers the reload runs
            // before the handler, so a subscriber calling GetNetworkPortList sees the new list.
            if (handler != null)
            {
                // Reload Network Properties
                LoadNetworkProperties();

                handler(this, new BaseInfoChangeEventArgs(this));
            }
        }

		#endregion
		#region - - - private methods - - -

        /// <summary>
        /// This methods creates a copy of the list returned and assures the list of not getting modified while this method
        /// is iterating thru the list.
        /// </summary>
        /// <returns></returns>
        public List<NetworkPort> GetNetworkPortList()
        {
            List<NetworkPort> list = new List<NetworkPort>();
            // Holding the lock that AddAdapters takes means the snapshot is entirely from before
            // or after a rebuild; the returned list is new, so callers can add or remove entries
            // without touching NetworkPorts.
            lock ( NetworkPortListLock)
            {
                foreach (NetworkPort port in NetworkPorts)
                {
                    list.Add(port.Clone());
                }
            }
            return list;
        }

        private void LoadNetworkProperties()
        {
            try
            {
                // Populate Network Properties
                CIM_IPProtocolEndpoint iPProtocolEndpoint = CIM_IPProtocolEndpoint.GetInstance();
                // These loads run before AddAdapters, which reads CIM_NetworkPort values and,
                // through CheckEthernetPort, Win32_PnPSignedDriver values from instances obtained
                // again with GetInstance. If any Load throws, AddAdapters is skipped and the
                // previous port list stays in place.
                iPProtocolEndpoint.Load();

                CIM_NetworkPort networkPort = CIM_NetworkPort.GetInstance();
                networkPort.Load();

                MSFT_NetLbfoTeam netLbfoTeam = MSFT_NetLbfoTeam.GetInstance();
                netLbfoTeam.Load();

                MSFT_NetLbfoTeamMember netLbfoTeamMember = MSFT_NetLbfoTeamMember.GetInstance();
                netLbfoTeamMember.Load();

                Win32_PnPSignedDriver pnpSignedDriver = Win32_PnPSignedDriver.GetInstance();
                pnpSignedDriver.Load();

                this.AddAdapters();
            }
            catch (Exception e)
            {
                // Catches every exception type, not only SystemException, so a failing query never
                // propagates out of Load or RaiseInfoChanged.
                Log.Except("LoadNetworkProperties: Exception {0}", e.Message);
            }
        }
        
        private void AddAdapters()
        {
            lock ( NetworkPortListLock)
            {
                try
                {
                    // The old list is emptied in place and then replaced; snapshots already
                    // returned are separate lists and are unaffected.
                    this.NetworkPorts.Clear();
                    this.NetworkPorts = new List<NetworkPort>();

                    // Build the IP Address info
                    CIM_NetworkPort networkPort = CIM_NetworkPort.GetInstance();

                    // Build a list of networkPorts sorted by the profile id so that we can add them (dvr  profiling) after all adapters are initialized
                    SortedList<int, NetworkPort> profiledList = new SortedList<int, NetworkPort>();

                    // 01/24/2011: get all network port, not just AccelOnline
                    foreach (CimElement element in networkPort.Values)
                    {
                        NetworkPortCimElement netPort = (NetworkPortCimElement)element;

                        // A port with HardwareInterface true is never built as a NetworkTeam, even
                        // when it reports lower-layer interface indices.
                        bool isStandAlone = netPort.HardwareInterface;

                        // Check, if this port is a Team, create a team element, else create a network port
                        NetworkPort p = netPort.LowerLayerInterfaceIndices != null && netPort.LowerLayerInterfaceIndices.Length > 0 && !isStandAlone ?
                            new NetworkTeam(netPort) : new NetworkPort(netPort);

                        if (p != null)
                        {
                            #region Find the profiling info about the port
                            // Update the network port to obtain the profiling information
                            if (netPort.HardwareInterface)
                            {
                                // Only hardware interfaces are matched against the Ethernet port
                                // profiles. The first profile whose bus, device and function match
                                // this port's PnP device supplies PortNumber, Bus and Device; an
                                // unmatched port keeps the PortNumber its constructor gave it.
                                EthernetPortProfiles profiles = EthernetPortProfiles.GetInstance();
                                foreach (EthernetPort port in profiles.Values)
                                {
                                    if (CheckEthernetPort(netPort.PnPDeviceID, port.Bus, port.Device, port.Function))
                                    {
                                        p.PortNumber = port.Number;
                                        p.Bus = port.Bus;
                                        p.Device = port.Device;
                                        break;
                                    }
                                }
                            }
                            #endregion

                            // Add the network port to the list
                            if (p.PortNumber != 0)
                            {
                                // Nonzero port numbers are keyed in a SortedList so they come out
                                // in ascending order. A second port with the same number makes Add
                                // throw ArgumentException, which the catch below logs, leaving
                                // NetworkPorts with only the unprofiled ports added so far.
                                profiledList.Add(p.PortNumber, p);
                            }
                            else
                            {
                                NetworkPorts.Add(p);
                            }
                        }
                    }

                    // Add the profiled list to the main list
                    foreach (int key in profiledList.Keys)
                    {
                        // Profiled ports follow all unprofiled ones; for example, unprofiled port
                        // A plus profiled ports numbered 3 and 1 yield the order A, port 1, port
                        // 3.
                        NetworkPorts.Add(profiledList[key]);
                    }

                    // Cross check to see if any networkPorts are part of a TEAM

                    foreach (NetworkPort port in NetworkPorts)
                    {
                        // Is this element a TEAM
                        if (port.TeamRole != VelteDor.TeamRoleType.Team)
                            continue;

                        // The cast throws InvalidCastException if a port reporting the Team role
                        // is not a NetworkTeam; that exception is caught and logged by the handler
                        // below.
                        NetworkTeam pTeam = (NetworkTeam)port;

                        // Add the network port to the team.
                        foreach (NetworkTeamMember teamMember in pTeam.Members)
                        {
                            foreach (NetworkPort networkPortElement in NetworkPorts)
                            {
                                // Each member is linked to the first port whose InterfaceGuid
                                // equals its InstanceID. That port is marked Member, and
                                // teamMember.Port refers to the same object held in NetworkPorts;
                                // a member with no match keeps its Port unchanged.
                                if (teamMember.InstanceID == networkPortElement.InterfaceGuid)
                                {
                                    networkPortElement.TeamRole = VelteDor.TeamRoleType.Member;
                                    teamMember.Port = networkPortElement;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (SystemException e)
                {
                    // Any SystemException ends the rebuild with whatever ports were added before
                    // the failure, and leaving the lock block releases the lock.
                    Log.Except(e.Message);
                }
            }
        }
        
        private bool CheckEthernetPort(string pnpDeviceId, int bus, int device, int function)
        {
            // Returns true at the first driver matching both tests; it returns false when none
            // match or the driver collection is empty.
            bool check = false;

            // Builds the text compared against each driver's Location: bus 3, device 0, function 1
            // gives "PCI bus 3, device 0, function 1". The comparison ignores case, but DeviceID
            // must match exactly.
            string locationString = String.Format("PCI bus {0}, device {1}, function {2}", bus, device, function);

            Win32_PnPSignedDriver pnpSignedDriver = Win32_PnPSignedDriver.GetInstance();
            foreach (CimElement element in pnpSignedDriver.Values)
            {
                PnPSignedDriverCimElement driver = (PnPSignedDriverCimElement)element;

                if ((driver.DeviceID == pnpDeviceId) && (String.Compare(driver.Location, locationString, true) == 0))
                {
                    check = true;
                    break;
                }
            }

            return check;
        }
        
        private NetworkPort CreateIPMIPort()
        {
            // Stays null when no IPMI element has a LanChannel of zero or more, or when an
            // exception is thrown before the first assignment.
            NetworkPort port = null;

            try
            {
                Microsoft_IPMI iPMI = Microsoft_IPMI.GetInstance();
                foreach (var element in iPMI)
                {
                    IPMICimElement p = (IPMICimElement)element.Value;
                    short lanChannel = p.LanChannel;
                    if (lanChannel < 0)
                        continue;

                    // Every qualifying element creates a new port named "IPMI", so when several
                    // qualify, the port built from the last one is returned.
                    port = new NetworkPort();
                    port.Name = "IPMI";
                    port.MACAddress = p.MACAddress;
                    port.EndPoints = new List<NetworkEndpoint>();
                    port.EndPoints.AddRange(p.EndPoints);
                }
            }
            catch (SystemException e)
            {
                Log.Except(e.Message);
            }


            return port;
        }

        private short GetLanChannel(ManagementObject mo)
        {
            // -1 is returned when no probed channel qualifies or when the WMI call throws.
            short lanChannel = -1;

            try
            {
                ManagementBaseObject wmiBase = mo.GetMethodParameters("RequestResponse");

                // These four header values are the same for every probe; only RequestData changes
                // from one iteration to the next.
                wmiBase["Command"] = (byte)0x42;
                wmiBase["Lun"] = (byte)0x00;
                wmiBase["NetworkFunction"] = (byte)0x06;
                wmiBase["ResponderAddress"] = (byte)0x20;

                // Probes channels 0 through 11 in order, one RequestResponse call each, and stops
                // at the first reply longer than two bytes whose third byte is 4. For example, if
                // channels 0 and 1 fail that test and 2 passes, the result is 2.
                for (byte i = 0; i <= 11; i++)
                {
                    byte[] requestData = new byte[] { i };
                    wmiBase["RequestData"] = requestData;
                    wmiBase["RequestDataSize"] = requestData.Length;

                    ManagementBaseObject mbo = mo.InvokeMethod("RequestResponse", wmiBase, new InvokeMethodOptions());
                    uint responseDataSize = (uint)mbo["ResponseDataSize"];
                    byte[] responseData = (byte[])mbo["ResponseData"];

                    //Check and see if it is valid for LAN communications
                    if (responseDataSize > 2 && responseData[2] == 4)
                    {
                        lanChannel = i;
                        break;
                    }
                }
            }
            catch (SystemException e)
            {
                Log.Except(e.Message);
            }

            return lanChannel;
        }

        private string GetIPMIIPAddress(ManagementObject mo, short lanChannel)
        {
            // The result is an empty string when the request or the parsing throws.
            string ipAddress = "";

            try
            {
                ManagementBaseObject wmiBase = mo.GetMethodParameters("RequestResponse");
                wmiBase["Command"] = (byte)0x02;
                wmiBase["Lun"] = (byte)0x00;
                wmiBase["NetworkFunction"] = (byte)0x0C;
                wmiBase["ResponderAddress"] = (byte)0x20;

                // The channel is cast to a byte and sent first, followed by 0x03 here (0x06 in the
                // mask request, 0x05 in the MAC request) and two zero bytes.
                byte[] requestData = new byte[] { (byte)lanChannel, 0x03, 0x00, 0x00 };
                wmiBase["RequestData"] = requestData;
                wmiBase["RequestDataSize"] = requestData.Length;

                ManagementBaseObject mbo = mo.InvokeMethod("RequestResponse", wmiBase, new InvokeMethodOptions());
                byte[] responseData = (byte[])mbo["ResponseData"];
                uint responseDataSize = (uint)mbo["ResponseDataSize"];

                ipAddress = String.Format("{0}.{1}.{2}.{3}", responseData[2], responseData[3], responseData[4], responseData[5]);
            }
            catch (SystemException e)
            {
                Log.Except(e.Message);
            }

            return ipAddress;
        }

        private int GetIPMISubnet(ManagementObject mo, short lanChannel)
        {
            try
            {
                ManagementBaseObject wmiBase = mo.GetMethodParameters("RequestResponse");
                wmiBase["Command"] = (byte)0x02;
                wmiBase["Lun"] = (byte)0x00;
                wmiBase["NetworkFunction"] = (byte)0x0C;
                wmiBase["ResponderAddress"] = (byte)0x20;

                byte[] requestData = new byte[] { (byte)lanChannel, 0x06, 0x00, 0x00 };
                wmiBase["RequestData"] = requestData;
                wmiBase["RequestDataSize"] = requestData.Length;

                ManagementBaseObject mbo = mo.InvokeMethod("RequestResponse", wmiBase, new InvokeMethodOptions());
                byte[] responseData = (byte[])mbo["ResponseData"];
                uint responseDataSize = (uint)mbo["ResponseDataSize"];

                SubnetMask mask = new SubnetMask();

                // The reply bytes are stored in reverse: reply byte 2 goes to byte4 and reply byte
                // 5 goes to byte1; GetCIDR then produces the returned int.
                mask.byte4 = responseData[2];
                mask.byte3 = responseData[3];
                mask.byte2 = responseData[4];
                mask.byte1 = responseData[5];

                return mask.GetCIDR();
            }
            catch (SystemException e)
            {
                Log.Except(e.Message);
            }
            // Reached only when the request or the parsing throws; the result is then 0.
            return 0;
        }

        private string GetIPMIMacAddress(ManagementObject mo, short lanChannel)
        {
            string adapterMAC = "";

            try
            {
                ManagementBaseObject wmiBase = mo.GetMethodParameters("RequestResponse");
                wmiBase["Command"] = (byte)0x02;
                wmiBase["Lun"] = (byte)0x00;
                wmiBase["NetworkFunction"] = (byte)0x0C;
                wmiBase["ResponderAddress"] = (byte)0x20;

                byte[] requestData = new byte[] { (byte)lanChannel, 0x05, 0x00, 0x00 };
                wmiBase["RequestData"] = requestData;
                wmiBase["RequestDataSize"] = requestData.Length;

                ManagementBaseObject mbo = mo.InvokeMethod("RequestResponse", wmiBase, new InvokeMethodOptions());
                byte[] responseData = (byte[])mbo["ResponseData"];
                uint responseDataSize = (uint)mbo["ResponseDataSize"];

                // Reply bytes 2 to 7 become twelve uppercase hex digits with no separators: 0x00,
                // 0x1A, 0x2B, 0x3C, 0x4D, 0x5E gives "001A2B3C4D5E". A shorter reply throws, and
                // the result stays empty.
                adapterMAC = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
                    responseData[2], responseData[3], responseData[4], responseData[5], responseData[6], responseData[7]);
            }
            catch (SystemException e)
            {
                Log.Except(e.Message);
            }

            return adapterMAC;
        }

		#endregion
	}
}
