/*
 * Holds the NORVENOR_PartitionToVirtualDisk associations from the \root\WD_Technologies WMI
 * namespace, shared process-wide through GetInstance. The constructor gives the base list the
 * association class and, for each end, a class, a property name and a key property: partitions
 * keyed by DiskId and virtual disks keyed by ObjectId.
 */
namespace VelteDor
{
	public class NORVENOR_PartitionToVirtualDisk : CimAssociationList
	{
		#region Singleton Pattern
		/// <summary>
		/// Double-checked locking: the unlocked test skips the lock once the list exists, and the
		/// second test inside the lock stops two racing threads from each building one.
		/// </summary>
		public static NORVENOR_PartitionToVirtualDisk GetInstance()
		{
			if (_instance == null)
			{
				lock (lockObject)
				{
					if (_instance == null)
						_instance = new NORVENOR_PartitionToVirtualDisk();
				}
			}
			return (_instance);
		}
		#endregion

		#region Enums
		#endregion

		#region Classes
		#endregion

		#region Fields
		private static string Namespace = "\\root\\WD_Technologies";
		private static string AssociationClass = "NORVENOR_PartitionToVirtualDisk";
		private static string PrimaryClass = "NORVENOR_Partition";
		private static string PrimaryField = "Partition";
		private static string PrimaryClassKey = "DiskId";
		private static string SecondaryClass = "NORVENOR_VirtualDisk";
		private static string SecondaryField = "VirtualDisk";
		private static string SecondaryClassKey = "ObjectId";

		// Singleton pattern
		private static NORVENOR_PartitionToVirtualDisk _instance = null;
		private static object lockObject = new object();
		#endregion

		#region Creation/Enumeration
		// Default constructor.  Enumerates instances of this association on construction.
		public NORVENOR_PartitionToVirtualDisk()
			: base(Namespace, AssociationClass, PrimaryClass, PrimaryField, PrimaryClassKey, SecondaryClass, SecondaryField, SecondaryClassKey)
		{
		}
		#endregion
	}
}
