using System;
using System.Linq;

using WDSoftwareServicesLib;
using static VelteDor.Base;

namespace VelteDor
{
	/// <summary>
	/// One partition read from the WD_Technologies management namespace, keyed by its disk id and
	/// byte offset.
	/// </summary>
	public class PartitionCimElement : CimElement
	{
		#region Fields
		/// <summary>
		/// Values are cast straight from the service's number, so any number not listed here is
		/// kept as a bare enum value rather than mapped to Unknown.
		/// </summary>
		public enum OperationalStatusEnum
		{
			Unknown = 0,
			Online = 1,
			NoMedia = 3,	// DriveLetter updates to off line state regardless of media state
			Offline = 4,	// DriveLetter updates to off line state regardless of media state
			Failed = 5,	// Google: "`Failed` indicates the Disk or Volume is failed. Incipient hardware (SMART) failures will cause the Disk to be `Failed`"
		};

		public string DiskId = string.Empty;
		public char DriveLetter = ' ';
		public string Guid = string.Empty;
		public uint DiskNumber = 0;
		public bool IsActive = false;
		public bool IsBoot = false;
		public bool IsHidden = false;
		public bool IsOffline = false;
		public bool IsReadOnly = false;
		public bool IsShadowCopy = false;
		public bool IsSystem = false;
		public UInt64 Offset = 0;
		public OperationalStatusEnum OperationalStatus = OperationalStatusEnum.Unknown;
		public UInt64 Size = 0;

		#endregion

		#region Creation/Loading/Debug
		// Default constructor.  Allows assignment in an initializer
		public PartitionCimElement()
			: base()
		{}

		// Allows CimElement derived objects to be constructed from a ManagementObject which will have its properties
		// mapped to this CimElement derived type's public fields.
		public PartitionCimElement(System.Management.ManagementObject mo)
			: base(mo)
		{ }

		public override System.Object GetPrimaryKey()
		{
			// Disk id alone is not unique because one disk holds several partitions, so the offset
			// is added. For example, disk "D1" at offset 1048576 gives "D1,Offset=1048576".
			return string.Format("{0},Offset={1}", DiskId, Offset);
		}

		public override void Load(System.Management.ManagementObject mo)
		{
			try
			{
				Offset = GetUInt64Val(mo, "Offset");
				DiskId = GetIdVal(mo, "DiskId");
				DriveLetter = GetCharVal(mo, "DriveLetter");
				DiskNumber = GetUInt32Val(mo, "DiskNumber");
				IsActive = GetBoolVal(mo, "IsActive");
				IsBoot = GetBoolVal(mo, "IsBoot");
				IsHidden = GetBoolVal(mo, "IsHidden");
				IsOffline = GetBoolVal(mo, "IsOffline");
				IsReadOnly = GetBoolVal(mo, "IsReadOnly");
				IsShadowCopy = GetBoolVal(mo, "IsShadowCopy");
				IsSystem = GetBoolVal(mo, "IsSystem");
				// Offset is read a second time here; both reads come from the same property.
				Offset = GetUInt64Val(mo, "Offset");
				OperationalStatus = GetOperationalStatus(mo, "OperationalStatus");
				Size = GetUInt64Val(mo, "Size");
			}
			catch (Exception ex)
			{
				// A failed read is only logged, so fields after the failing one keep their
				// defaults and the element stays partly loaded.
				Log.Except("PartitionCimInfo.Load() exception: {0}", ex.Message);
			}
		}

		public override string Dump()
		{
			return
				string.Format("DriveLetter={0} DiskNumber={1} IsActive={2} IsBoot={3} IsHidden={4} IsOffline={5} " +
					"IsReadOnly={6} IsShadowCopy={7} IsSystem={8} OpStatus={9} Size={10}",
					DriveLetter, DiskNumber, IsActive, IsBoot, IsHidden, IsOffline, IsReadOnly, IsShadowCopy, IsSystem,
					OperationalStatus, Size) +
				System.Environment.NewLine;
		}
		#endregion

		#region Helpers
		private PartitionCimElement.OperationalStatusEnum GetOperationalStatus(System.Management.ManagementObject mo, string fieldName)
		{
			// A plain enum cast does not throw on an unknown number, so the catch only covers a
			// failed property read.
			try { return ((PartitionCimElement.OperationalStatusEnum)GetUInt16Val(mo, fieldName)); }
			catch (Exception ex)
			{
				Log.Except("Exception in PartitionCimElement.GetOperationalStatus name={0}: {1}", fieldName, ex.Message);
				return (PartitionCimElement.OperationalStatusEnum.Unknown);
			}
		}
		#endregion
	}
}
