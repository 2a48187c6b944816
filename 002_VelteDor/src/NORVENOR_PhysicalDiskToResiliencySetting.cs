/*
 * Holds the NORVENOR_PhysicalDiskToResiliencySetting associations from the \root\WD_Technologies
 * WMI namespace, one list shared through GetInstance. The constructor gives the base list the
 * association class and, for each end, a class, a property name and a key property; physical disks
 * and resiliency settings are both keyed by ObjectId.
 */
namespace VelteDor
{
	public class NORVENOR_PhysicalDiskToResiliencySetting : CimAssociationList
	{
		#region Singleton Pattern
		/// <summary>
		/// Lazily creates the shared list with double-checked locking; the inner null test stops
		/// two threads that pass the outer test together from each constructing a list.
		/// </summary>
		public static NORVENOR_PhysicalDiskToResiliencySetting GetInstance()
		{
			if (_instance == null)
			{
				lock (lockObject)
				{
					if (_instance == null)
						_instance = new NORVENOR_PhysicalDiskToResiliencySetting();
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
		private static string AssociationClass = "NORVENOR_PhysicalDiskToResiliencySetting";
		private static string PrimaryClass = "NORVENOR_PhysicalDisk";
		private static string PrimaryField = "PhysicalDisk";
		private static string PrimaryClassKey = "ObjectId";
		private static string SecondaryClass = "NORVENOR_ResiliencySetting";
		private static string SecondaryField = "ResiliencySetting";
		private static string SecondaryClassKey = "ObjectId";

		// Singleton pattern
		private static NORVENOR_PhysicalDiskToResiliencySetting _instance = null;
		private static object lockObject = new object();
		#endregion

		#region Creation/Enumeration
		// Default constructor.  Enumerates instances of this association on construction.
		public NORVENOR_PhysicalDiskToResiliencySetting()
			: base(Namespace, AssociationClass, PrimaryClass, PrimaryField, PrimaryClassKey, SecondaryClass, SecondaryField, SecondaryClassKey)
		{
		}
		#endregion
	}
}
