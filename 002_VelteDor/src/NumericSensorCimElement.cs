/*
 * Wraps one sensor instance read from a management object. Load copies its raw properties, turns
 * the coded fields into enums through the static lookup helpers, and then derives ActualReading
 * from CurrentReading and UnitModifier. Text-valued fields (state, device id) are matched by
 * position against string tables, so each table's order must equal the numeric values of its enum.
 * Numeric codes are cast straight to their enum. GetPrimaryKey and Dump only read fields that Load
 * filled, so they are meaningful only after Load has run.
 */
using WDSoftwareServicesLib;
using System;
using System.Collections.Generic;
using System.Management;

namespace VelteDor
{
    /// <summary>
    /// Readings are kept as a scaled integer plus a power-of-ten modifier, as in the instance data;
    /// ActualReading is the only field computed rather than read.
    /// </summary>
    public class NumericSensorCimElement : CimElement
    {
        public NumericSensorCimElement()
            : base()
        { }

        public NumericSensorCimElement(ManagementObject mo) 
            : base(mo)
        { }

        /// <summary>
        /// DeviceID stays null until Load sets it, so elements that were never loaded all share a
        /// null key.
        /// </summary>
        public override Object GetPrimaryKey()
        {
            return DeviceID;
        }

        /// <summary>
        /// Every read runs inside one try block. If any read throws, the message is logged, fields
        /// set before it keep their values, the rest stay at their defaults, and ActualReading is
        /// not computed.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                BaseUnits = NumericSensorCimElement.GetBaseUnit(mo, "BaseUnits");
                Caption = Base.GetStringVal(mo, "Caption");
                CurrentReading = Base.GetIntVal(mo, "CurrentReading");
                CurrentState = NumericSensorCimElement.GetState(mo, "CurrentState");
                Description = Base.GetStringVal(mo, "Description");
                DeviceID = Base.GetStringVal(mo, "DeviceID");
                // DeviceType is not read as its own property; it comes from looking up the
                // DeviceId text in DeviceTypeList, and an id not in the table gives Unknown.
                DeviceType = NumericSensorCimElement.GetDeviceType(mo, "DeviceId");
                Hysteresis = Base.GetUIntVal(mo, "Hysteresis");
                LowerThresholdNonCritical = Base.GetIntVal(mo, "LowerThresholdNonCritical");
                LowerThresholdCritical = Base.GetIntVal(mo, "LowerThresholdCritical");
                LowerThresholdFatal = Base.GetIntVal(mo, "LowerThresholdFatal");
                Name = Base.GetStringVal(mo, "Name");
                RateUnits = NumericSensorCimElement.GetRateUnit(mo, "RateUnits");
                SensorType = NumericSensorCimElement.GetSensorType(mo, "SensorType");
                UnitModifier = Base.GetIntVal(mo, "UnitModifier");
                UpperThresholdNonCritical = Base.GetIntVal(mo, "UpperThresholdNonCritical");
                UpperThresholdCritical = Base.GetIntVal(mo, "UpperThresholdCritical");
                UpperThresholdFatal = Base.GetIntVal(mo, "UpperThresholdFatal");

