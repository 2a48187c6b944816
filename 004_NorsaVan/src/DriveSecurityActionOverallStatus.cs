/*
 * Result of a drive security action: overall and rollback codes, plus one status per drive serial.
 */
using System.Collections.Generic;

namespace NorsaVan
{
    public class DriveSecurityActionOverallStatus
    {
        public DRIVE_SECURITY_OVERALL_STATUS_CODE status { get; set; }

        public DRIVE_SECURITY_OVERALL_ROLLBACK_STATUS_CODE rollbackStatus { get; set; }

        public List<DriveSecurityActionStatus> driveStatuses { get; set; }
    }
}
