namespace BSSDashboard
{
    public static class CommonCode
    {
        /// <summary>
        /// Bytes as binary terabytes with two decimals, e.g. 2199023255552 gives "2.00 TiB".
        /// </summary>
        public static string FormatStorageCapacity_TiB(long bytes)
        {
            return string.Format("{0:0.00} TiB", bytes / 1099511627776.0);
        }
    }
}
