/*
 * Watches CIM_ComputerSystem instance modifications through a WQL query polled every 30 seconds.
 * On each event it logs a debug timestamp and calls RaiseInfoChanged on its ServerInfo, ignoring
 * the event's contents.
 */
using System;
using System.Linq;
using VelteDor;
using WDSoftwareServicesLib;

namespace VelteTec
{
    public class ServerInfoListener : BaseInfoListener
    {
        private ServerInfo _info = null;


        private static IndicationQuery[] IndicationList = {
            // Need to see if system is powered up / down
            new IndicationQuery ("\\root\\cimv2", "select * from __InstanceModificationEvent within 30 where TargetInstance isa 'CIM_ComputerSystem'", 0 )
        };


        public ServerInfoListener( ServerInfo info)
            : base ( IndicationList )
        {
            _info = info;
        }

        #region Overrides

        protected override void RaiseEvent(System.Management.ManagementBaseObject eventArg)
        {
            Log.Debug(60, "Server: " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));

            _info.RaiseInfoChanged();
        }

        #endregion
    }
}
