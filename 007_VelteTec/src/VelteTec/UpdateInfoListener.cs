/*
 * Listens through its base listener for alert indications in the root\WD_Technologies namespace.
 * On each event it logs a local timestamp and calls RaiseInfoChanged on the UpdateInfo given at
 * construction, without reading the event itself.
 */
using System;
using System.Diagnostics;
using VelteDor;
using WDSoftwareServicesLib;
using System.Management;

namespace VelteTec
{
    public class UpdateInfoListener : BaseInfoListener
    {
        private UpdateInfo _info = null;

        /// <summary>
        /// One entry, given as a class name rather than a select statement like those in
        /// StorageInfoListener.
        /// </summary>
        private static IndicationQuery[] IndicationList = new IndicationQuery[]
        {
            new IndicationQuery("\\root\\WD_Technologies", "NORVENOR_AlertIndication", 0, 0)
        };


        public UpdateInfoListener(UpdateInfo info) : base(IndicationList)
        {
            Log.Debug("UpdateInfoListener ctor");
            _info = info;
        }
        protected override void RaiseEvent(ManagementBaseObject eventArg)
        {
            Log.Info(80, "Update: " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
            _info.RaiseInfoChanged();
        }
    }
}