                // This runs last because it needs both CurrentReading and UnitModifier. Math.Pow
                // works in double and the product is narrowed to float. For example,
                // CurrentReading 5 with UnitModifier 3 gives 5 * 1000 = 5000, and 42 with
                // UnitModifier 0 stays 42.
                ActualReading = (float)(CurrentReading * Math.Pow(10, UnitModifier));
            }
            catch (Exception e)
            {
                Log.Except("NumericSensorCimElement.Load() exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Lower thresholds are printed fatal, critical, non-critical, then CurrentReading, then
        /// upper thresholds non-critical, critical, fatal, so the line runs from the most extreme
        /// lower bound to the most extreme upper bound.
        /// </summary>
        public override string Dump()
        {
            return String.Format("Name={0} SensorType={1} ActualReading={2} {3} CurrentState={4} LowerThreshold=({5},{6},{7}) CurrentReading={8} UpperThreshold=({9},{10},{11}) DeviceType={12}",
                Name,
                SensorType,
                ActualReading,
                BaseUnits,
                CurrentState,
                LowerThresholdFatal,
                LowerThresholdCritical,
                LowerThresholdNonCritical,
                CurrentReading,
                UpperThresholdNonCritical,
                UpperThresholdCritical,
                UpperThresholdFatal,
                DeviceType) + Environment.NewLine;

        }



        //
        // MSFT_NumericSensor Data Properties:
        //
        public enum BaseUnitEnum : int
        {
            /// <summary>
            /// GetBaseUnit casts the numeric BaseUnits code straight to this enum, so each name
            /// must keep its number; a code above 65 still casts without error and just has no
            /// name.
            /// </summary>
            Unknown = 0,
            Other = 1,
            DegreesC = 2,
            DegreesF = 3,
            DegreesK = 4,
            Volts = 5,
            Amps = 6,
            Watts = 7,
            Joules = 8,
            Coulombs = 9,
            VA = 10,
            Lumens = 11,
            Lumens2 = 12,
            Lux = 13,
            Candelas = 14,
            KPa = 15,
            PSI = 16,
            Newtons = 17,
            CFM = 18,
            RPM = 19,
            Hertz = 20,
            Seconds = 21,
            Minutes = 22,
            Hours = 23,
            Days = 24,
            Weeks = 25,
            Mils = 26,
            Inches = 27,
            Feet = 28,
            CubicInches = 29,
            CibocfFeet = 30,
            Meters = 31,
            CubicCentimeters = 32,
            CubicMeters = 33,
            Liters = 34,
            FluidOunces = 35,
            Radians = 36,
            Steradians = 37,
            Revolutions = 38,
            Cycles = 39,
            Gravities = 40,
            Ounces = 41,
            Pounds = 42,
            FootPounds = 43,
            OunceInches = 44,
            Gauss = 45,
            Gilberts = 46,
            Henries = 47,
            Farads = 48,
            Ohms = 49,
            Siemens = 50,
            Moles = 51,
            Becquerels = 52,
            PPM = 53,
            Decibels = 54,
            DbA = 55,
            DbC = 56,
            Grays = 57,
            Sieverts = 58,
            ColorTemperature = 59,
            Bits = 60,
            Bytes = 61,
            Words = 62,
            DoubleWords = 63,
            QuadWords = 64,
            Percentage = 65,
        };
        public BaseUnitEnum BaseUnits { get; set; }

        public string Caption { get; set; }

        public int CurrentReading { get; set; }

        /// <summary>
        /// Each value is the index of its text in PossibleStateList; GetState depends on this, so
        /// reordering or inserting a member in either place shifts every later state.
        /// </summary>
        public enum StateEnum : int
        {
            OK = 0,
            N_A = 1,
            AtOrBelowLowerNonCriticalThreshold = 2,
            AtOrBelowLowerCriticalThreshold = 3,
            AtOrBelowLowerNonRecoverableThreshold = 4,
            AtOrAboveUpperNonCriticalThreshold = 5,
            AtOrAboveUpperCriticalThreshold = 6,
            AtOrAboveUpperNonRecoverableThreshold = 7,
            Unknown = 8
        };
        /// <summary>
        /// Matched case-insensitively against the CurrentState text. The final "Unknown" entry sits
        /// at index 8, so a reported "Unknown" and a failed match give the same result.
        /// </summary>
        static List<String> PossibleStateList = new List<string>()
            {
                "OK",                                       // 0x0
                "N/A",                                      // 0x1
                "at or below lower non-critical threshold", // 0x2
                "at or below lower critical threshold",     // 0x3
                "at or below lower non-recoverable threshold", //0x4
                "at or above upper non-critical threshold", // 0x5
                "at or above upper critical threshold",     // 0x6
                "at or above upper non-recoverable threshold", // 0x7
                "Unknown"
            };
        /// <summary>
        /// Scans the table in order and stops at the first case-insensitive match. For example, "AT
        /// OR ABOVE UPPER CRITICAL THRESHOLD" matches index 6 and returns
        /// AtOrAboveUpperCriticalThreshold; no match or a throwing read returns Unknown.
        /// </summary>
        public static StateEnum GetState(ManagementBaseObject mo, String fieldName)
        {
            StateEnum state = StateEnum.Unknown;
            try
            {
                string sVal = Base.GetStringVal(mo, fieldName);
                for (int i = 0; i < PossibleStateList.Count; i++)
                {
                    if (String.Compare(PossibleStateList[i], sVal, true) == 0)
                    {
                        state = (StateEnum)i;
                        break;
                    }
                }
            }
            catch
            {
                state = StateEnum.Unknown;
            }
            return state;
        }

        public StateEnum CurrentState { get; set; }

        public string Description { get; set; }

        public string DeviceID { get; set; }

        /// <summary>
        /// Numeric values are positions in DeviceTypeList; Unknown is 27, one past the last table
        /// index, so it never collides with a matched entry.
        /// </summary>
        public enum DeviceTypeEnum : int
        {
            CPU1 = 0,
            CPU2 = 1,
            SystemBoard1 = 2,
            SystemBoard2_Peripheral = 3,
            SystemBoard3_PCH = 4,
            SystemBoard4_10G = 5,
            FAN1 = 6,
            FAN2 = 7,
            FAN3 = 8,
            FAN4 = 9,
            FAN5 = 10,
            FAN6 = 11,
            FANA = 12,
            FANB = 13,
            VTT = 14,
            CPU1_Vcore = 15,
            CPU2_Vcore = 16,
            VDIMM_AB = 17,
            VDIMM_CD = 18,
            VDIMM_EF = 19,
            VDIMM_GH = 20,
            SystemBoard13_Voltage_33V = 21,
            SystemBoard14_Voltage_Plus33VSB = 22,
            SystemBoard15_Voltage_5V = 23,
            SystemBoard16_Voltage_Plus5VSB = 24,
            SystemBoard17_Voltage_12V = 25,
            SystemBoard18_Voltage_VBAT = 26,
            Unknown = 27
        };

        /// <summary>
        /// Has 27 entries, indexes 0 through 0x1A, each compared case-insensitively with the whole
        /// id string, so a partial or longer id does not match.
        /// </summary>
        static List<String> DeviceTypeList = new List<string>()
            {
                "1.0.32", // 0x0
                "2.0.32", // 0x1
                "17.0.32",  // 0x2
                "18.0.32",  // 0x3
                "10.0.32",  // 0x4
                "11.0.32",  // 0x5
                "65.0.32",  // 0x6
                "66.0.32",  // 0x7
                "67.0.32",  // 0x8
                "68.0.32",  // 0x9
                "69.0.32",  // 0xA
                "70.0.32",  // 0xB
                "71.0.32",  // 0xC
                "72.0.32",  // 0xD
                "48.0.32",  // 0xE
                "33.0.32",  // 0xF
                "34.0.32",  // 0x10
                "97.0.32",  // 0x11
                "98.0.32",  // 0x12
                "99.0.32",  // 0x13
                "100.0.32", // 0x14
                "51.0.32",  // 0x15
                "52.0.32",  // 0x16
                "53.0.32",  // 0x17
                "54.0.32",  // 0x18
                "55.0.32",  // 0x19
                "56.0.32"   // 0x1A
            };
        /// <summary>
        /// Linear search that returns the first matching index cast to DeviceTypeEnum; an unmatched
        /// value or a failed read leaves Unknown.
        /// </summary>
        public static DeviceTypeEnum GetDeviceType(ManagementBaseObject mo, String fieldName)
        {
            DeviceTypeEnum devType = DeviceTypeEnum.Unknown;
            try
            {
                String sVal = Base.GetStringVal(mo, fieldName);
                for (int i = 0; i < DeviceTypeList.Count; i++)
                {
                    if (String.Compare(DeviceTypeList[i], sVal, true) == 0)
                    {
                        devType = (DeviceTypeEnum)i;
                        break;
                    }
                }
            }
            catch
            {
                devType = DeviceTypeEnum.Unknown;
            }
            return devType;
        }
        public DeviceTypeEnum DeviceType { get; set; }

        public uint Hysteresis { get; set; }

        public int LowerThresholdNonCritical { get; set; }
 
        public int LowerThresholdCritical { get; set; }

        public int LowerThresholdFatal { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// GetRateUnit casts the numeric code straight to this enum; None doubles as its fallback
        /// because there is no Unknown member.
        /// </summary>
        public enum RateUnitEnum : int
        {
            None = 0,
            PerMicrosecond = 1,
            PerMillisecond = 2,
            PerSecond = 3,
            PerMinute = 4,
            PerHour = 5,
            PerDay = 6,
            PerWeek = 7,
            PerMonth = 8,
            PerYear = 9
        };
        public RateUnitEnum RateUnits { get; set; }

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
        /// The UInt16 code is cast without a range check, so a code above 11 gives an unnamed value
        /// that Dump prints as a number; only an exception from the read gives Unknown.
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
        public SensorTypeEnum SensorType { get; set; }

        /// <summary>
        /// This is the power of ten applied to CurrentReading; negative values add decimal places,
        /// e.g. -2 turns 1234 into 12.34.
        /// </summary>
        public int UnitModifier { get; set; }

        public int UpperThresholdNonCritical { get; set; }

        public int UpperThresholdCritical { get; set; }

        public int UpperThresholdFatal { get; set; }

        /// <summary>
        /// Uses the same direct cast as GetSensorType, so the enum numbers must keep matching the
        /// codes in the instance data; a failed read gives Unknown.
        /// </summary>
        public static BaseUnitEnum GetBaseUnit(ManagementBaseObject mo, String fieldName)
        {
            try
            {
                return (BaseUnitEnum)Base.GetUInt16Val(mo, fieldName);
            }
            catch
            {
                return BaseUnitEnum.Unknown;
            }
        }

        /// <summary>
        /// Falls back to None because RateUnitEnum has no Unknown member, so an absent rate and an
        /// unreadable one look alike.
        /// </summary>
        public static RateUnitEnum GetRateUnit(ManagementBaseObject mo, String fieldName)
        {
            try
            {
                return (RateUnitEnum)Base.GetUInt16Val(mo, fieldName);
            }
            catch
            {
                return RateUnitEnum.None;
            }
        }

        //floating point value formatted in (UnitModifier):
        //For example, if UnitModifier contained -1 and the BaseUnits property contained 'Degrees C' and the CurrentReading property were set to 1234, you would know that your CurrentReading property is actually set to 123.4 degrees C.
        //ActualReading = CurrentReading * 10^UnitModifier;
        //CurrentReading = ActualReading / 10^UnitModifier;
        public float ActualReading { get; set; }
    }
};
