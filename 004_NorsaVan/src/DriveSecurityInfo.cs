/*
 * Security state of one drive, identified by serial: support, enabled, frozen and locked flags,
 * master password ID, security mode and enhanced-erase support.
 */
namespace NorsaVan
{
    public class DriveSecurityInfo
    {
        public string serial { get; set; }
        public bool supported { get; set; }
        public bool enabled { get; set; }
        public bool frozen { get; set; }
        public bool locked { get; set; }
        public bool masterPasswordIdSupported { get; set; }
        public ushort masterPasswordId { get; set; }
        public DriveSecurityMode mode { get; set; }
        public bool enhancedEraseSupported { get; set; }
    }
}
