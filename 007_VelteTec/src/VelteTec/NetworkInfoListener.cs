/*
 * Watches for WMI events that can change the network configuration and tells its NetworkInfo to
 * rebuild. The base listener receives the query list. It covers NDIS media connect and disconnect
 * and adapter arrival and removal in root\wmi, and it watches LBFO team, team member and team NIC
 * modifications in root\StandardCimv2, which WQL polls every 5 seconds. Every matching event,
 * whatever its content, logs a timestamp and calls RaiseInfoChanged.
 */
using System;
using System.Linq;
using WDSoftwareServicesLib;
using VelteDor;

namespace VelteTec
{
    public class NetworkInfoListener : BaseInfoListener
    {
        private NetworkInfo _info = null;


        private static IndicationQuery[] IndicationList = {

            // Need to check if Nic removed
            new IndicationQuery ( "\\root\\wmi", "MSNdis_StatusMediaDisconnect", 0),           // Network Card is released
            new IndicationQuery ( "\\root\\wmi", "MSNdis_StatusMediaConnect" ),                    // Network Card is plugged in
            new IndicationQuery ( "\\root\\wmi", "MSNdis_NotifyAdapterRemoval" ),                  // Network Card is disabled
            new IndicationQuery ( "\\root\\wmi", "MSNdis_NotifyAdapterArrival" ),                  // Network Card is enabled

			// Need to check for changes to teams/members/team nics
			new IndicationQuery ( "\\root\\StandardCimv2",  "select * from __InstanceModificationEvent within 5 where TargetInstance isa 'MSFT_NetLbfoTeam'" ),
			new IndicationQuery ( "\\root\\StandardCimv2",  "select * from __InstanceModificationEvent within 5 where TargetInstance isa 'MSFT_NetLbfoTeamMember'" ),
            new IndicationQuery ( "\\root\\StandardCimv2",  "select * from __InstanceModificationEvent within 5 where TargetInstance isa 'MSFT_NetLbfoTeamNic'" ),
        };


        public NetworkInfoListener( NetworkInfo info)
            : base ( IndicationList )
        {
            _info = info;
        }

        #region Overrides

        protected override void RaiseEvent(System.Management.ManagementBaseObject eventArg)
        {
            Log.Debug(70, "Network: " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));

            // The event argument is ignored; RaiseInfoChanged reloads all network properties, but
            // only when NetworkInfo has subscribers.
            _info.RaiseInfoChanged();
        }

        #endregion
    }
}
