/*
 * Per-drive result of a security action, identified by the drive's serial.
 */
using VelteTec;
using VelteDor;
using WDSoftwareServicesLib;

namespace NorsaVan
{
    public class DriveSecurityActionStatus
    {
        public string serial { get; set; }
        public DRIVE_SECURITY_STATUS_CODE status { get; set; }
    }
}
