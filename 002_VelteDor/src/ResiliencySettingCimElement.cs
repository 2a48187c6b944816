/*
 * Reads NORVENOR_ResiliencySetting instances from \root\WD_Technologies into
 * ResiliencySettingCimElement objects that hold a name and an ObjectId. The ObjectId also serves
 * as the primary key. NORVENOR_ResiliencySetting is the CimElementList for that class, and
 * GetInstance shares a single instance of it.
 */
namespace VelteDor
{
    using System;
    using System.Management;
    using WDSoftwareServicesLib;

    public class ResiliencySettingCimElement : CimElement
    {
        /// <summary>
        /// Both fields start empty, so an element that was never loaded reports an empty name and
        /// an empty key.
        /// </summary>
        public string Name = string.Empty;
        public string ObjectId = string.Empty;

        public ResiliencySettingCimElement()
            : base()
        { }

        public ResiliencySettingCimElement(ManagementObject mo)
            : base(mo)
        { }

        public override object GetPrimaryKey()
        {
            return ObjectId;
        }

        // Load a CIM instance into a CimElement
        public override void Load(ManagementObject mo)
        {
            // A failed read is logged and swallowed, so Load returns normally. If the ObjectId
            // read throws, Name has already been updated.
            try
            {
                Name = Base.GetStringVal(mo, "Name");
                ObjectId = Base.GetIdVal(mo, "ObjectId");
            }
            catch (Exception ex)
            {
                Log.Except("ResiliencySettingCimInfo.Load() exception: {0}", ex.Message);
            }
        }

        private DiskCimElement GetDiskInfo(string serialNumber)
        {
            // Looks the serial number up by key in the shared NORVENOR_Disk list. The explicit
            // cast throws InvalidCastException if the entry found is of another type.
            NORVENOR_Disk norvenorDisk = NORVENOR_Disk.GetInstance();

            return (DiskCimElement)norvenorDisk.GetByKey(serialNumber);
        }

        public override string Dump()
        {
            return string.Format("{0}", Name) + Environment.NewLine;
        }
    }

    public class NORVENOR_ResiliencySetting : CimElementList
    {
        static private string Namespace = "\\root\\WD_Technologies";
        static private string Class = "NORVENOR_ResiliencySetting";
        static private string Query = "Select * from " + Class;

        static NORVENOR_ResiliencySetting _instance = null;
        static object lockObject = new object();

        static public NORVENOR_ResiliencySetting GetInstance()  // Singelton
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                        _instance = new NORVENOR_ResiliencySetting();
                }
            }
            return _instance;
        }

        public NORVENOR_ResiliencySetting()
            : base(Namespace, Class)
        { }
    }
}
