/*
 * Wraps the WMI association NORVENOR_StoragePoolToVirtualDisk in \root\WD_Technologies as a
 * CimAssociationList. It joins NORVENOR_StoragePool, in field StoragePool, to
 * NORVENOR_VirtualDisk, in field VirtualDisk, and both classes are keyed by ObjectId. GetInstance
 * returns one shared, lazily created instance.
 */
namespace VelteDor
{
    using System.Management;
    using WDSoftwareServicesLib;

    public class NORVENOR_StoragePoolToVirtualDisk : CimAssociationList
    {
        static private string Namespace = "\\root\\WD_Technologies";

        static private string AssociationClass = "NORVENOR_StoragePoolToVirtualDisk";
        static private string PrimaryClass = "NORVENOR_StoragePool";
        static private string PrimaryField = "StoragePool";
        static private string PrimaryClassKey = "ObjectId";
        static private string SecondaryClass = "NORVENOR_VirtualDisk";
        static private string SecondaryField = "VirtualDisk";
        static private string SecondaryClassKey = "ObjectId";

        static NORVENOR_StoragePoolToVirtualDisk _instance = null;
        static object lockObject = new object();

        static public NORVENOR_StoragePoolToVirtualDisk GetInstance()  // Singelton
        {
            // Double-checked locking: calls after creation return without locking, and the inner
            // null check prevents a second instance when the first two calls overlap.
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                        _instance = new NORVENOR_StoragePoolToVirtualDisk();
                }
            }
            return _instance;
        }

        public NORVENOR_StoragePoolToVirtualDisk()
            : base(Namespace, AssociationClass, PrimaryClass, PrimaryField, PrimaryClassKey,
                        SecondaryClass, SecondaryField, SecondaryClassKey)
        { }
    }
}
