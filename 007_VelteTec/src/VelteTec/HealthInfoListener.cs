/*
 * Listens for WMI storage events in root\WD_Technologies and reloads the HealthInfo it was given
 * on each one. The queries cover disk arrival and departure, plus modification of a disk or
 * storage pool.
 */
using System.Management;
using VelteDor;

using WDSoftwareServicesLib;

namespace VelteTec
{
    public class HealthInfoListener : BaseInfoListener
    {
        /// <summary>
        /// Each WQL query filters on SourceClassName, so events from other storage classes are
        /// never delivered.
        /// </summary>
        private static VelteDor.IndicationQuery[] IndicationList =
            {
                //Device events: only trigger for disk insert/removal
                new IndicationQuery("\\root\\WD_Technologies", "select * from NORVENOR_StorageArrivalEvent where SourceClassName='NORVENOR_PhysicalDisk'", -1, 2000),
                new IndicationQuery("\\root\\WD_Technologies", "select * from NORVENOR_StorageDepartureEvent where SourceClassName='NORVENOR_PhysicalDisk'", -1, 2000),
                new IndicationQuery("\\root\\WD_Technologies", "select * from NORVENOR_StorageModificationEvent where SourceClassName='NORVENOR_PhysicalDisk' or SourceClassName='NORVENOR_StoragePool'", -1, 2000),
            };

        private HealthInfo _info = null;

        public HealthInfoListener(HealthInfo info) : base(IndicationList)
        {
            _info = info;
        }

        protected override void RaiseEvent(ManagementBaseObject eventArg)
        {
            Log.Debug(Log.Mask.WMIIndications, "Health: " + System.DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));

            // The event payload is ignored, and Load is called directly rather than through
            // RaiseInfoChanged as AlertInfoListener does.
            _info.Load();
        }
    }
}
