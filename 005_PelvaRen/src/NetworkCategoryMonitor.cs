using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;

using VelteDor;
using WDSoftwareServicesLib;
using WDSystemConfig;

namespace PelvaRen
{
	/// <summary>
	/// Raises or clears the Ethernet alerts from NDIS connect, disconnect, arrival and removal
	/// events, comparing each port's link state with its state at the previous event.
	/// </summary>
	internal class NetworkCategoryMonitor : BaseMonitor
	{
		// Event Listeners
        private volatile EventListener mediaDisconnectEventListener = null;
        private volatile EventListener mediaConnectEventListener = null;
        private volatile EventListener adapterRemovalEventListener = null;
        private volatile EventListener adapterArrivalEventListener = null;

		// Storage for the visible ethernet ports on this product.
		private static EthernetPortProfiles portList;

		// Table of known network drivers (from scan driver list)
		private struct DeviceEntry
		{
			public string deviceId;
			public int visiblePortNumber;

			public DeviceEntry(string deviceId, int visiblePortNumber)
			{
				this.deviceId = deviceId;
				this.visiblePortNumber = visiblePortNumber;
			}
		}

		/// <summary>
		/// deviceTable and LinkStatus share indexes with the adapter enumeration order at
		/// construction; adapters that appear later are never tracked.
		/// </summary>
		private static DeviceEntry[] deviceTable = null;

		// Track last known status of each visible port.
		public class LinkStatusType
		{
			public bool CurrentStatus { get; set; }
			public bool LastStatus { get; set; }

			public LinkStatusType()
			{
				CurrentStatus = false;
				LastStatus = false;
			}
		}

		private static LinkStatusType[] LinkStatus = null;

        protected object networkEventLock = new object();

		// Raw CIM data.
        private static Win32_NetworkAdapter networkAdapterList = null;
        private static Win32_PnPSignedDriver pnpSignedDriverList = null;

        // Alerts
        private const string WD_NO_NETWORK_ALERT_ID = "WDNoNetworkConnectionAlert";
        private const string WD_LINK_DISCONNECTED_ALERT_ID = "WDEthernetLinkDisconnectedAlert";

		private volatile object sendLock = new object();

		//public
		public NetworkCategoryMonitor()
			: base("NetworkCategoryMonitor")
		{
			// Get adapter list
            NetworkCategoryMonitor.networkAdapterList = Win32_NetworkAdapter.GetInstance();
            NetworkCategoryMonitor.networkAdapterList.Load();

			// Get device driver list
            NetworkCategoryMonitor.pnpSignedDriverList = Win32_PnPSignedDriver.GetInstance();
            NetworkCategoryMonitor.pnpSignedDriverList.Load();

			// Get port list
			portList = EthernetPortProfiles.GetInstance();

			// Allocate the device and port tables.
			int itemCount = networkAdapterList.Count;
			NetworkCategoryMonitor.deviceTable = new DeviceEntry[itemCount];
			// Both tables are sized from the adapter count, so the loop below fills every slot and
			// indexes stay aligned.
			NetworkCategoryMonitor.LinkStatus = new LinkStatusType[itemCount];

			int cardIndex = 0;
			foreach (var item in networkAdapterList.Values)
			{
				NetworkAdapterCimElement device = (NetworkAdapterCimElement)item;
				// LastStatus starts false, so a port that is down at the first event raises no
				// alert unless the redundancy flag is already set.
				LinkStatus[cardIndex] = new LinkStatusType();    // still considered initializing will not raise alert
				// GetPortNumber reads the driver list, so it must be loaded before this point.
				NetworkCategoryMonitor.deviceTable[cardIndex] = new DeviceEntry(device.PNPDeviceID, GetPortNumber(device.PNPDeviceID));

				cardIndex++;
			}

			// Create WMI event listeners
            ManagementScope scope = Cim.GetScope("\\root\\wmi");
            // Only the disconnect listener gets the extra argument 0; the other three use the
            // EventListener default.
            this.mediaDisconnectEventListener = new EventListener(scope, new WqlEventQuery("MSNdis_StatusMediaDisconnect"), this.NetworkEventHandler, 0);
            this.mediaConnectEventListener = new EventListener(scope, new WqlEventQuery("MSNdis_StatusMediaConnect"), this.NetworkEventHandler);
            this.adapterRemovalEventListener = new EventListener(scope, new WqlEventQuery("MSNdis_NotifyAdapterRemoval"), this.NetworkEventHandler);
            this.adapterArrivalEventListener = new EventListener(scope, new WqlEventQuery("MSNdis_NotifyAdapterArrival"), this.NetworkEventHandler);
		}

