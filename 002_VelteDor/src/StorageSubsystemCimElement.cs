/*
 * Reads storage subsystem properties from a ManagementObject into StorageSubsystemCimElement
 * objects: name, serial number, model, JBOD flags, health and operational status, keyed by
 * ObjectId. Load reads the plain properties through the Base readers. It decodes the two status
 * properties with protected helpers that log problems and fall back to Unknown. Dump turns the
 * result into one text line.
 */
namespace VelteDor
{
    using System;
    using System.Management;
    using WDSoftwareServicesLib;

    public class StorageSubsystemCimElement : CimElement
    {
        // OperationalStatusEnum based on https://docs.microsoft.com/en-us/windows/desktop/StorageWMI/msft-storagesubsystem
        public enum OperationalStatusEnum
        {
            /// <summary>
            /// The enum ends at PowerMode (18), two members short of the pool's enum, so a raw 19
            /// or 20 here stays a bare number.
            /// </summary>
            Unknown, Other, OK, Degraded, Stressed, PredictiveFailure, Error, NonRecoverableError,
            Starting, Stopping, Stopped, InService, NoContact, LostCommunication, Aborted, Dormant,
            SupportingEntityInError, Completed, PowerMode
        };

        /// <summary>
        /// Numbered like the pool health enum: 0, 1 and 2 are named, 3 and 4 are not, and Unknown
        /// is 5.
        /// </summary>
        public enum HealthStatusEnum { Healthy = 0, Warning = 1, Unhealthy = 2, Unknown = 5 };

        /// <summary>
        /// These defaults stay in any field that Load had not reached when a read threw.
        /// </summary>
        public string FriendlyName = string.Empty;
        public HealthStatusEnum HealthStatus = HealthStatusEnum.Unknown;
        public bool JBODMode = false;
        public string ObjectId = string.Empty;
        public OperationalStatusEnum[] OperationalStatus = { OperationalStatusEnum.Unknown };
        public string SerialNumber = String.Empty;
        public bool SupportsJBOD = false;
        public string UniqueId = String.Empty;
        public string Model = String.Empty;
        public StorageSubsystemCimElement()
            : base()
        { }

        public StorageSubsystemCimElement(ManagementObject mo)
            : base(mo)
        { }

        public override object GetPrimaryKey()
        {
            return ObjectId;
        }

        // Load a CIM instance into a CimElement
        public override void Load(ManagementObject mo)
        {
            // Reads run in the order listed. If the FriendlyName or JBODMode read throws, ObjectId
            // and every later field keep their defaults. The health helper catches its own errors,
            // so it does not stop the sequence. Any exception that does escape is logged and
            // swallowed.
            try
            {
                FriendlyName = Base.GetStringVal(mo, "FriendlyName");
                JBODMode = Base.GetBoolVal(mo, "JBODMode");
                HealthStatus = GetHealthStatus(mo, "HealthStatus");
                ObjectId = Base.GetIdVal(mo, "ObjectId");
                OperationalStatus = GetOperationalStatus(mo, "OperationalStatus");
                SerialNumber = Base.GetStringVal(mo, "SerialNumber");
                SupportsJBOD = Base.GetBoolVal(mo, "SupportsJBOD");
                UniqueId = Base.GetStringVal(mo, "UniqueId");
                Model = Base.GetStringVal(mo, "Model");
            }
            catch (Exception ex)
            {
                Log.Except("StorageSubsystemCimElement.Load() exception: {0}", ex.Message);
            }
        }

        public override string Dump()
        {
            // Reads element 0 directly. The field default and GetOperationalStatus both supply at
            // least one item.
            OperationalStatusEnum opstatus = OperationalStatus[0];
            // Argument 0 is the newline and is placed last. The line reads: the name, a tab, then
            // the serial number, JBOD support and mode, health and the first status, ending in the
            // newline.
            return
                string.Format("{1}" +
                    "\tSerialNumber{2} SupportJBODMode={3} JBODMode={4}" +
                    " HealthStatus={5} OpStatus={6}{0}",
                     Environment.NewLine, FriendlyName, SerialNumber, SupportsJBOD, JBODMode, HealthStatus, opstatus);
        }

        // Nodes may have different values of allowed enum, but we ignore that
        protected OperationalStatusEnum[] GetOperationalStatus(ManagementObject mo, string fieldName)
        {
            // A null or empty input gives a one-item Unknown array. Otherwise each raw number maps
            // by position from 0 to 18, so 3 becomes Degraded. Larger numbers stay unnamed,
            // because enum casts do not check range.
            OperationalStatusEnum[] resval = null;
            ushort[] opstats = Base.GetUInt16ArrayVal(mo, fieldName);
            if (opstats != null && opstats.Length > 0)
            {
                resval = new OperationalStatusEnum[opstats.Length];
                for (int i = 0; i < opstats.Length; i++)
                {
                    try
                    {
                        resval[i] = (OperationalStatusEnum)opstats[i];
                    }
                    catch (Exception ex)
                    {
                        Log.Except("Exception in StorageSubsystemCimElement.GetOperationalStatus() name={0}: {1}. Unable to parse enum value {2}", fieldName, ex.Message, opstats[i]);
                        resval[i] = OperationalStatusEnum.Unknown;
                    }
                }
            }
            else
            {
                resval = new OperationalStatusEnum[1];
                resval[0] = OperationalStatusEnum.Unknown;
            }
            return resval;
        }

        // Nodes may have different values of allowed enum, but we ignore that
        protected HealthStatusEnum GetHealthStatus(ManagementObject mo, string fieldName)
        {
            // A failed read is logged with the field name and returns Unknown. A raw 1 gives
            // Warning.
            try
            {
                return (HealthStatusEnum)Base.GetUInt16Val(mo, fieldName);
            }
            catch (Exception ex)
            {
                Log.Except("Exception in StorageSubsystemCimElement.GetHealthStatus name={0}: {1}", fieldName, ex.Message);
                return HealthStatusEnum.Unknown;
            }
        }
    }
}
