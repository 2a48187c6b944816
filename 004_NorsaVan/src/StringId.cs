namespace NorsaVan
{
    /// <summary>
    /// LCD row numbers used when OOBEMonitor writes a row directly.
    /// </summary>
    public static class StringId
    {
        public const int HostName = 0;
        public const int IpAddress = 1;
    }
}
