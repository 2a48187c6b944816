/*
 * Wraps the WMI association class NORVENOR_StorageJobToAffectedStorageObject in the
 * \root\WD_Technologies namespace as a CimAssociationList. Its primary end is NORVENOR_StorageJob,
 * named by field StorageJob, and its secondary end is NORVENOR_StorageObject, named by field
 * AffectedStorageObject; both ends are matched on ObjectId. Callers share one instance, built on
 * first use through GetInstance.
 */
namespace VelteDor
{
    using System.Management;
    using WDSoftwareServicesLib;

    public class NORVENOR_StorageJobToAffectedStorageObject : CimAssociationList
    {
        static private string Namespace = "\\root\\WD_Technologies";

        static private string AssociationClass = "NORVENOR_StorageJobToAffectedStorageObject";
        static private string PrimaryClass = "NORVENOR_StorageJob";
        static private string PrimaryField = "StorageJob";
        static private string PrimaryClassKey = "ObjectId";
        static private string SecondaryClass = "NORVENOR_StorageObject";
        static private string SecondaryField = "AffectedStorageObject";
        static private string SecondaryClassKey = "ObjectId";

        static NORVENOR_StorageJobToAffectedStorageObject _instance = null;
        static object lockObject = new object();

        static public NORVENOR_StorageJobToAffectedStorageObject GetInstance()  // Singelton
        {
            // The check without the lock lets every call after the first skip locking. The second
            // check, inside the lock, stops two threads that both saw null from each building an
            // instance.
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                        _instance = new NORVENOR_StorageJobToAffectedStorageObject();
                }
            }
            return _instance;
        }

        public NORVENOR_StorageJobToAffectedStorageObject()
            : base(Namespace, AssociationClass, PrimaryClass, PrimaryField, PrimaryClassKey, 
                        SecondaryClass, SecondaryField, SecondaryClassKey)
        { }
    }
}
