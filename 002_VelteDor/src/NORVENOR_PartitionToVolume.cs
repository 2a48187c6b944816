/*
 * Holds the NORVENOR_PartitionToVolume associations from the \root\WD_Technologies WMI namespace,
 * shared through GetInstance. The constructor gives the base list the association class and, for
 * each end, a class, a property name and a key property: partitions keyed by DiskId and volumes
 * keyed by ObjectId.
 */
namespace VelteDor
{
	public class NORVENOR_PartitionToVolume : CimAssociationList
	{
		#region Singleton Pattern
		/// <summary>
		/// The unlocked null test skips the lock once the list exists, and the inner test keeps two
		/// racing threads from both constructing one.
		/// </summary>
		public static NORVENOR_PartitionToVolume GetInstance()
		{
			if (_instance == null)
			{
				lock (lockObject)
				{
					if (_instance == null)
						_instance = new NORVENOR_PartitionToVolume();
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
		private static string AssociationClass = "NORVENOR_PartitionToVolume";
		private static string PrimaryClass = "NORVENOR_Partition";
		private static string PrimaryField = "Partition";
		private static string PrimaryClassKey = "DiskId";
		private static string SecondaryClass = "NORVENOR_Volume";
		private static string SecondaryField = "Volume";
		private static string SecondaryClassKey = "ObjectId";

		// Singleton pattern
		private static NORVENOR_PartitionToVolume _instance = null;
		private static object lockObject = new object();
		#endregion

		#region Creation/Enumeration
		// Default constructor.  Enumerates instances of this association on construction.
		public NORVENOR_PartitionToVolume()
			: base(Namespace, AssociationClass, PrimaryClass, PrimaryField, PrimaryClassKey, SecondaryClass, SecondaryField, SecondaryClassKey)
		{
		}
		#endregion
	}
}