		public override void Start(MonitorParameters param)
		{
            // set up parent's parameters
            base.Start(param);

            this.mediaDisconnectEventListener.Start();
            this.mediaConnectEventListener.Start();
            this.adapterRemovalEventListener.Start();
            this.adapterArrivalEventListener.Start();
		}

		//	Ethernet Status Event from Wmi. It checks networking status and raise alert if any network connection is disconnected.
        protected virtual void NetworkEventHandler(ManagementBaseObject eventArg)
		{
            lock (this.networkEventLock)
            {
                bool alertCleared = false;
                bool alertRaised = false;
                string disconnectedPortList = String.Empty;
                bool allConnected = true;
                bool allDisconnected = true;

                // adapter list is empty.
				networkAdapterList.Load();
                // With no adapters present nothing is evaluated, and the stored link states and
                // alerts stay as they were.
                if (networkAdapterList.Count <= 0)
                    return;

				// some of driver(s) is missing
				pnpSignedDriverList.Load();

				// Check if network redundancy exists
				bool bNetRedundancyFlag = GetNetRedundancyFlag();

				// Scan ports
				for (int x = 0; x < NetworkCategoryMonitor.deviceTable.Length; x++)
				{
					string deviceId = NetworkCategoryMonitor.deviceTable[x].deviceId;

					// Get status of this device
					foreach (var item in networkAdapterList.Values)
					{
						NetworkAdapterCimElement device = (NetworkAdapterCimElement)item;
						if (device.PNPDeviceID == deviceId)
						{
							// A tracked device that is not found in the reloaded list keeps its
							// previous CurrentStatus.
							LinkStatus[x].CurrentStatus = (device.NetConnectionStatus == NetworkAdapterCimElement.NetConnectionStatusEnum.Connected);
							break;
						}
					}

					allConnected &= LinkStatus[x].CurrentStatus;
					allDisconnected &= (!LinkStatus[x].CurrentStatus);

					// Once the redundancy flag is set, every down port is reported on every event,
					// not only ports that have just dropped.
					if (LinkStatus[x].LastStatus || bNetRedundancyFlag)
					{
						// Check for status change + on each a port. If disconnected
						if (!LinkStatus[x].CurrentStatus)
						{
							Log.Info("Raising network disconnected alert for port {0}", deviceTable[x].visiblePortNumber);

							// Line is just disconnected 
							disconnectedPortList += String.Format(WDSystemHealthAlertResource.Alerts.WDEthernetPortText, deviceTable[x].visiblePortNumber);

							// Set raiseDisconnectedAlert flag to true
							alertRaised = true;
						}
					}

					// Only the transition from down to up counts as a clear, so a port that stays
					// up never clears alerts by itself.
					if (!LinkStatus[x].LastStatus && LinkStatus[x].CurrentStatus)
					{
						// Line is just connected 
						Log.Info("Clearing network disconnected alert for port #{0}", deviceTable[x].visiblePortNumber);

						// Set clearDisconnectedAlert flag to true
						alertCleared = true;
					}

					// Store current status in last status after evaluting
					LinkStatus[x].LastStatus = LinkStatus[x].CurrentStatus;
				} // for

				// Raise alert if condition is met
				if (allConnected)   // All lines are connected
				{
					//Set network redundancy flag if there is no flag
					if (!bNetRedundancyFlag)
					{
						// Redundancy is enabled only after every port has been seen up at the same
						// time; after that, partial loss is reported as a link alert.
						SetNetRedundancyFlag();     // set the flag to true
						bNetRedundancyFlag = true;
					}

                    NORVENOR_Alert.RemoveAlert(WD_LINK_DISCONNECTED_ALERT_ID);

                    NORVENOR_Alert.RemoveAlert(WD_NO_NETWORK_ALERT_ID);
                }
                else if (allDisconnected && bNetRedundancyFlag != false)     // All lines are disconnected. If not all lines are disconnected, you will see a network redudancy problem
                {
                    NORVENOR_Alert.RemoveAlert(WD_LINK_DISCONNECTED_ALERT_ID);

                    // Raised only when absent, so repeated events do not create duplicate alerts.
                    if (NORVENOR_Alert.GetAlert(WD_NO_NETWORK_ALERT_ID) == null)
                    {
                        NORVENOR_Alert.RaiseAlert(WD_NO_NETWORK_ALERT_ID, null, null, null, null, 0);
                    }
                }
                else if (alertRaised)        // if at least one line is disconnected
                {
                    // send alert message
                    string message = String.Format(WDSystemHealthAlertResource.Alerts.WDEthernetLinkDisconnectedAlertDescription,
                        disconnectedPortList);

                    // get alert
                    AlertCimElement alert = NORVENOR_Alert.GetAlert(WD_LINK_DISCONNECTED_ALERT_ID);

                    // remove alert if alert msg is different
                    if (alert != null && String.Compare(message, alert.Message, StringComparison.CurrentCulture) != 0)
                    {
                        // The alert is replaced only when its text changes, for example when the
                        // list of down ports grows from port 1 to ports 1 and 2.
                        NORVENOR_Alert.RemoveAlert(WD_LINK_DISCONNECTED_ALERT_ID);

                        // alert msg will be changed above. Set alert to null after remove alert
                        alert = null;
                    }

                    // raise alert
                    if (alert == null)
                    {
                        NORVENOR_Alert.RaiseAlert(WD_LINK_DISCONNECTED_ALERT_ID,
                            WDSystemHealthAlertResource.Alerts.WDEthernetLinkDisconnectedAlertTitle,
                            message,
                            null,
                            "Ethernet Link Monitor",
                            0);
                    }

                    // Some ports are still up at this point, so a leftover no-network alert no
                    // longer applies.
                    NORVENOR_Alert.RemoveAlert(WD_NO_NETWORK_ALERT_ID);     // all disconnected
				}
				else if (alertCleared)        // Line is just connected and Connected alert need to be cleared
				{
					// Remove No Network alert
                    NORVENOR_Alert.RemoveAlert(WD_NO_NETWORK_ALERT_ID);

					// Remove Disconnected alert
                    NORVENOR_Alert.RemoveAlert(WD_LINK_DISCONNECTED_ALERT_ID);
				}
                else if (allDisconnected && NORVENOR_Alert.GetAlert(WD_NO_NETWORK_ALERT_ID) == null
                    && NORVENOR_Alert.GetAlert(WD_LINK_DISCONNECTED_ALERT_ID) == null)     // All lines are disconnected
                {
                    // Reached when all ports are down and redundancy is not set, and only if
                    // neither alert already exists.
                    NORVENOR_Alert.RaiseAlert(WD_NO_NETWORK_ALERT_ID, null, null, null, null, 0);
                }
            }
		}

