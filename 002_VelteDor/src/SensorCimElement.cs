/*
 * Wraps one discrete sensor instance. Load reads its text properties, turns CurrentState into a
 * list of states, maps OtherSensorTypeDescription to an enum by text match, and maps SensorType by
 * a direct numeric cast. Unlike the numeric sensor element it holds no reading or thresholds. Dump
 * and GetPrimaryKey use only fields that Load set.
 */
using WDSoftwareServicesLib;
using System;
using System.Collections.Generic;
using System.Management;

namespace VelteDor
{
    public class SensorCimElement : CimElement
    {
        public SensorCimElement()
            : base()
        { }

        public SensorCimElement(ManagementObject mo) 
            : base(mo)
        { }

        public override Object GetPrimaryKey()
        {
            return DeviceID;
        }

        /// <summary>
        /// All reads share one try block: a failure is logged and later fields keep their defaults.
        /// CurrentState stays null if the Caption read throws before GetState runs.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                Caption = Base.GetStringVal(mo, "Caption");
                CurrentState = GetState(mo, "CurrentState");
                Description = Base.GetStringVal(mo, "Description");
                DeviceID = Base.GetStringVal(mo, "DeviceID");
                Name = Base.GetStringVal(mo, "Name");

                OtherSensorTypeDescription = SensorCimElement.GetOtherSensorType(mo, "OtherSensorTypeDescription");

                SensorType = SensorCimElement.GetSensorType(mo, "SensorType");
            }
            catch (Exception e)
            {
                Log.Except("SensorCimElement.Load() exception: {0}", e.Message);
            }
        }

        public override string Dump()
        {
            // CurrentState is joined with commas; for example, a list holding PresenceDetected and
            // PredictiveFailure prints as "PresenceDetected,PredictiveFailure".
            return String.Format("Name={0} SensorType={1} OtherSensorTypeDescription={2} CurrentState={3}", Name, SensorType, OtherSensorTypeDescription, String.Join(",", CurrentState)) + Environment.NewLine;
        }


    //
    // MSFT_Sensor Data Properties:
    //
    public String Caption;
    /// <summary>
    /// Each value is the index of its text in PossibleStateList; the two must stay in the same
    /// order.
    /// </summary>
    public enum StateEnum : int
        {
            Deasserted = 0,
            N_A = 1,
            PresenceDetected = 2,
            PowerSupplyFailureDetected = 3,
            PredictiveFailure = 4,
            PowerSupplyInputLost = 5,
            PowerSupplyInputLostOrOutOfRange = 6,
            PowerSupplyInputOutOfRangeButPresent = 7,
            ConfigurationError = 8,
            UnspecifiedState7 = 9,
            UnspecifiedState8 = 10,
            UnspecifiedState9 = 11,
            UnspecifiedState10 = 12,
            UnspecifiedState11 = 13,
            UnspecifiedState12 = 14,
            UnspecifiedState13 = 15,
            UnspecifiedState14 = 16,
            UnspecifiedState15 = 17,
            Unknown = 18
        };
        /// <summary>
        /// Unlike the other lookups here, these strings are matched with List.IndexOf, so case and
        /// spacing must match exactly.
        /// </summary>
        static List<String> PossibleStateList = new List<string>()
            {
                "Deasserted", // 0x0
                "N/A",        // 0x1
                "Presence detected", // 0x2
                "Power Supply Failure detected",// 0x3
                "Predictive Failure",   // 0x4
                "Power Supply input lost (AC/DC)",  // 0x5
                "Power Supply input lost or out-of-range",   // 0x6
                "Power Supply input out-of-range, but present",  // 0x7
                "Configuration error",   // 0x8
                "unspecified state 7",    // 0x9
                "unspecified state 8",    // 0xA
                "unspecified state 9",    // 0xB
                "unspecified state 10",    // 0xC
                "unspecified state 11",    // 0xD
                "unspecified state 12",    // 0xE
                "unspecified state 13",    // 0xF
                "unspecified state 14",    // 0x10
                "unspecified state 15",    // 0x11
                "Unknown"
            };
        /// <summary>
        /// Splits the text on ';' and keeps each part that matches a table entry, skipping the
        /// rest. For example, "Presence detected;Predictive Failure" yields PresenceDetected and
        /// PredictiveFailure, while "presence detected" yields nothing from the loop. Any exception
        /// is swallowed, and an empty result becomes a single Unknown, so callers always get at
        /// least one entry.
        /// </summary>
        public static List<StateEnum> GetState(ManagementBaseObject mo, String fieldName)
        {
            List<StateEnum> states = new List<StateEnum>();
            try
            {
                // CurrentState=2;3
                // CurrentState=2
                String sVal = Base.GetStringVal(mo, fieldName);
                foreach (String part in sVal.Split(';'))
                {
                    int index = PossibleStateList.IndexOf(part);
                    if (index >= 0)
                    {
                        states.Add((StateEnum)index);
                    }
                }
            }
            catch 
            {
            }
            if (states.Count == 0)
            {
                states.Add(StateEnum.Unknown);
            }
            return states;
        }
        public List<StateEnum> CurrentState;

        public String Description;

        public String DeviceID;

        public String Name;

        /// <summary>
        /// List order gives the OtherSensorTypeEnum values. Matching is case-insensitive, and an
        /// unmatched or unreadable description becomes Undefined at index 3.
        /// </summary>
        static List<String> OtherSensorTypeList = new List<string>()
            {
                "Drive Slot", // 0x0
                "Physical Security", // 0x1
                "Power Supply", // 0x2
                "Undefined"
            };
        public enum OtherSensorTypeEnum : int
        {
            DriveSlot = 0,
            PhysicalSecurity = 1,
            PowerSupply = 2,
            Undefined = 3,
        }
        public static OtherSensorTypeEnum GetOtherSensorType(ManagementBaseObject mo, String fieldName)
        {
            OtherSensorTypeEnum otherSensorType = OtherSensorTypeEnum.Undefined;
            try
            {
                String sVal = Base.GetStringVal(mo, fieldName);
                for (int i = 0; i < OtherSensorTypeList.Count; i++)
                {
                    if (String.Compare(OtherSensorTypeList[i], sVal, true) == 0)
                    {
                        otherSensorType = (OtherSensorTypeEnum)i;
                        break;
                    }
                }
            }
            catch 
            {
                otherSensorType = OtherSensorTypeEnum.Undefined;
            }
            return otherSensorType;
        }
        public OtherSensorTypeEnum OtherSensorTypeDescription;

        public enum SensorTypeEnum : int
        {
            Unknown = 0,
            Other = 1,
            Temperature = 2,
            Voltage = 3,
            Current =4,
            Tachometer = 5,
            Counter = 6,
            Switch = 7,
            Lock = 8,
            Humidity = 9,
            SmokeDetection = 10,
            Presence = 11
        };
        /// <summary>
        /// The UInt16 code is cast with no range check, so any number passes through; only a failed
        /// read gives Unknown.
        /// </summary>
        public static SensorTypeEnum GetSensorType(ManagementBaseObject mo, String fieldName)
        {
            try
            {
                return (SensorTypeEnum)Base.GetUInt16Val(mo, fieldName);
            }
            catch
            {
                return SensorTypeEnum.Unknown;
            }
        }
        public SensorTypeEnum SensorType;


    };
}
