/*
 * Classification enums for a drive: storage domain, list category and health status. Each starts
 * at 0 for unknown, so a field or property left at its default reads as unknown until it is set.
 */
using System.Management;
using WDSoftwareServicesLib;

namespace NorsaVan
{
    public enum DriveDomain
    {
        DRIVE_DOMAIN_UNKNOWN = 0,
        DRIVE_DOMAIN_SPACES,
        DRIVE_DOMAIN_RAID
    };

    public enum DriveCategory
    {
        DRIVE_CATEGORY_UNKNOWN = 0,
        DRIVE_CATEGORY_PREFERRED,
        DRIVE_CATEGORY_SUPPORTED,
        DRIVE_CATEGORY_BLACKLISTED,
    };

    public enum DriveStatus
    {
        DRIVE_UNKNOWN = 0,
        DRIVE_GOOD,
        DRIVE_FAILED,
        DRIVE_WHITELIST_FAIL,
        DRIVE_IMMINENT_FAIL,
        DRIVE_LOCKED,
        DRIVE_SIZE_FAIL,
        DRIVE_SECURITY_FAIL,
        DRIVE_OVERTEMP,
        DRIVE_MISSING
    }; 
}
