/*
 * RAID level and volume state codes for a storage volume; 0 in each means unknown, so unset values
 * read as unknown.
 */
namespace NorsaVan
{
    public enum RaidLevel
    {
        RAID_LEVEL_UNKNOWN = 0,
        RAID_LEVEL_0,
        RAID_LEVEL_1,
        RAID_LEVEL_5
    };

    public enum VolumeStatus
    {
        VOLUME_UNKNOWN = 0,
        VOLUME_NORMAL,
        VOLUME_FAILED,
        VOLUME_DEGRADED,
        VOLUME_VERIFYING,
        VOLUME_REBUILDING,
        VOLUME_MIGRATING,
        VOLUME_INITIALIZING,
    }; 
}
