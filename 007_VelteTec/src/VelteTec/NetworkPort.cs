/*
 * Models a network port that is built either from a CIM port element or by copying another port.
 * The CIM constructor copies the element's identity, speed and status values, then searches the IP
 * protocol endpoint collection for addresses that belong to this port. The copy constructor and
 * Clone make a port whose endpoint list holds new NetworkEndpoint copies instead of references
 * shared with the source. The rest of the class is plain properties over backing fields, plus the
 * public EndPoints list that both ways of building a port fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelteDor;
using WDSoftwareServicesLib;

namespace VelteTec
{
	public class NetworkPort
	{
		public NetworkPort() { }

        public NetworkPort (NetworkPortCimElement port)
		{
			Name = port.Name;
            InterfaceIndex = port.InterfaceIndex;
			PortNumber = port.PortNumber;
			// The element supplies no bus or device location, so both start at zero.
			Bus = 0;
			Device = 0;
			MACAddress = port.PermanentAddress;
			VLAN = port.VlanID;
			LinkRate = port.Speed;
			TransmitLinkSpeed = port.TransmitLinkSpeed;
			ReceiveLinkSpeed = port.ReceiveLinkSpeed;
			LinkStatus = port.InterfaceOperationalStatus;
			State = port.State;
            InterfaceGuid = port.InterfaceGuid;
            PnPDeviceID = port.PnPDeviceID;
            HardwareInterface = port.HardwareInterface;
            TeamRole = TeamRoleType.None;

			// This must come after InterfaceIndex and LinkStatus are set, because it uses both to
			// decide which addresses belong to this port.
			AddIpAddressInfo ();
		}

		public NetworkPort (NetworkPort np)
		{
			Name = np.Name;
			PortNumber = np.PortNumber;
			Bus = np._Bus;
			Device = np.Device;
			MACAddress = np.MACAddress;
			VLAN = np.VLAN;
			LinkRate = np.LinkRate;
			TransmitLinkSpeed = np.TransmitLinkSpeed;
			ReceiveLinkSpeed = np.ReceiveLinkSpeed;
			State = np.State;
			LinkStatus = np.LinkStatus;
            InterfaceIndex = np.InterfaceIndex;
            InterfaceGuid = np.InterfaceGuid;
            TeamRole = np.TeamRole;
            PnPDeviceID = np.PnPDeviceID;
            HardwareInterface = np.HardwareInterface;
			// A new list replaces the one made by the field initializer, so that adding to the
			// copy's endpoints never changes the source port.
			EndPoints = new List<NetworkEndpoint> ();
			foreach (NetworkEndpoint ep in np.EndPoints)
			{
				EndPoints.Add (new NetworkEndpoint (ep));
			}
		}

		/// <summary>
		/// Virtual so a derived port type can return a copy of its own type.
		/// </summary>
		public virtual NetworkPort Clone ()
		{
			return new NetworkPort (this);
		}

		/// <summary>
		/// Adds an endpoint for each IP protocol entry whose InterfaceIndex equals this port's and
		/// whose address is not empty. For example, an entry with index 7 and prefix length 24
		/// becomes an endpoint with Subnet 24 on the port whose index is 7.
		/// </summary>
		void AddIpAddressInfo ()
		{
			// A port whose link status is NotPresent gets no addresses.
			if (LinkStatus == LinkStatusType.NotPresent)
			{
				return;
			}

			try 
			{
				CIM_IPProtocolEndpoint ipEndpoint = CIM_IPProtocolEndpoint.GetInstance ();
				
				foreach (KeyValuePair <object, CimElement> iter in ipEndpoint)
				{
					IPProtocolEndpointCimElement element = (IPProtocolEndpointCimElement)iter.Value;

					if (InterfaceIndex != element.InterfaceIndex || String.IsNullOrEmpty (element.IPAddress) == true)
					{
						continue;
					}

					NetworkEndpoint ep = new NetworkEndpoint ();
					ep.IPAddress = element.IPAddress;
					ep.Subnet = (int)element.PrefixLength;
				    EndPoints.Add(ep);
				}
			}
			catch (SystemException e)
			{
				Log.Except(e.Message);
			}
		}

		private string _Name;
		public string Name
		{
			get { return _Name; }
			set {_Name = value;}
		}

		private int _PortNumber;
		public int PortNumber
		{
			get { return _PortNumber; }
			set { _PortNumber = value; }
		}

		private int _Bus;
		public int Bus
		{
			get { return _Bus; }
			set { _Bus = value; }
		}

		private int _Device;
		public int Device
		{
			get { return _Device; }
			set { _Device = value; }
		}

		private string _MACAddress = null;
		public string MACAddress
		{
			get { return _MACAddress; }
			set { _MACAddress = value; }
		}

		private int _VLAN;
		public int VLAN
		{
			get { return _VLAN; }
			set { _VLAN = value; }
		}

		private UInt64 _LinkRate;
		public UInt64 LinkRate
		{
			get { return _LinkRate; }
			set { _LinkRate = value; }
		}

		private UInt64 _TransmitLinkSpeed;
		public UInt64 TransmitLinkSpeed
		{
			get { return _TransmitLinkSpeed; }
			set { _TransmitLinkSpeed = value; }
		}

		private UInt64 _ReceiveLinkSpeed;
		public UInt64 ReceiveLinkSpeed
		{
			get { return _ReceiveLinkSpeed; }
			set { _ReceiveLinkSpeed = value; }
		}

		private StateType _State;
		public StateType State
		{
			get { return _State; }
			set { _State = value; }
		}

		/// <summary>
		/// Unknown is the starting value until a constructor or caller sets the status.
		/// </summary>
		private LinkStatusType _LinkStatus = LinkStatusType.Unknown;
		public LinkStatusType LinkStatus
		{
			get { return _LinkStatus; }
			set { _LinkStatus = value; }
		}

        private UInt32 _InterfaceIndex;
        public UInt32 InterfaceIndex
        {
            get { return _InterfaceIndex; }
            set { _InterfaceIndex = value; }
        }

        private string _InterfaceGuid = null;
        public string InterfaceGuid
        {
            get { return _InterfaceGuid; }
            set { _InterfaceGuid = value; }
        }

        private TeamRoleType _TeamRole;
        public TeamRoleType TeamRole
		{
            get { return _TeamRole; }
            set { _TeamRole = value; }
        }

        private String _PnPDeviceID;
        public string PnPDeviceID
        {
            get { return _PnPDeviceID; }
            set { _PnPDeviceID = value; }
        }

        private bool _HardwareInterface;
        public bool HardwareInterface
        {
            get { return _HardwareInterface; }
            set { _HardwareInterface = value; }
        }

        /// <summary>
        /// This list is created when the object is built, so it is empty, not null, on a port made
        /// with the parameterless constructor.
        /// </summary>
        public List <NetworkEndpoint> EndPoints = new List<NetworkEndpoint> ();
	}
}
