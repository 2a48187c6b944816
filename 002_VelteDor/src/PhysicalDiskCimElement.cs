/*
 * Models one physical disk read from WMI. Load copies the raw properties into public fields. It
 * then derives placement facts from other shared lists: the virtual disk list, the disk list for
 * partial disks, and the virtual-disk, storage-pool and storage-subsystem associations. The
 * derived flags depend on the order of steps in Load, because later steps read flags set by
 * earlier ones. Enum helpers convert WMI uint16 codes and fall back to a default when reading
 * fails. The array helpers return at least one entry, so index 0 can be read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using WDSoftwareServicesLib;
using static VelteDor.Base;

namespace VelteDor
{
	/// <summary>
	/// Keyed by ObjectId. Enum fields take the WMI numeric codes by direct cast, so a code an enum
	/// does not list is kept as its raw number.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint", Justification = "The parameter represents a uint per the MOF WMI class definition, which is the type used/maintained by the the WMI interface, so using uint here is the cleanest way to interact with the WMI interface.")]
	public class PhysicalDiskCimElement : CimElement
	{
		#region Fields
		/// <summary>
		/// Filled from an array property, so one disk can report several reasons at once.
		/// </summary>
		public enum CannotPoolReasonEnum
		{
			Unknown = 0,
			Other = 1,
			InAPool = 2,
			NotHealthy = 3,
			RemovableMedia = 4,
			InUseByCluster = 5,
			Offline = 6,
			InsufficientCapacity = 7,
			SpareDisk = 8,
			ReservedBySubsystem = 9,
			Reserved = 10
		};

		/// <summary>
		/// Codes 0 to 17 are followed by three higher values. GetOperatingStatus returns Reserved,
		/// not Unknown, when the property cannot be read.
		/// </summary>
		public enum OperatingStatusEnum
		{
			Unknown = 0,
			NotAvailable = 1,
			Servicing = 2,
			Starting = 3,
			Stopping = 4,
			Stopped = 5,
			Aborted = 6,
			Dormant = 7,
			Completed = 8,
			Migrating = 9,
			Emigrating = 10,
			Immigrating = 11,
			Snapshotting = 12,
			ShuttingDown = 13,
			InTest = 14,
			Transitioning = 15,
			InService = 16,
			Reserved = 17,
			Initializing = 0x9001,
			Rebuilding = 0x9002,
			Verifying = 0x9004
		}

		/// <summary>
		/// Filled from an array property; Dump shows only its first entry.
		/// </summary>
		public enum OperationalStatusEnum
		{
			Unknown = 0,
			Other = 1, // This actually means "Unavailable"
			OK = 2,
			Degraded = 3,
			Stressed = 4,
			PredictiveFailure = 5,
			Error = 6,
			NonRecoverableError = 7,
			Starting = 8,
			Stopping = 9,
			Stopped = 10,
			InService = 11,
			NoContact = 12,
			LostCommunication = 13,
			Aborted = 14,
			Dormant = 15,
			SupportingEntityInError = 16,
			Completed = 17,
			PowerMode = 18,
			Relocating = 19
		};

		/// <summary>
		/// Unknown is 5, not 0, so a zero code reads as Healthy. GetHealthStatus also falls back to
		/// Unknown on a read failure.
		/// </summary>
		public enum HealthStatusEnum
		{
			Healthy = 0,
			Warning = 1,
			Unhealthy = 2,
			Unknown = 5
		};

		public enum CategoryEnum
		{
			Unknown = 0,
			Preferred = 1,
			Supported = 2,
			Blacklisted = 3,
			Unsupported = 4,
			JBOD = 5,
			SystemDisk = 6,
			Uninitialized_WrongFormat = 7,
			Uninitialized_SMARTFailed = 8,
			Unallocated = 9,
			SATA = 10
		};

		public enum UsageEnum
		{
			Unknown = 0,
			DataStore = 1,
			ManualSelect = 2,
			HotSpare = 3,
			Retired = 4	// Set by StorageLib.dll only
		}

		/// <summary>
		/// NORVENOR_PhysicalDisk.RequestStateChange sends these values to WMI as ushort, so they
		/// must match the provider's codes.
		/// </summary>
		public enum RequestedStateEnum
		{
			Unknown = 0,	// Not part of MSDN
			Enabled = 2,
			Disabled = 3,	// Enabling this option will cause Windows Storage Stack APIs to fail.
			Shutdown = 4,
			NoChange = 5,
			EnabledOffline = 6,
			Test = 7,
			Deffered = 8,
			Quiesce = 9,
			Reboot = 10,
			Reset = 11
		}

		public string FriendlyName = string.Empty;
		public ulong AllocatedSize = 0;
		public bool CanPool = false;
		/// <summary>
		/// Starts as a one-element Unknown array so element 0 can be read before Load runs.
		/// </summary>
		public PhysicalDiskCimElement.CannotPoolReasonEnum[] CannotPoolReason = new PhysicalDiskCimElement.CannotPoolReasonEnum[] { CannotPoolReasonEnum.Unknown };
		public PhysicalDiskCimElement.CategoryEnum Category = PhysicalDiskCimElement.CategoryEnum.Unknown;
		public bool IsData = false;
		public ushort DataPort = 0;
		public bool IsPartial = false;
		public bool JBODMode = false;
		public PhysicalDiskCimElement.HealthStatusEnum HealthStatus = PhysicalDiskCimElement.HealthStatusEnum.Unknown;
		public string Model = string.Empty;
		public string ObjectId = string.Empty;
		public PhysicalDiskCimElement.OperatingStatusEnum OperatingStatus = PhysicalDiskCimElement.OperatingStatusEnum.Unknown;
		/// <summary>
		/// Same one-element Unknown default as CannotPoolReason.
		/// </summary>
		public PhysicalDiskCimElement.OperationalStatusEnum[] OperationalStatus = new PhysicalDiskCimElement.OperationalStatusEnum[] { PhysicalDiskCimElement.OperationalStatusEnum.Unknown };
		public string SerialNumber = string.Empty;
		public ulong Size = 0;
		public ushort Temperature = 0;
		public string UniqueId = string.Empty;
		public PhysicalDiskCimElement.UsageEnum Usage = PhysicalDiskCimElement.UsageEnum.Unknown;
		public string DeviceId = string.Empty;
		public PhysicalDiskCimElement.RequestedStateEnum RequestedState = PhysicalDiskCimElement.RequestedStateEnum.Unknown;
		public bool ConsentToUse = false;
		public bool BootFromDisk = false;
		/// <summary>
		/// Derived in Load: true unless the disk is a boot or virtual disk, and then cleared if an
		/// assigned storage pool association exists.
		/// </summary>
		public bool IsPhysicalDiskUnassigned = false;
		public bool IsStoragePoolUnassigned = false;
		public bool IsVirtualDisk = false;
		/// <summary>
		/// Load sets this to the associated pool's FriendlyName, or leaves it as Primordial when
		/// there is no association.
		/// </summary>
		public string StoragePool = string.Empty;
		public bool SupportsJBOD = false;
		/// <summary>
		/// Stays at its enum default until Load sets it from the first entry of the pool's
		/// OperationalStatus array.
		/// </summary>
		public StoragePoolCimElement.OperationalStatusEnum StoragePoolOperationalStatus;
		#endregion

		#region Creation/Loading/Debug
		// Default constructor.  Allows assignment in an initializer
		public PhysicalDiskCimElement()
			: base()
		{}

		// Allows CimElement derived objects to be constructed from a ManagementObject which will have its properties
		// mapped to this CimElement derived type's public fields.
		public PhysicalDiskCimElement(System.Management.ManagementObject mo)
			: base(mo)
		{ }

		/// <summary>
		/// Returns ObjectId, which stays empty until Load or an initializer sets it.
		/// </summary>
		public override System.Object GetPrimaryKey()
		{
			return (ObjectId);
		}

		/// <summary>
		/// Reads the raw properties first, then derives IsVirtualDisk, BootFromDisk, pool
		/// assignment and JBOD support in that order, because pool assignment starts from the boot
		/// and virtual results. Any exception is logged and stops Load at that point: fields
		/// already set keep their new values and the rest keep their old ones.
		/// </summary>
		public override void Load(System.Management.ManagementObject mo)
		{
			try
			{
				AllocatedSize = GetUInt64Val(mo, "AllocatedSize");
				CanPool = GetBoolVal(mo, "CanPool");
				Category = GetCategory(mo, "Category");
				CannotPoolReason = GetCannotPoolReason(mo, "CannotPoolReason");
				FriendlyName = GetStringVal(mo, "FriendlyName");
				IsPartial = GetBoolVal(mo, "IsPartial");
				JBODMode = GetBoolVal(mo, "JBODMode");
				HealthStatus = GetHealthStatus(mo, "HealthStatus");
				Model = GetStringVal(mo, "Model");
				ObjectId = GetIdVal(mo, "ObjectId");
				OperatingStatus = GetOperatingStatus(mo, "OperatingStatus");
				OperationalStatus = GetOperationalStatus(mo, "OperationalStatus");
				SerialNumber = GetStringVal(mo, "SerialNumber");
				Size = GetUInt64Val(mo, "Size");
				Temperature = GetUInt16Val(mo, "Temperature");
				UniqueId = GetStringVal(mo, "UniqueId");
				Usage = GetUsage(mo, "Usage");
				DeviceId = GetStringVal(mo, "DeviceId");
				IsData = GetBoolVal(mo, "IsData");
				RequestedState = GetRequestedState(mo, "RequestedState");
				ConsentToUse = GetBoolVal(mo, "ConsentToUse");
				// DataPort is read only for data disks; otherwise it keeps its current value,
				// which is 0 by default.
				if (IsData)
					DataPort = GetUInt16Val(mo, "DataPort");

				// Determine if this is a virtual or boot disk.  We just assume it's a physical disk if none of these conditions are true
				NORVENOR_VirtualDisk virtualDiskList = NORVENOR_VirtualDisk.GetInstance();
				// This uses the shared singleton list, so every PhysicalDiskCimElement is compared
				// against the same set of virtual disks.
				virtualDiskList.Load(false);
				IsVirtualDisk = false;
				foreach (VirtualDiskCimElement virtualDisk in virtualDiskList.Values)
				{
					// Substring test: a virtual disk whose ObjectId contains this disk's UniqueId
					// marks the disk as virtual, and the first hit ends the search.
					if (virtualDisk.ObjectId.Contains(UniqueId))
					{
						IsVirtualDisk = true;
						break;
					}
				}

				BootFromDisk = false;
				// Partial disks take BootFromDisk from the disk list, matched by serial number;
				// other disks take it from the virtual disk association.
				if (IsPartial)
				{
					// If a disk has been offlined, the virtual disk enumeration returned as part of this object will *not*
					// be associated with the disk, causing it to (erroneously) appear as a dinamically assigned physical disk instead
					// of the Boot disk.  To work around this problem, look to the disk enumeration for association of this disk as the
					// boot device.  The disk list includes the virtual disk which corresponds to this disk and may return meaningful
					// information.
					DiskCimElement diskInfo = GetDiskInfo(SerialNumber);
					// When no serial number matches, BootFromDisk stays false.
					if (diskInfo != null)
						BootFromDisk = diskInfo.BootFromDisk;
				}
				else
				{
					// A new association list is created and loaded on each call instead of using a
					// shared instance.
					NORVENOR_VirtualDiskToPhysicalDisk virtualDiskToPhysicalDiskList = new NORVENOR_VirtualDiskToPhysicalDisk();
					virtualDiskToPhysicalDiskList.Load();
					// Each associated element is cast to VirtualDiskCimElement; any other type
					// throws and ends Load through the outer catch. A single boot virtual disk is
					// enough to set BootFromDisk.
					List<CimElement> virtualDiskToPhysicalDiskAssociation = virtualDiskToPhysicalDiskList.GetPrimary(this.ObjectId);
					foreach (CimElement element in virtualDiskToPhysicalDiskAssociation)
					{
						VirtualDiskCimElement virtualDisk = (VirtualDiskCimElement)element;
						if (virtualDisk.BootFromDisk)
						{
							BootFromDisk = true;
							break;
						}
					}
				}

				// Determine if physical disk is assigned to a pool
				if (BootFromDisk || IsVirtualDisk)
					IsPhysicalDiskUnassigned = false;
				else
					IsPhysicalDiskUnassigned = true;

				// Initialize some fields that are only available for SDS managed storage pool assignement.  In this
				// scenerio, storage pools are likely unavailable as they have be bough offline but are unassigned
				// since they aren't allocated yet.
				StoragePool = "Primordial";
				// The pool fields are reset on every Load, so a disk that no longer has a pool
				// association shows Primordial and unassigned.
				IsStoragePoolUnassigned = true;
				StoragePoolOperationalStatus = StoragePoolCimElement.OperationalStatusEnum.Unknown;
				NORVENOR_StoragePoolToPhysicalDisk storagePoolToPhysicalDiskList = NORVENOR_StoragePoolToPhysicalDisk.GetInstance();
				storagePoolToPhysicalDiskList.Load(false);
				if (null != storagePoolToPhysicalDiskList)
				{
					// Each associated pool overwrites the pool fields, and the loop stops at the
					// first assigned pool. Example: with pools A unassigned, B assigned and C, the
					// fields end with B's values. If no pool is assigned, they hold the last
					// pool's values.
					List<CimElement> storagePoolToPhysicalDiskAssociation = storagePoolToPhysicalDiskList.GetPrimary(ObjectId);
					foreach (CimElement element in storagePoolToPhysicalDiskAssociation)
					{
						StoragePoolCimElement storagePool = (StoragePoolCimElement)element;
						StoragePool = storagePool.FriendlyName;
						IsStoragePoolUnassigned = storagePool.Unassigned;
						// An empty status array keeps the Unknown value set above.
						if (storagePool.OperationalStatus.Length > 0)
						{
							// In this scenario, we are relevant if status is {unknown, offline}, a pool is in the process of
							// creation and in all other scenarios posing a threat to data loss
							StoragePoolOperationalStatus = storagePool.OperationalStatus[0];
						}
						// An assigned pool marks the disk as assigned even when the boot and
						// virtual checks did not.
						if (!IsStoragePoolUnassigned)
						{
							IsPhysicalDiskUnassigned = false;	// Sometimes an inconsistent state exists where the physical disk is
							// unassigned, but the storage pool to physical disk association exists.
							break;
						}
					}

					// If JBOD mode is supported then get the JBOD state
					NORVENOR_StorageSubsystemToPhysicalDisk storageSubsystemPhysicalDiskList = NORVENOR_StorageSubsystemToPhysicalDisk.GetInstance();
					storageSubsystemPhysicalDiskList.Load(false);
					if (null != storageSubsystemPhysicalDiskList)
					{
						List<CimElement> storageSubsystemPhysicalDiskAssociation = storageSubsystemPhysicalDiskList.GetPrimary(ObjectId);
						foreach (CimElement element in storageSubsystemPhysicalDiskAssociation)
						{
							StorageSubsystemCimElement storageSubsystem = (StorageSubsystemCimElement)element;
							// With several associated subsystems the last one's flag wins. With
							// none, SupportsJBOD keeps its earlier value, because Load never
							// resets it.
							SupportsJBOD = storageSubsystem.SupportsJBOD;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Except("PhysicalDiskCimInfo.Load() exception: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Returns the first disk in the shared disk list whose SerialNumber equals serialNumber,
		/// ignoring case, or null when none does.
		/// </summary>
		private DiskCimElement GetDiskInfo(string serialNumber)
		{
			NORVENOR_Disk diskList = NORVENOR_Disk.GetInstance();
			diskList.Load(false);
			DiskCimElement diskInfo = null;
			foreach (KeyValuePair<object, CimElement> diskPair in diskList)
			{
				DiskCimElement info = (DiskCimElement)diskPair.Value;
				if (String.Compare(serialNumber, info.SerialNumber, true) == 0)
				{
					diskInfo = info;
					break;
				}
			}
			return (diskInfo);
		}

		/// <summary>
		/// Formats one line per disk. Only the first OperationalStatus entry is shown, or Unknown
		/// when the array is null or empty. Negative widths left-align fields; for example, Size is
		/// padded to 14 characters.
		/// </summary>
		public override string Dump()
		{
			PhysicalDiskCimElement.OperationalStatusEnum operationalStatus =
				PhysicalDiskCimElement.OperationalStatusEnum.Unknown;
			if (OperationalStatus != null && OperationalStatus.Length > 0)
			{
				operationalStatus = OperationalStatus[0];
			}
			return
					string.Format("{0,-13}\tSize={1,-14}\tJBODMode={2,-5} IsPartial={3,-5} OpStatus={4} IsVirtualDisk={5,-5} " +
					"BootFromDisk={6,-5} Model={7} SerialNum={8} " +
					"StoragePool={9} SPOpStatus={10} SPUnassigned={11} PDUnassigned={12} CanPool={13} Usage={14} Category={15} " +
					"IsData={16} DataPort={17} Temperature={18}",
					FriendlyName, Size, JBODMode, IsPartial, operationalStatus, IsVirtualDisk, BootFromDisk, Model, SerialNumber,
					StoragePool, StoragePoolOperationalStatus, IsStoragePoolUnassigned, IsPhysicalDiskUnassigned, CanPool, Usage, Category,
					IsData, DataPort, Temperature) +
					System.Environment.NewLine;
		}
		#endregion

		#region Helpers
		/// <summary>
		/// A read failure gives Reserved here, while the other single-value helpers fall back to
		/// Unknown.
		/// </summary>
		protected PhysicalDiskCimElement.OperatingStatusEnum GetOperatingStatus(System.Management.ManagementObject mo, string fieldName)
		{
			try { return ((PhysicalDiskCimElement.OperatingStatusEnum)GetUInt16Val(mo, fieldName)); }
			catch { return (PhysicalDiskCimElement.OperatingStatusEnum.Reserved); }
		}

		/// <summary>
		/// Converts the uint16 array one entry at a time. A null or empty array becomes a single
		/// Unknown entry, so a returned array always has at least one element.
		/// </summary>
		protected PhysicalDiskCimElement.OperationalStatusEnum[] GetOperationalStatus(System.Management.ManagementObject mo, string fieldName)
		{
			PhysicalDiskCimElement.OperationalStatusEnum[] operationalStatus = null;
			ushort[] serverOperationalStatus = GetUInt16ArrayVal(mo, fieldName);
			if (serverOperationalStatus != null && serverOperationalStatus.Length > 0)
			{
				operationalStatus = new PhysicalDiskCimElement.OperationalStatusEnum[serverOperationalStatus.Length];
				for (int i = 0; i < serverOperationalStatus.Length; ++i)
				{
					// A failed conversion replaces only that entry with Unknown and keeps the
					// rest.
					try {
						operationalStatus[i] = (PhysicalDiskCimElement.OperationalStatusEnum)serverOperationalStatus[i];
					}
					catch (Exception ex)
					{
						Log.Except("Exception in PhysicalDiskCimElement.GetOperationalStatus() name={0}: {1}. Unable to parse enum value {2}", fieldName, ex.Message, serverOperationalStatus[i]);
						operationalStatus[i] = PhysicalDiskCimElement.OperationalStatusEnum.Unknown;
					}
				}
			}
			else
			{
				operationalStatus = new PhysicalDiskCimElement.OperationalStatusEnum[1];
				operationalStatus[0] = PhysicalDiskCimElement.OperationalStatusEnum.Unknown;
			}
			return (operationalStatus);
		}

		/// <summary>
		/// Unlike the helpers below, this one logs the failure before returning Unknown.
		/// </summary>
		protected PhysicalDiskCimElement.HealthStatusEnum GetHealthStatus(System.Management.ManagementObject mo, string fieldName)
		{
			try { return ((PhysicalDiskCimElement.HealthStatusEnum)GetUInt16Val(mo, fieldName)); }
			catch (Exception ex)
			{
				Log.Except("Exception in PhysicalDiskCimElement.GetHealthStatus name={0}: {1}", fieldName, ex.Message);
				return (PhysicalDiskCimElement.HealthStatusEnum.Unknown);
			}
		}

		/// <summary>
		/// Same shape as GetOperationalStatus: one enum per array entry, and a single Unknown for a
		/// null or empty array.
		/// </summary>
		protected PhysicalDiskCimElement.CannotPoolReasonEnum[] GetCannotPoolReason(System.Management.ManagementObject mo, string fieldName)
		{
			PhysicalDiskCimElement.CannotPoolReasonEnum[] cannotPoolReason = null;
			ushort[] serverCannotPoolReason = GetUInt16ArrayVal(mo, fieldName);
			if (serverCannotPoolReason != null && serverCannotPoolReason.Length > 0)
			{
				cannotPoolReason = new PhysicalDiskCimElement.CannotPoolReasonEnum[serverCannotPoolReason.Length];
				for (int i = 0; i < serverCannotPoolReason.Length; ++i)
				{
					try {
						cannotPoolReason[i] = (PhysicalDiskCimElement.CannotPoolReasonEnum)serverCannotPoolReason[i];
					}
					catch (Exception ex)
					{
						Log.Except("Exception in PhysicalDiskCimElement.GetCannotPoolReason() name={0}: {1}. Unable to parse enum value {2}", fieldName, ex.Message, serverCannotPoolReason[i]);
						cannotPoolReason[i] = PhysicalDiskCimElement.CannotPoolReasonEnum.Unknown;
					}

				}
			}
			else
			{
				cannotPoolReason = new PhysicalDiskCimElement.CannotPoolReasonEnum[1];
				cannotPoolReason[0] = PhysicalDiskCimElement.CannotPoolReasonEnum.Unknown;
			}
			return (cannotPoolReason);
		}

		/// <summary>
		/// Failures return Unknown without logging, as they do in GetCategory and
		/// GetRequestedState.
		/// </summary>
		protected PhysicalDiskCimElement.UsageEnum GetUsage(System.Management.ManagementObject mo, string fieldName)
		{
			try { return ((PhysicalDiskCimElement.UsageEnum)GetUInt16Val(mo, fieldName)); }
			catch { return (PhysicalDiskCimElement.UsageEnum.Unknown); }
		}

		protected PhysicalDiskCimElement.CategoryEnum GetCategory(System.Management.ManagementObject mo, string fieldName)
		{
			try { return ((PhysicalDiskCimElement.CategoryEnum)GetUInt16Val(mo, fieldName)); }
			catch { return (PhysicalDiskCimElement.CategoryEnum.Unknown); }
		}

		protected PhysicalDiskCimElement.RequestedStateEnum GetRequestedState(System.Management.ManagementObject mo, string fieldName)
		{
			try { return ((PhysicalDiskCimElement.RequestedStateEnum)GetUInt16Val(mo, fieldName)); }
			catch { return (PhysicalDiskCimElement.RequestedStateEnum.Unknown); }
		}

		#endregion
	}
}
