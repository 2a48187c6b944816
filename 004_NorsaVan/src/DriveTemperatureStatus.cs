/*
 * Temperature state of a drive; 0 is unknown, followed by normal and warning.
 */
using System.Management;
using WDSoftwareServicesLib;

namespace NorsaVan
{
    public enum DriveTemperatureStatus
    {
        DRIVE_TEMPERATURE_UNKNOWN = 0,
        DRIVE_TEMPERATURE_NORMAL,
        DRIVE_TEMPERATURE_WARNING,
    };
}
