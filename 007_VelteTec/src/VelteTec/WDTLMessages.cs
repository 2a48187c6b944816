/*
 * Enums for update check frequency, alert severity, e-mail notification state, alert resolution
 * and registration result. Explicit values pin each member's number, and AlertResolutionType
 * places Unknown at 99, apart from its 0–2 states.
 */
using VelteDor;
using WDSoftwareServicesLib;

namespace VelteTec
{
    public enum SoftwareUpdateCheckFrequency
    {
        Daily = 1,
        Weekly = 2,
        Monthly = 3
    }
    public enum AlertSeverityType
    {
        Unspecified = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
    }

    public enum AlertEmailNotificationType
    {
        NotRequired = 0,
        RequiredPending = 1,
        RequiredSent = 2,
    }

    public enum AlertResolutionType
    {
        Unknown = 99,
        Unresolved = 0,
        Ignored = 1,
        Deleted = 2,
    }

    public enum RegisterResult
    {
        None,
        Success,
        Registered,
        NoSuccess
    }

}
