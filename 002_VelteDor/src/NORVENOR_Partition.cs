namespace VelteDor
{
	/// <summary>
	/// Process-wide list of NORVENOR_Partition instances; reach it through GetInstance so every caller
	/// shares one cache.
	/// </summary>
	public class NORVENOR_Partition : CimElementList
	{
		#region Singleton Pattern
		public static NORVENOR_Partition GetInstance()
		{
			// Double-checked lock so that concurrent first calls build only one instance.
			if (_instance == null)
			{
				lock (lockObject)
				{
					if (_instance == null)
						_instance = new NORVENOR_Partition();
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
		private static string Class = "NORVENOR_Partition";
		private static string Query = "Select * from " + Class;

		// Singleton pattern
		private static NORVENOR_Partition _instance = null;
		private static object lockObject = new object();
		#endregion

		#region Creation/Enumeration
		// Default constructor.  Enumerates instances of this association on construction.
		public NORVENOR_Partition()
			: base(Namespace, Class)
		{
		}
		#endregion
	}
}
