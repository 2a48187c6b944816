/*
 * Loads NORVENOR_StorageObject instances from \root\WD_Technologies into StorageObjectCimElement
 * objects. Each one carries only ObjectId, which is its primary key, and UniqueId.
 * NORVENOR_StorageObject is the CimElementList for that class, built once and shared through
 * GetInstance.
 */
namespace VelteDor
{
    using System;
    using System.Management;
    using WDSoftwareServicesLib;

    public class StorageObjectCimElement : CimElement
    {
        /// <summary>
        /// Neither field has an initializer, so both are null until Load sets them.
        /// </summary>
        public string ObjectId;
        public string UniqueId;

        public StorageObjectCimElement()
            : base()
        { }

        public StorageObjectCimElement(ManagementObject mo)
            : base(mo)
        { }

        public override object GetPrimaryKey()
        {
            return ObjectId;
        }

        // Load a CIM instance into a CimElement
        public override void Load(ManagementObject mo)
        {
            // A failing read is logged and swallowed. If reading ObjectId throws, UniqueId is
            // never read and keeps its previous value.
            try
            {
                ObjectId = Base.GetIdVal(mo, "ObjectId");
                UniqueId = Base.GetStringVal(mo, "UniqueId");
            }
            catch (Exception ex)
            {
                Log.Except("StorageObjectCimElement.Load() exception: {0}", ex.Message);
            }
        }

        public override string Dump()
        {
            // string.Format writes null fields as empty text, so an element that was never loaded
            // prints "ObjectId= UniqueId=".
            return string.Format("ObjectId={0} UniqueId={1}", ObjectId, UniqueId) + Environment.NewLine;
        }
    }

    public class NORVENOR_StorageObject : CimElementList
    {
        static private string Namespace = "\\root\\WD_Technologies";
        static private string Class = "NORVENOR_StorageObject";
        static private string Query = "Select * from " + Class;

        static NORVENOR_StorageObject _instance = null;
        static object lockObject = new object();

        static public NORVENOR_StorageObject GetInstance()  // Singelton
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                        _instance = new NORVENOR_StorageObject();
                }
            }
            return _instance;
        }

        public NORVENOR_StorageObject()
            : base(Namespace, Class)
        { }
    }
}
