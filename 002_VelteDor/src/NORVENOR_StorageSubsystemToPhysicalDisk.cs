/*
 * Describes the association that links storage subsystem objects to physical disk objects in the
 * same WMI namespace, for the shared CimAssociationList base. The constructor passes that base
 * three groups of names: the association class, then each endpoint class with the association
 * property that points at it and the key property used to identify it. GetInstance returns one
 * lazily created shared instance. The public constructor still allows separate, independently
 * loaded lists.
 */
using System.Management;
using WDSoftwareServicesLib;

namespace VelteDor
{
    public class NORVENOR_StorageSubsystemToPhysicalDisk : CimAssociationList
    {
        private static string Namespace = "\\root\\LanteLio";
        private static string AssociationClass = "NORVENOR_StorageSubsystemToPhysicalDisk";
        private static string PrimaryClass = "NORVENOR_StorageSubsystem";
        private static string PrimaryField = "StorageSubsystem";
        private static string PrimaryClassKey = "ObjectId";
        private static string SecondaryClass = "NORVENOR_PhysicalDisk";
        private static string SecondaryField = "PhysicalDisk";
        private static string SecondaryClassKey = "ObjectId";

        private static NORVENOR_StorageSubsystemToPhysicalDisk _instance = null;
        private static object lockObject = new object();

        /// <summary>
        /// The first null test skips the lock once the instance exists, and the second test inside
        /// the lock stops two threads that both saw null from each building an instance.
        /// </summary>
        public static NORVENOR_StorageSubsystemToPhysicalDisk GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new NORVENOR_StorageSubsystemToPhysicalDisk();
                    }
                }
            }
            return _instance;
        }

        public NORVENOR_StorageSubsystemToPhysicalDisk() : base(Namespace, AssociationClass, PrimaryClass, PrimaryField, PrimaryClassKey, SecondaryClass, SecondaryField, SecondaryClassKey)
        {
        }
    }
}
