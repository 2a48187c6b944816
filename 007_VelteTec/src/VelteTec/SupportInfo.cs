/*
 * Gathers support logs: each call to GatherLogs replaces the public LogRecovery with a new
 * instance and asks it to retrieve logs.
 */
using WDSoftwareServicesLib;

namespace VelteTec
{
    public class SupportInfo
    {
        public LogRecovery LogRecovery = null;
        public void GatherLogs(bool sendToSupport)
        {
            
            LogRecovery = new LogRecovery();
            LogRecovery?.RetrieveLogs(sendToSupport);
        }
    }
}
