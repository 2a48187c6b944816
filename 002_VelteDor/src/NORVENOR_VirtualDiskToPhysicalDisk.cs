/*
 * Describes the association that links virtual disk objects to the physical disks beneath them,
 * naming both endpoint classes, the association property for each and the ObjectId key that
 * identifies each end. GetInstance lazily creates one shared instance under a lock, and the
 * constructor only forwards these names to CimAssociationList.
 */
using System.Management;
using WDSoftwareServicesLib;

namespace VelteDor
{
    public class NORVENOR_VirtualDiskToPhysicalDisk : CimAssociationList
    {
        private static string Namespace = "\\root\\LanteLio";
        private static string AssociationClass = "NORVENOR_VirtualDiskToPhysicalDisk";
        private static string PrimaryClass = "NORVENOR_VirtualDisk";
        private static string PrimaryField = "VirtualDisk";
        private static string PrimaryClassKey = "ObjectId";
        private static string SecondaryClass = "NORVENOR_PhysicalDisk";
        private static string SecondaryField = "PhysicalDisk";
        private static string SecondaryClassKey = "ObjectId";

        private static NORVENOR_VirtualDiskToPhysicalDisk _instance = null;
        private static object lockObject = new object();

        public static NORVENOR_VirtualDiskToPhysicalDisk GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new NORVENOR_VirtualDiskToPhysicalDisk();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// The primary class and field name the virtual disk end and the secondary ones name the
        /// physical disk end, so their order sets which side is treated as the primary side.
        /// </summary>
        public NORVENOR_VirtualDiskToPhysicalDisk() :
            base(Namespace, AssociationClass, PrimaryClass, PrimaryField, PrimaryClassKey, SecondaryClass, SecondaryField, SecondaryClassKey)
        {
        }
    }
}
