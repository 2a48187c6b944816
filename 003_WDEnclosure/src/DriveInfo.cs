/*
 * Holds one drive's reported state in settable properties: its bay and data port, a health status
 * and category from PhysicalDiskCimElement's enums, its identity, capacity and temperature. The
 * constructor gives every property except Model a starting value.
 */
using VelteDor;

namespace WDEnclosure
{
    public class DriveInfo
    {
        #region -- Public Data --
        public DriveInfo()
        {
            Name = string.Empty;
            Bay = 0;
            IsData = false;
            DataPort = 0;
            // New instances start as Warning and SATA rather than a neutral value, so
            // unset records read as real states.
            Status = PhysicalDiskCimElement.HealthStatusEnum.Warning;
            SerialNumber = string.Empty;
            Capacity = 0;
            Category = PhysicalDiskCimElement.CategoryEnum.SATA;
            Temperature = 0;
        }
        public string Name { get; set; }
        public int Bay { get; set; }
        public bool IsData { get; set; }
        public int DataPort { get; set; }

        public PhysicalDiskCimElement.HealthStatusEnum Status { get; set; }
       
        public string SerialNumber { get; set; }
        /// <summary>
        /// The constructor does not set Model, so it stays null until a caller assigns it.
        /// </summary>
        public string Model { get; set; }

        public ulong Capacity { get; set; }
        public PhysicalDiskCimElement.CategoryEnum Category { get; set; }

        public int Temperature { get; set; }

        #endregion
    }
}
