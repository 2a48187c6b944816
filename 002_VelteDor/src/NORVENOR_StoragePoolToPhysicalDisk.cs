/*
 * Wraps the WMI association NORVENOR_StoragePoolToPhysicalDisk from \root\WD_Technologies as a
 * CimAssociationList. It links NORVENOR_StoragePool, through field StoragePool, to
 * NORVENOR_PhysicalDisk, through field PhysicalDisk, and keys each end by ObjectId. GetInstance
 * hands out one shared instance that is created when first requested.
 */
namespace VelteDor
{
    using System.Management;
    using WDSoftwareServicesLib;

    public class NORVENOR_StoragePoolToPhysicalDisk : CimAssociationList
    {
        static private string Namespace = "\\root\\WD_Technologies";

        static private string AssociationClass = "NORVENOR_StoragePoolToPhysicalDisk";
        static private string PrimaryClass = "NORVENOR_StoragePool";
        static private string PrimaryField = "StoragePool";
        static private string PrimaryClassKey = "ObjectId";
        static private string SecondaryClass = "NORVENOR_PhysicalDisk";
        static private string SecondaryField = "PhysicalDisk";
        static private string SecondaryClassKey = "ObjectId";

        static NORVENOR_StoragePoolToPhysicalDisk _instance = null;
        static object lockObject = new object();

        static public NORVENOR_StoragePoolToPhysicalDisk GetInstance()  // Singelton
        {
            // The first check avoids the lock once the instance exists. The check repeated under
            // the lock makes racing first callers end up with the same object.
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                        _instance = new NORVENOR_StoragePoolToPhysicalDisk();
                }
            }
            return _instance;
        }

        public NORVENOR_StoragePoolToPhysicalDisk()
            : base(Namespace, AssociationClass, PrimaryClass, PrimaryField, PrimaryClassKey, 
                        SecondaryClass, SecondaryField, SecondaryClassKey)
        { }
    }
}
