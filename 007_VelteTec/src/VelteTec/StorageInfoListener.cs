/*
 * Subscribes, through its base listener, to four WMI queries in the root\WD_Technologies namespace
 * for storage arrival, departure, modification and alert events, skipping those whose
 * SourceClassName is MSFT_Volume. Each delivered event is logged with a local timestamp and then
 * turned into a change notification on the StorageInfo passed to the constructor.
 */
using System;
using System.Diagnostics;
using VelteDor;
using WDSoftwareServicesLib;
using System.Management;

namespace VelteTec
{
    public class StorageInfoListener : BaseInfoListener
    {
        private StorageInfo _info = null;

        /// <summary>
        /// Static and shared by every instance; the same array is handed to the base constructor,
        /// which receives all four queries at once.
        /// </summary>
        private static IndicationQuery[] IndicationList = new IndicationQuery[]
        {
            new IndicationQuery("\\root\\WD_Technologies", "select * from NORVENOR_StorageArrivalEvent where SourceClassName!='MSFT_Volume'", 0, 2000),
            new IndicationQuery("\\root\\WD_Technologies", "select * from NORVENOR_StorageDepartureEvent where SourceClassName!='MSFT_Volume'", -1, 2000),
            new IndicationQuery("\\root\\WD_Technologies", "select * from NORVENOR_StorageModificationEvent where SourceClassName!='MSFT_Volume'", -1, 2000),
            new IndicationQuery("\\root\\WD_Technologies", "select * from NORVENOR_StorageAlertEvent where SourceClassName!='MSFT_Volume'", -1, 2000)
        };

        public StorageInfoListener(StorageInfo info) : base(IndicationList)
        {
            _info = info;
        }

        protected override void RaiseEvent(ManagementBaseObject eventArg)
        {
            // The timestamp uses a 12-hour clock with milliseconds and an AM/PM marker, e.g.
            // "03/07/2024 02:15:09.123 PM".
            Log.Debug(50, "Storage: " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
            // The event object is never read, so any of the four event kinds leads to the same
            // RaiseInfoChanged call.
            _info.RaiseInfoChanged();
        }
    }
}
