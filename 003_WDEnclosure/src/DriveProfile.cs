/*
 * Pairs a drive's serial and model with a profile name and data port, built either empty or from
 * all four values at once.
 */
namespace WDEnclosure
{
    public class DriveProfile
    {
        #region -- Public Data --
        public DriveProfile()
        {
            Serial = string.Empty;
            Model = string.Empty;
            Profile = string.Empty;
            // DataPort starts at -1 here, while DriveInfo starts its DataPort at 0.
            DataPort = -1;
        }

        public DriveProfile(string serial, string model, string profile, int dataPort)
        {
            Serial = serial;
            Model = model;
            Profile = profile;
            DataPort = dataPort;
        }

        public string Serial { get; set; }
        public string Model { get; set; }
        public string Profile { get; set; }
        public int DataPort { get; set; }
        
        #endregion
    }
}