		/// <summary>
		/// Matches the driver's PCI location text to a port profile; returns 0 when no driver or
		/// profile matches.
		/// </summary>
		private int GetPortNumber(string pnpDeviceId)
		{
			// Find device driver.
			bool driverMatch = false;
			int portNumber = 0;              // return this "port number" through this variable 

			foreach (var item in pnpSignedDriverList.Values)
			{
				PnPSignedDriverCimElement device = (PnPSignedDriverCimElement)item;
				if (device.DeviceID == pnpDeviceId)
				{
					foreach (KeyValuePair<int, EthernetPort> kvp in portList)
					{
						// find port info
						EthernetPort port = kvp.Value;

						// Check all network adpater
						string driverLocation = String.Format("PCI bus {0}, device {1}, function {2}", port.Bus, port.Device, port.Function);
						// The final true makes the comparison ignore case.
						if (String.Compare(device.Location, driverLocation, true) == 0)
						{
							portNumber = port.Number;
							driverMatch = true;
							break;
						}
					}

					if (driverMatch)
						break;
				}
			}

			return portNumber;
		}


		// get network redundancy flag
		public bool GetNetRedundancyFlag()
		{
			try
			{
				// The value is cast to int, so anything that is not an int lands in the catch and
				// reads as not set.
				object val = Registry.GetValue("Ethernet Link Monitor", @"NetRedundancyActive", 0); ;
				if ((int)val == 0)
					return false;
				else
					return true;
			}
			catch (Exception e)
			{
				Log.Except(e.Message);
				return false;
			}
		}

		// set network redundancy flag
		public void SetNetRedundancyFlag()
		{
			try
			{
				// val could be 0 or 1
				bool val = GetNetRedundancyFlag();
				if (val == false)
				{
					Log.Debug("SetNetRedundancyFlag: setting flag");

					// network redundancy flag is not set. Save it
					Registry.SetValue("Ethernet Link Monitor", @"NetRedundancyActive", 1);
				}
			}
			catch (Exception e)
			{
				// Log an error.
				Log.Except(e.Message);
			}
		}

		/// <summary>
		/// Listeners are stopped before base.Stop so no late event is handled by a monitor that is
		/// shutting down.
		/// </summary>
		public override void Stop()
		{
            if (this.mediaDisconnectEventListener != null) this.mediaDisconnectEventListener.Stop();
            if (this.mediaConnectEventListener != null) this.mediaConnectEventListener.Stop();
            if (this.adapterRemovalEventListener != null) this.adapterRemovalEventListener.Stop();
            if (this.adapterArrivalEventListener != null) this.adapterArrivalEventListener.Stop();

			base.Stop();
		}
	}
}
