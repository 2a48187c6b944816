/*
 * Status codes for drive security actions: an overall result, the result of rolling back, and a
 * per-drive result, plus the drive security mode.
 */
namespace NorsaVan
{
    /// <summary>
    /// Success is 0, so a DriveSecurityActionOverallStatus whose status is never assigned reports
    /// success.
    /// </summary>
    public enum DRIVE_SECURITY_OVERALL_STATUS_CODE
    {
        DRIVE_SECURITY_OVERALL_SUCCESS = 0,
        DRIVE_SECURITY_OVERALL_ERROR_SAVING_PASSWORD,
        DRIVE_SECURITY_OVERALL_ERROR_DISABLE_PASSWORD,
        DRIVE_SECURITY_OVERALL_ERROR_MISMATCH_PASSWORD,
        DRIVE_SECURITY_OVERALL_ERROR_INVALID_PASSWORD,
        DRIVE_SECURITY_OVERALL_ERROR_DRIVE,
        DRIVE_SECURITY_OVERALL_ERROR_INTERNAL
    };

    /// <summary>
    /// NONE is 0, so a rollback status that is never assigned reads as no rollback.
    /// </summary>
    public enum DRIVE_SECURITY_OVERALL_ROLLBACK_STATUS_CODE
    {
        DRIVE_SECURITY_OVERALL_ROLLBACK_NONE = 0,
        DRIVE_SECURITY_OVERALL_ROLLBACK_SUCCESS,
        DRIVE_SECURITY_OVERALL_ROLLBACK_FAILED
    };

    /// <summary>
    /// Per-drive codes, stored in DriveSecurityActionStatus.status.
    /// </summary>
    public enum DRIVE_SECURITY_STATUS_CODE
    {
        DRIVE_SECURITY_SUCCESS = 0,
        DRIVE_SECURITY_DRIVE_NOT_FOUND,
        DRIVE_SECURITY_BAD_STATUS,
        DRIVE_SECURITY_UNSUPPORTED,
        DRIVE_SECURITY_FROZEN,
        DRIVE_SECURITY_LOCKED,
        DRIVE_SECURITY_INVALID_PASSWORD,
        DRIVE_SECURITY_INVALID_PARAM,
        DRIVE_SECURITY_FAILED,
        DRIVE_SECURITY_FAILED_PASSWORD,
        DRIVE_SECURITY_FAILED_MASTER_PASSWORD
    };

    public enum DriveSecurityMode
    {
        SECURITY_NONE = 0,
        SECURITY_HIGH,
        SECURITY_MAX
    }
}
