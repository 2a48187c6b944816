/*
 * Wraps the NORVENOR_PhysicalDisk WMI class as a shared element list and adds per-disk actions
 * that query \root\WD_Technologies directly. Each action builds a WQL query, runs it with
 * ManagementObjectSearcher, fills the provider method's input parameters and reads ReturnValue,
 * taking zero as success. Failures are logged through Log.Except and returned as false or a
 * sentinel code instead of being thrown. GetPDByUniqueId yields the ManagementObject that
 * RequestStateChange and InitializeNewDrive take as input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using static VelteDor.Base;

using WDSoftwareServicesLib;

namespace VelteDor
{
	/// <summary>
	/// The action methods build their own searchers each time, so they work on live WMI objects and
	/// not on the cached elements of this list.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint", Justification = "Per discussion with Microsoft on this issue, use of uint is unavoidable as StorageLib.dll and WMI interact with it directly.  The StorageLib APIs currently store this type and expect it to be provided in the exact format avaialble via WMI.  Conversion would only add undesired complexity at this time.")]
	public class NORVENOR_PhysicalDisk : CimElementList
	{
		#region Singleton Pattern
		public static NORVENOR_PhysicalDisk GetInstance()
		{
			if (_instance == null)
			{
				lock (lockObject)
				{
					if (_instance == null)
						_instance = new NORVENOR_PhysicalDisk();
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
		private static string Class = "NORVENOR_PhysicalDisk";
		private static string Query = "Select * from " + Class;

		// Singleton pattern
		private static NORVENOR_PhysicalDisk _instance = null;
		private static object lockObject = new object();
		#endregion

		#region Creation/Enumeration
		// Default constructor.  Enumerates instances of this association on construction.
		public NORVENOR_PhysicalDisk()
			: base(Namespace, Class)
		{
		}

		// Escapes a value for use inside a quoted WQL string literal.
		private static string EscapeWqlString(string value)
		{
			// A null value is returned unchanged rather than throwing.
			if (value == null)
				return (value);
			// Backslashes are doubled before quotes are escaped; in the other order, the backslash
			// added for each quote would be doubled as well. Example: a'b\c becomes a\'b\\c.
			return (value.Replace("\\", "\\\\").Replace("'", "\\'"));
		}

		/// <summary>
		/// Turns the location indicator on or off for each disk whose uniqueId matches, and returns
		/// true if at least one invocation returned 0; no match or any exception gives false.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Nothing to do if the Enum fails to enumerate")]
		public bool SetLocationIndicator(string uniqueId, bool enable)
		{
			bool success = false;
			try
			{
				string query = string.Format("SELECT * FROM {0} where uniqueId='{1}'", Class, EscapeWqlString(uniqueId));
				System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(Namespace, query);
				foreach (ManagementObject mo in searcher.Get())
				{
					ManagementBaseObject inParams = mo.GetMethodParameters("SetLocationIndicator");
					inParams["IndicatorOn"] = enable ? 1 : 0;
					ManagementBaseObject outParams = mo.InvokeMethod("SetLocationIndicator", inParams, null);
					// OR-ing keeps success true once any disk succeeds; the uint cast expects
					// ReturnValue boxed as uint, and any other type throws into the catch.
					success |= ((uint)outParams["ReturnValue"] == 0);
				}
			}
			catch (Exception ex)
			{
				Log.Except("Exception in NORVENOR_PhysicalDisk.SetLocationIndicator(): UniqueId={0} enable={1}.  {2}", uniqueId, enable, ex.Message);
			}
			return (success);
		}

		/// <summary>
		/// Enumerates every disk and calls SetJBODMode only where the disk reports a JBODMode
		/// value, that value differs from enable, and its UniqueId is in uniqueIdList. The method
		/// returns true if any call returned 0, so it returns false when all listed disks are
		/// already in the requested mode.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Nothing to do if the Enum fails to enumerate")]
		public bool SetJBODMode(List<string> uniqueIdList, bool enable)
		{
			bool success = false;
			try
			{
				string query = string.Format("SELECT * FROM {0}", Class);
				System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(Namespace, query);
				foreach (ManagementObject mo in searcher.Get())
				{
					if (null != mo["JBODMode"])
					{
						bool currentJBODMode = GetBoolVal(mo, "JBODMode");
						if (currentJBODMode != enable)
						{
							string uniqueId = GetStringVal(mo, "UniqueId");
							// List.Contains uses ordinary string equality, so matching is exact
							// and case-sensitive.
							if (uniqueIdList.Contains(uniqueId))
							{
								ManagementBaseObject inParams = mo.GetMethodParameters("SetJBODMode");
								inParams["enableJBODMode"] = enable ? 1 : 0;
								ManagementBaseObject outParams = mo.InvokeMethod("SetJBODMode", inParams, null);
								success |= ((uint)outParams["ReturnValue"] == 0);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Except("Exception in NORVENOR_PhysicalDisk.SetJBODMode(): enable={0}.  {1}", enable, ex.Message);
			}
			return (success);
		}

		/// <summary>
		/// Works like SetJBODMode but changes every qualifying disk except those in uniqueIdList.
		/// An empty list therefore targets all of them.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Nothing to do if the Enum fails to enumerate")]
		public bool SetJBODModeExcept(List<string> uniqueIdList, bool enable)
		{
			bool success = false;
			try
			{
				string query = string.Format("SELECT * FROM {0}", Class);
				System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(Namespace, query);
				foreach (ManagementObject mo in searcher.Get())
				{
					if (null != mo["JBODMode"])
					{
						bool currentJBODMode = GetBoolVal(mo, "JBODMode");
						if (currentJBODMode != enable)
						{
							string uniqueId = GetStringVal(mo, "UniqueId");
							if (!uniqueIdList.Contains(uniqueId))
							{
								ManagementBaseObject inParams = mo.GetMethodParameters("SetJBODMode");
								inParams["enableJBODMode"] = enable ? 1 : 0;
								ManagementBaseObject outParams = mo.InvokeMethod("SetJBODMode", inParams, null);
								success |= ((uint)outParams["ReturnValue"] == 0);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Except("Exception in NORVENOR_PhysicalDisk.SetJBODModeExcept(): enable={0}.  {1}", enable, ex.Message);
			}
			return (success);
		}

		/// <summary>
		/// Returns the first disk whose UniqueId matches, or null when none matches or the query
		/// fails. A null uniqueId throws in Replace and is swallowed by the general catch, so that
		/// call also returns null.
		/// </summary>
		public static ManagementObject GetPDByUniqueId(string uniqueId)
		{
			try
			{
				uniqueId = uniqueId.Replace("\\", "\\\\").Replace("'", "\\'");
				string query = string.Format("SELECT * FROM {0} Where UniqueId='{1}'", Class, uniqueId);
				System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(Namespace, query);

				foreach (ManagementObject mo in searcher.Get())
					return mo;
			}
			catch (ManagementException ex)
			{
				Log.Except("Exception in NORVENOR_PhysicalDisk.GetPDByUniqueId(): {0}", ex.Message);
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Asks the provider to move pd into the given state and returns true only when ReturnValue
		/// is 0. A null pd returns false without any WMI call.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Nothing to do if the Enum fails to enumerate")]
		public static bool RequestStateChange(ManagementObject pd, PhysicalDiskCimElement.RequestedStateEnum state, bool consentToUse)
		{
			bool success = false;
			if (null == pd) return false;

			try
			{
				string objectId = (string)pd.GetPropertyValue("ObjectId");
				Log.Info("RequestStateChange: pd={0}, state={1}, consent={2}", null == objectId ? "<null>" : objectId
					, state.ToString(), consentToUse);
				ManagementBaseObject inParams = pd.GetMethodParameters("RequestStateChange");
				// The enum is sent as its numeric value, so Unknown goes out as 0.
				inParams["RequestedState"] = (ushort)state;
				inParams["ConsentToUse"] = consentToUse;
				ManagementBaseObject outParams = pd.InvokeMethod("RequestStateChange", inParams, null);
				success |= ((uint)outParams["ReturnValue"] == 0);
			}
			catch (Exception ex)
			{
				Log.Except("Exception in NORVENOR_PhysicalDisk.RequestStateChange(): state={0}. ConsentToUse={1}. {2}", state.ToString(), consentToUse, ex.Message);
			}
			return (success);
		}

		/// <summary>
		/// Runs InitializeNewDrive on pd with the caller's control value and returns the provider's
		/// ReturnValue. A null pd and any exception both return 99, which a caller cannot tell
		/// apart from a provider result of 99.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Nothing to do if the Enum fails to enumerate")]
		public static uint InitializeNewDrive(ManagementObject pd, ushort control)
		{
			uint status = 0;
			if (null == pd) return 99;

			try
			{
				string objectId = (string)pd.GetPropertyValue("ObjectId");
				Log.Info("InitializeNewDrive: pd={0}", null == objectId ? "<null>" : objectId);
				ManagementBaseObject inParams = pd.GetMethodParameters("InitializeNewDrive");
				inParams["control"] = control;
				ManagementBaseObject outParams = pd.InvokeMethod("InitializeNewDrive", inParams, null);
				// status starts at 0, so this OR simply takes the returned code.
				status |= (uint)outParams["ReturnValue"];
			}
			catch (Exception ex)
			{
				Log.Except("Exception in NORVENOR_PhysicalDisk.InitializeNewDrive(): {0}", ex.Message);
				status = 99;
			}
			return (status);
		}
		#endregion
	}
}
