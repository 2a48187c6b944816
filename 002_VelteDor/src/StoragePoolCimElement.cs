/*
 * Turns NORVENOR_StoragePool WMI instances into StoragePoolCimElement objects that hold the name,
 * sizes, flags, health and operational status, and prints one aligned line per pool. Load copies
 * the plain properties through the Base readers. It decodes the two status properties with
 * protected helpers that fall back to Unknown. NORVENOR_StoragePool is the CimElementList for the
 * class, and GetInstance shares one lazily created instance of it.
 */
namespace VelteDor
{
    using System;
    using System.Management;
    using WDSoftwareServicesLib;

    public class StoragePoolCimElement : CimElement
    {
        // OperationalStatusEnum based on https://docs.microsoft.com/en-us/windows/desktop/StorageWMI/msft-storagepool
        public enum OperationalStatusEnum
        {
            /// <summary>
            /// Members take their position as value, 0 through 20, so reordering or inserting
            /// changes how raw numbers decode.
            /// </summary>
            Unknown, Other, OK, Degraded, Stressed, PredictiveFailure, Error, NonRecoverableError,
            Starting, Stopping, Stopped, InService, NoContact, LostCommunication, Aborted, Dormant,
            SupportingEntityInError, Completed, PowerMode, Relocating, Mismatch
        };

        /// <summary>
        /// The values 3 and 4 have no member, so a raw 3 is kept as the bare number. Unknown is 5
        /// and is also the field default.
        /// </summary>
        public enum HealthStatusEnum { Healthy = 0, Warning = 1, Unhealthy = 2 , Unknown = 5};

        /// <summary>
        /// These defaults give an unloaded pool empty strings, zero sizes, false flags and Unknown
        /// statuses. A Load that fails partway keeps them for every field not yet read.
        /// </summary>
        public string FriendlyName = String.Empty;
        public HealthStatusEnum HealthStatus = HealthStatusEnum.Unknown;
        public bool IsPassThroughChimney = false;
        public string ObjectId = String.Empty;
        public OperationalStatusEnum[] OperationalStatus = { OperationalStatusEnum.Unknown };
        public String OtherOperationalStatusDescription = String.Empty;
        public UInt64 Size = 0;
        public bool Unassigned = false;
        public UInt64 AllocatedSize = 0;
        public string UniqueId = String.Empty;

        public StoragePoolCimElement()
            : base()
        { }

        public StoragePoolCimElement(ManagementObject mo)
            : base(mo)
        { }

        public override object GetPrimaryKey()
        { 
            return ObjectId;
        }

        // Load a CIM instance into a CimElement
        public override void Load(ManagementObject mo)
        {
            // AllocatedSize is read first, so a failure there leaves every field at its default.
            // The exception is logged and Load still returns normally.
            try
            {
                AllocatedSize = Base.GetUInt64Val(mo, "AllocatedSize");
                FriendlyName = Base.GetStringVal(mo, "FriendlyName");
                HealthStatus = GetHealthStatus(mo, "HealthStatus");
                IsPassThroughChimney = Base.GetBoolVal(mo, "IsPassThroughChimney");
                ObjectId = Base.GetIdVal(mo, "ObjectId");
                OperationalStatus = GetOperationalStatus(mo, "OperationalStatus");
                OtherOperationalStatusDescription = Base.GetStringVal(mo, "OtherOperationalStatusDescription");
                Size = Base.GetUInt64Val(mo, "Size");
                Unassigned = Base.GetBoolVal(mo, "Unassigned");
                UniqueId = Base.GetStringVal(mo, "UniqueId");
            }
            catch (Exception ex)
            {
                Log.Except("StoragePoolCimInfo.Load() exception: {0}", ex.Message);
            }
        }

        public override string Dump()
        {
            // Only the first status is printed. A null or empty array prints as Unknown instead.
            OperationalStatusEnum status = OperationalStatusEnum.Unknown;
            if (OperationalStatus != null && OperationalStatus.Length > 0)
            {
                status = OperationalStatus[0];
            }
            // Negative widths left-align values in padded columns: the name takes 17 characters,
            // Size 15 and each bool 5. True therefore prints as "True " and lines up with "False".
            return string.Format("{0,-17}\tSize={1,-15}\tIsPassThroughChimney={2,-5} Unassigned={3,-5} OpStatus={4} HealthStatus={5}", FriendlyName, Size, IsPassThroughChimney, Unassigned, status, HealthStatus) + Environment.NewLine;
        }

        // Nodes may have different values of allowed enum, but we ignore that
        protected OperationalStatusEnum[] GetOperationalStatus(ManagementObject mo, string fieldName)
        {
            // A null or empty input gives a single Unknown rather than null, so Dump and other
            // readers can take element 0. Each raw number is cast by position, so 19 gives
            // Relocating and 20 gives Mismatch. A number above 20 stays unnamed, because enum
            // casts do not check range.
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
                        Log.Except("Exception in StoragePoolCimElement.GetOperationalStatus() name={0}: {1}. Unable to parse enum value {2}", fieldName, ex.Message, opstats[i]);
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

        // Nodes may have different values of allowed enum. Since we get local values of enums, ignore it here
        protected HealthStatusEnum GetHealthStatus(ManagementObject mo, string fieldName)
        {
            // Any read failure is logged with the field name and yields Unknown, which is 5. A raw
            // 2 gives Unhealthy.
            try
            {
                return (HealthStatusEnum)Base.GetUInt16Val(mo, fieldName);
            }
            catch (Exception ex)
            {
                Log.Except("Exception in StoragePoolCimElement.GetHealthStatus name={0}: {1}", fieldName, ex.Message);
                return HealthStatusEnum.Unknown;
            }
        }
    }

    public class NORVENOR_StoragePool : CimElementList
    {
        static private string Namespace = "\\root\\WD_Technologies";
        static private string Class = "NORVENOR_StoragePool";
        static private string Query = "Select * from " + Class;

        static NORVENOR_StoragePool _instance = null;
        static object lockObject = new object();

        static public NORVENOR_StoragePool GetInstance()  // Singelton
        {
            // The outer check skips the lock once the list is built. The inner check stops a
            // second list from being created when two first calls race.
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                        _instance = new NORVENOR_StoragePool();
                }
            }
            return _instance;
        }

        public NORVENOR_StoragePool()
            : base(Namespace, Class)
        { }
    }
}
