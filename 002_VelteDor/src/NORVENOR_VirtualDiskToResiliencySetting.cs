/*
 * Describes the association between virtual disks and the resiliency setting objects linked to
 * them, giving CimAssociationList the association class, both endpoint classes, the property
 * pointing at each and the ObjectId key of each. GetInstance returns a lazily created instance
 * shared across the process, built once behind a double-checked lock, and the constructor adds no
 * behaviour of its own.
 */
using System.Management;
using WDSoftwareServicesLib;

namespace VelteDor
{
    public class NORVENOR_VirtualDiskToResiliencySetting : CimAssociationList
    {
        private static string Namespace = "\\root\\LanteLio";
        private static string AssociationClass = "NORVENOR_VirtualDiskToResiliencySetting";
        private static string PrimaryClass = "NORVENOR_VirtualDisk";
        private static string PrimaryField = "VirtualDisk";
        private static string PrimaryClassKey = "ObjectId";
        private static string SecondaryClass = "NORVENOR_ResiliencySetting";
        private static string SecondaryField = "ResiliencySetting";
        private static string SecondaryClassKey = "ObjectId";

        private static NORVENOR_VirtualDiskToResiliencySetting _instance = null;
        private static object lockObject = new object();

        public static NORVENOR_VirtualDiskToResiliencySetting GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new NORVENOR_VirtualDiskToResiliencySetting();
                    }
                }
            }
            return _instance;
        }

        public NORVENOR_VirtualDiskToResiliencySetting() :
            base(Namespace, AssociationClass, PrimaryClass, PrimaryField, PrimaryClassKey, SecondaryClass, SecondaryField, SecondaryClassKey)
        {
        }
    }
}
