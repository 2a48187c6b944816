using WDSystemConfig;
using System;
using System.Collections.Generic;

namespace WDEnclosure
{
	#region interfaces

	/// <summary>
	/// SENSOR interface.  Every sensor should implement this.
	/// </summary>
	public interface ISensor : IDisposable
	{
		/// <summary>
		/// Get all values of the sensor.
		/// </summary>
		bool GetValues(out List<SensorInfo> info);

		/// <summary>
		/// Get value from info.
		/// </summary>
		bool GetValue(SensorInfo info, out int value);

		/// <summary>
		/// Verify that sensor responded correctly to action on certain items.
		/// </summary>
		bool Verify(string itemName, int value, string actionName, string rangeName, out bool outcome);

		/// <summary>
		/// Unlike the single-value overload, this one takes no input value and hands back the
		/// readings it checked as well as one outcome per check, through the two out lists.
		/// </summary>
		bool Verify(string itemName, string actionName, string rangeName, out List<bool> outcomeList, out List<SensorInfo> infoList);

		/// <summary>
		/// This overload takes the readings from the caller in infoList rather than returning them,
		/// so earlier results from GetValues or the other Verify can be checked again.
		/// </summary>
		bool Verify(string itemName, List<SensorInfo> infoList, string actionName, string rangeName, out List<bool> outcomeList);

		/// <summary>
		/// Get the name as it is defined in the config file (systemconfig.xml).
		/// </summary>
		string GetSensorName();

		/// <summary>
		/// Get the type (LED, GPIORW, etc) as defined in the config file
		/// </summary>
		ItemType GetSensorType();

		/// <summary>
		/// GetMin, GetMax and GetMinDelta all return int, the same type GetValue reports.
		/// </summary>
		int GetMin();
		int GetMax();
		int GetMinDelta();
	}  // end of interface ISensor


	/// <summary>
	/// EFFECTOR interface.  Every effector should implement this.
	/// </summary>
	public interface IEffector : ISensor
	{
		/// <summary>
		/// Set value to the item corresponding to effector.
		/// </summary>
		bool SetValue(string actionName);
	} // end of interface IEffector

	#endregion
	#region enums

	/// <summary>
	/// Values defining the possible LED IDs.
	/// </summary>
	public enum LedId
	{
		/// <summary>Invalid, or not found LED.
		/// </summary>
		INVALID_LED = 0
		, SYSTEM0_LED		// System LED
		, SATA0_LED			// SATA 0 LED
		, SATA1_LED			// SATA 1 LED
		, SATA2_LED			// SATA 2 LED
		, SATA3_LED			// SATA 3 LED
		, SATA4_LED			// SATA 4 LED
		, SATA5_LED			// SATA 5 LED
		, SATA6_LED			// SATA 6 LED
		, SATA7_LED			// SATA 7 LED
	}

	/// <summary>
	/// Values defining the current system status.
	/// </summary>
	public enum EnclosureComponentStatus
	{
        /// <summary>
        /// Unknown component status (e.g., unrecognized type).
        /// </summary>
        ENCLOSURE_COMPONENT_UNKNOWN = 0,
		/// <summary>
		/// Normal component state.
		/// </summary>
		ENCLOSURE_COMPONENT_NORMAL,
		/// <summary>
		/// Warning component state.
		/// </summary>
		ENCLOSURE_COMPONENT_WARNING,
		/// <summary>
		/// Critical component state.
		/// </summary>
		ENCLOSURE_COMPONENT_CRITICAL
	}//end of enum EnclosureComponentStatus
	
	/// <summary>
	/// Values identifying the valid states a LED can be in.
	/// </summary>
	public enum LedState { LED_STATE_OFF, LED_STATE_PRIMARY, LED_STATE_SECONDARY
	, LED_STATE_PRIMARY_BLINK, LED_STATE_SECONDARY_BLINK };

	#endregion

}//end of namespace WDEnclosure
