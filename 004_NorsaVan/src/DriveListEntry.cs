/*
 * Enums for a drive list entry: its kind of match and its list category.
 */
namespace NorsaVan
{
    public enum DriveListEntryType
    {
        TYPE_CONSTANT = 0,
        TYPE_RE
    };


    public enum DriveListEntryCategory
    {
        CATEGORY_PREFERRED = 0,
        CATEGORY_SUPPORTED,
        CATEGORY_BLACKLISTED
    };
}
