/*
 * Wraps the WMI association NORVENOR_StoragePoolToResiliencySetting in \root\WD_Technologies as a
 * CimAssociationList. A NORVENOR_StoragePool, in field StoragePool, is paired with a
 * NORVENOR_ResiliencySetting, in field ResiliencySetting, and each end is keyed by ObjectId. One
 * shared instance is built lazily by GetInstance.
 */
namespace VelteDor
{
    using System.Management;
    using WDSoftwareServicesLib;

    public class NORVENOR_StoragePoolToResiliencySetting : CimAssociationList
    {
        static private string Namespace = "\\root\\WD_Technologies";

        static private string AssociationClass = "NORVENOR_StoragePoolToResiliencySetting";
        static private string PrimaryClass = "NORVENOR_StoragePool";
        static private string PrimaryField = "StoragePool";
        static private string PrimaryClassKey = "ObjectId";
        static private string SecondaryClass = "NORVENOR_ResiliencySetting";
        static private string SecondaryField = "ResiliencySetting";
        static private string SecondaryClassKey = "ObjectId";

        static NORVENOR_StoragePoolToResiliencySetting _instance = null;
        static object lockObject = new object();

        static public NORVENOR_StoragePoolToResiliencySetting GetInstance()  // Singelton
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                        _instance = new NORVENOR_StoragePoolToResiliencySetting();
                }
            }
            return _instance;
        }

        /// <summary>
        /// The eight strings reach the base in a fixed order: the namespace and association class,
        /// then the class, field and key of the primary end, then the same three for the secondary
        /// end.
        /// </summary>
        public NORVENOR_StoragePoolToResiliencySetting()
            : base(Namespace, AssociationClass, PrimaryClass, PrimaryField, PrimaryClassKey,
                        SecondaryClass, SecondaryField, SecondaryClassKey)
        { }
    }
}
