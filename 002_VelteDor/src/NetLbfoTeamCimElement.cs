/*
 * Reads Windows Management Instrumentation classes for network teams and team members, network
 * adapters, network drivers, processors, the computer system and disks, plus two associations,
 * into typed objects. It also reads and replaces a local identity XML file. Each element class
 * overrides Load to copy named properties from a ManagementObject into public fields,
 * GetPrimaryKey to choose the field that keys it, and Dump to render a log line. Each list class
 * passes a namespace, a class name and sometimes a WQL filter to its base list type, and hands out
 * one shared instance created lazily under a static lock. Identity builds a version string from
 * the XML, parses it, swaps in a new file through a backup and a temp copy, and maps the reported
 * model string to enums.
 */
using System;
using System.IO;
using System.Management;
using static VelteDor.Base;
using WDSoftwareServicesLib;

namespace VelteDor
{
    //
    // NetLbfoTeamCimElement
    //
    public class NetLbfoTeamCimElement : CimElement
    {
        public string Name;
        public TeamingModeType TeamingMode;
        public TeamStatusType Status;
        public TeamLoadBalancingAlgorithmType LoadBalancingAlgorithm;
        /// <summary>
        /// Returned as the primary key. Load reads it last, so a read that throws earlier leaves it
        /// at its previous value, which is null on a new object.
        /// </summary>
        public string InstanceID;

        public NetLbfoTeamCimElement()
        {
        }

        //
        // Construct a team from a Cim object
        //
        public NetLbfoTeamCimElement(ManagementObject mo) : base(mo)
        {
        }

        //
        // Primary key for this class
        //
        public override object GetPrimaryKey()
        {
            return InstanceID;
        }

        /// <summary>
        /// All reads run in order inside one try. If any read throws, the exception is logged and
        /// swallowed. Fields assigned before the failure keep their new values, and the rest keep
        /// what they held before.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                Name = GetStringVal(mo, "Name");
                // TeamingMode and Status go through helpers that substitute a default when the
                // read throws, so a failure in either of those two reads does not end Load early.
                TeamingMode = GetTeamingMode(mo, "TeamingMode");
                Status = GetTeamStatusType(mo, "Status");
                // This cast is applied to the read directly, with no default. A throw here jumps
                // to the catch before InstanceID is read.
                LoadBalancingAlgorithm = (TeamLoadBalancingAlgorithmType)GetUIntVal(mo, "LoadBalancingAlgorithm");
                InstanceID = GetStringVal(mo, "InstanceID");
            }
            catch (Exception e)
            {
                Log.Except("NetLbfoTeamCimElement.Load() exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Enum fields are formatted by member name. A number with no defined member prints as the
        /// number itself, for example 7 rather than a name.
        /// </summary>
        public override string Dump()
        {
            //
            // create a string here based on the service for our logs for this object
            //
            return string.Format("Team: {0}  {1}  {2}", Name, TeamingMode, Status) + Environment.NewLine;
        }

        /// <summary>
        /// The cast from the unsigned read does not check range, so an undefined number becomes an
        /// unnamed enum value. Only a read that throws yields Static.
        /// </summary>
        protected TeamingModeType GetTeamingMode(ManagementObject mo, string fieldName)
        {
            try
            {
                return (TeamingModeType)GetUIntVal(mo, fieldName);
            }
            catch
            {
                return TeamingModeType.Static;
            }
        }

        /// <summary>
        /// As with teaming mode, any throwing read maps to Degraded, while an out-of-range number
        /// passes through the cast unchanged.
        /// </summary>
        protected TeamStatusType GetTeamStatusType(ManagementObject mo, string fieldName)
        {
            try
            {
                return (TeamStatusType)GetUIntVal(mo, fieldName);
            }
            catch
            {
                return TeamStatusType.Degraded;
            }
        }

        /// <summary>
        /// Falls back to Dynamic on failure.
        /// </summary>
        protected TeamLoadBalancingAlgorithmType GetLoadBalancingAlgorithm(ManagementObject mo, string fieldName)
        {
            try
            {
                return (TeamLoadBalancingAlgorithmType)GetUIntVal(mo, fieldName);
            }
            catch
            {
                return TeamLoadBalancingAlgorithmType.Dynamic;
            }
        }
    }

    /// <summary>
    /// These next few lines are the boilerplate that allows us to go into a manager that contains an
    /// instance for this object. This part statically gives us a default instance of the class, and
    /// makes sure that we properly use the static lock object so that there's no threading problems.
    /// You really shouldn't have to mess with this stuff
    /// </summary>
    public class MSFT_NetLbfoTeam : CimElementList
    {
        /// <summary>
        /// Double-checked creation of the shared list. After the first call, every call returns the
        /// same object without taking the lock.
        /// </summary>
        public static MSFT_NetLbfoTeam GetInstance()
        {
            // This check outside the lock lets calls that find an existing instance skip locking.
            if( _instance == null )
            {
                lock( lockObject )
                {
                    // This recheck inside the lock matters when two threads both pass the outer
                    // check: the second thread to enter finds the instance set and creates no
                    // second one.
                    if( _instance == null )
                    {
                        _instance = new MSFT_NetLbfoTeam();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Protected default constructor, used to get an instance of the 
        /// singleton class
        /// </summary>
        protected MSFT_NetLbfoTeam()
                : base(Namespace, Class)
        {
        }

        #region Member Data
        /// <summary>
        /// Static initializers run before GetInstance first executes, so Namespace and Class are
        /// set by the time the constructor passes them to the base.
        /// </summary>
        static private string Namespace = "\\root\\StandardCimv2";
        static private string Class = "MSFT_NetLbfoTeam";
        /// <summary>
        /// Evaluates to "Select * from MSFT_NetLbfoTeam" because Class is declared and initialized
        /// just above it.
        /// </summary>
        static private string Query = "Select * from " + Class;		// default query
        static MSFT_NetLbfoTeam _instance = null;	    // instance of this object used by everyone
        static Object lockObject = new Object();	// used if we need to lock
        #endregion
    }

    /// <summary>
    /// Holds one team member row. Team is kept as the raw string read from the row and is not
    /// resolved to a NetLbfoTeamCimElement here.
    /// </summary>
    public class NetLbfoTeamMemberCimElement : CimElement
    {
        public string Team;
        public string InstanceID;
        public OperationalModeType OperationalMode;
        public FailureReasonType FailureReason;
        public string InterfaceDescription;
        public string Name;
        public UInt64 TransmitLinkSpeed;
        public UInt64 ReceiveLinkSpeed;

        public NetLbfoTeamMemberCimElement()
        {
        }

        //
        // Construct a team member from a Cim object
        //
        public NetLbfoTeamMemberCimElement(ManagementObject mo) : base(mo)
        {
        }

        //
        // Primary key for this class
        //
        public override object GetPrimaryKey()
        {
            return InstanceID;
        }

        /// <summary>
        /// InstanceID is read second, right after Team, so the primary key is set even if one of
        /// the later reads throws into the catch.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                Team = GetStringVal(mo, "Team");
                InstanceID = GetStringVal(mo, "InstanceID");
                // OperationalMode and FailureReason use helpers that fall back to a default when
                // the read throws, so those two reads never send Load to the catch.
                OperationalMode = GetOperationalMode(mo, "OperationalMode");
                FailureReason = GetFailureReason(mo, "FailureReason");
                InterfaceDescription = GetStringVal(mo, "InterfaceDescription");
                Name = GetStringVal(mo, "Name");
                // Link speeds use the 64-bit unsigned read, and Dump does not print them.
                TransmitLinkSpeed = GetUInt64Val(mo, "TransmitLinkSpeed");
                ReceiveLinkSpeed = GetUInt64Val(mo, "ReceiveLinkSpeed");
            }
            catch (Exception e)
            {
                Log.Except("NetLbfoTeamMemberCimElement.Load() exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Logs only the team and the failure reason. Other fields, including the key, are left out
        /// of the line.
        /// </summary>
        public override string Dump()
        {
            //
            // create a string here based on the service for our logs for this object
            //
            return string.Format("Team={0} FailureReason={1}", Team, FailureReason) + Environment.NewLine;
        }

        /// <summary>
        /// A read that throws maps to Failed. Any number that is read, defined or not, is cast
        /// through unchanged.
        /// </summary>
        protected OperationalModeType GetOperationalMode(ManagementObject mo, string fieldName)
        {
            try
            {
                return (OperationalModeType)GetUIntVal(mo, fieldName);
            }
            catch
            {
                return OperationalModeType.Failed;
            }
        }

        /// <summary>
        /// A read that throws maps to UnknownFailure, and a number that is read is cast without a
        /// range check.
        /// </summary>
        protected FailureReasonType GetFailureReason(ManagementObject mo, string fieldName)
        {
            try
            {
                return (FailureReasonType)GetUIntVal(mo, fieldName);
            }
            catch
            {
                return FailureReasonType.UnknownFailure;
            }
        }
    }


    /// <summary>
    /// These next few lines are the boilerplate that allows us to go into a manager that contains an
    /// instance for this object. This part statically gives us a default instance of the class, and
    /// makes sure that we properly use the static lock object so that there's no threading problems.
    /// You really shouldn't have to mess with this stuff
    /// </summary>
    public class MSFT_NetLbfoTeamMember : CimElementList
    {
        /// <summary>
        /// Same double-checked pattern as MSFT_NetLbfoTeam, with its own lock object and instance.
        /// </summary>
        public static MSFT_NetLbfoTeamMember GetInstance()
        {
            if( _instance == null )
            {
                lock( lockObject )
                {
                    if( _instance == null )
                    {
                        _instance = new MSFT_NetLbfoTeamMember();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Protected default constructor, used to get an instance of the 
        /// singleton class
        /// </summary>
        protected MSFT_NetLbfoTeamMember()
                : base(Namespace, Class)
        {
        }

        #region Member Data
        /// <summary>
        /// Same namespace as the team list. Only the class name differs.
        /// </summary>
        static private string Namespace = "\\root\\StandardCimv2";
        static private string Class = "MSFT_NetLbfoTeamMember";
        static private string Query = "Select * from " + Class;		// default query
        static MSFT_NetLbfoTeamMember _instance = null;	    // instance of this object used by everyone
        static Object lockObject = new Object();	// used if we need to lock
        #endregion
    }

    /// <summary>
    /// Plain address and subnet pair. The default constructor starts with an empty address and
    /// subnet 0. The copy constructor copies both properties and throws NullReferenceException if
    /// ne is null.
    /// </summary>
    public class NetworkEndpoint
    {
        public NetworkEndpoint()
        {
            IPAddress = string.Empty;
            Subnet = 0;
        }

        public NetworkEndpoint(NetworkEndpoint ne)
        {
            IPAddress = ne.IPAddress;
            Subnet = ne.Subnet;
        }

        public string IPAddress { set; get; }

        public int Subnet { set; get; }
    }

    /// <summary>
    /// Explicit layout puts byte1 through byte4 at offsets 0 to 3, which are the same four bytes as
    /// Mask. Writing either view changes the other, and the machine's byte order decides which byte
    /// of Mask each one maps to.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public class SubnetMask
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public byte byte1;
        [System.Runtime.InteropServices.FieldOffset(1)]
        public byte byte2;
        [System.Runtime.InteropServices.FieldOffset(2)]
        public byte byte3;
        [System.Runtime.InteropServices.FieldOffset(3)]
        public byte byte4;
        [System.Runtime.InteropServices.FieldOffset(0)]
        public UInt32 Mask;

        /// <summary>
        /// Counts only the leading run of one bits. 0xFFFF0000 gives 16. 0xFF00FF00 gives 8,
        /// because the loop stops at bit 23, the first zero. A mask of 0 gives 0 on the first test.
        /// </summary>
        public Int32 GetCIDR()
        {
            Int32 cidr = 32;

            for (Int32 val = 0; val < 32; ++val)
            {
                // Tests bits from the most significant down and returns the index of the first
                // zero bit, i.e. the count of leading one bits. Example: Mask 0xFFFFFF00 gives 24.
                // An all-ones mask never breaks out of the loop, so it returns 32.
                if (((unchecked((UInt32)Int32.MinValue)) >> val & Mask) == 0)
                {
                    cidr = val;
                    break;
                }
            }

            return cidr;
        }
    }

    //
    // Win32_DeviceBus
    //
    public class Win32_DeviceBus : CimAssociationList
    {
        /// <summary>
        /// Same double-checked creation as the element lists, shared by every caller.
        /// </summary>
        public static Win32_DeviceBus GetInstance()
        {
            if( _instance == null )
            {
                lock( lockObject )
                {
                    if( _instance == null )
                    {
                        _instance = new Win32_DeviceBus();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Gives the base the association class and, for each end, its class, its reference field
        /// in the association and its key property. Here both ends are keyed by DeviceID.
        /// </summary>
        protected Win32_DeviceBus()
            : base(Namespace, AssociationClass,
			       PrimaryClass, PrimaryField, PrimaryClassKey,
			       SecondaryClass, SecondaryField, SecondaryClassKey)
        {
        }

        /// <summary>
        /// Returns the field's string value as is and ignores keyName. The key for each end is the
        /// whole value of Antecedent or Dependent.
        /// </summary>
        public override string ExtractKey(ManagementObject mo, string fieldName, string keyName)
        {
            return GetStringVal(mo, fieldName);
        }

        /// <summary>
        /// Walks the base's pairs and writes one line for each pair, with the key labeled
        /// Antecedent and the value labeled Dependent. An empty list gives an empty string.
        /// </summary>
        public override string Dump()
        {
            string strDump = string.Empty;

            var enumerator = GetEnumerator();

            while (enumerator.MoveNext())
            {
                var kvp = enumerator.Current;

                strDump += String.Format("Antecedent={0} Dependent={1}", kvp.Key, kvp.Value);
                strDump += Environment.NewLine;
            }

            return strDump;
        }

        #region Member Data
        static private string Namespace = "\\root\\cimv2";
        static private string AssociationClass = "Win32_DeviceBus";
        static private string PrimaryClass = "Win32_Bus";
        static private string PrimaryField = "Antecedent";
        static private string PrimaryClassKey = "DeviceID";
        static private string SecondaryClass = "Win32_PnPEntity";
        static private string SecondaryField = "Dependent";
        static private string SecondaryClassKey = "DeviceID";
        static Win32_DeviceBus _instance = null;	    // instance of this object used by everyone
        static Object lockObject = new Object();	// used if we need to lock
        #endregion
    }

    //
    //NetworkAdapterCimElement
    //
    public class NetworkAdapterCimElement : CimElement
    {
        /// <summary>
        /// The values 0 through 0xE match the UInt16 property read by GetAdapterTypeID. Unknown
        /// doubles as that method's fallback.
        /// </summary>
        public enum AdapterTypeIDEnum // UInt16
        {
            Ethernet802_3 = 0x0,
            TokenRing802_5 = 0x1,
            FiberDistributedDataInterface = 0x2,
            WideAreaNetwork = 0x3,
            LocalTalk = 0x4,
            Ethernet = 0x5,
            ARCNET = 0x6,
            ARCNET878_2 = 0x7,
            ATM = 0x8,
            Wireless = 0x9,
            InfraredWireless = 0xA,
            Bpc = 0xB,
            CoWan = 0xC,
            Adapter1394 = 0xD,
            Unknown = 0xE,
        }

        /// <summary>
        /// The values 0 through 0xD match the UInt16 property. Unknown is also what
        /// GetNetConnectionStatus returns when the read throws.
        /// </summary>
        public enum NetConnectionStatusEnum // UInt16
        {
            Disconnected = 0x0,
            Connecting = 0x1,
            Connected = 0x2,
            Disconnecting = 0x3,
            HardwareNotPresent = 0x4,
            HardwareDisabled = 0x5,
            HardwareMalfunction = 0x6,
            MediaDisconnected = 0x7,
            Authenticating = 0x8,
            AuthenticationSucceeded = 0x9,
            AuthenticationFailed = 0xA,
            InvalidAddress = 0xB,
            CredentialsRequired = 0xC,
            Unknown = 0xD,
        }

        /// <summary>
        /// This is not a read property. Load derives it from PNPDeviceID.
        /// </summary>
        public string BusID;
        public AdapterTypeIDEnum AdapterTypeID;
        public string DeviceID;
        public string Name;
        public NetConnectionStatusEnum NetConnectionStatus;
        public string PNPDeviceID;
        public string MACAddress;
        public string NetConnectionID;

        public NetworkAdapterCimElement()
        {
        }

        //
        // Construct a NetworkAdapter from a Cim object
        //
        public NetworkAdapterCimElement(ManagementObject mo) : base(mo)
        {
        }

        //
        // Primary key for this class
        //
        public override object GetPrimaryKey()
        {
            return DeviceID;
        }

        /// <summary>
        /// Reads run in order inside one try. If a read throws, the message is logged, the fields
        /// already read keep their values, and later fields, BusID last of all, stay as they were.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                AdapterTypeID = GetAdapterTypeID(mo, "AdapterTypeID");
                DeviceID = GetStringVal(mo, "DeviceID");
                Name = GetStringVal(mo, "Name");
                NetConnectionStatus = GetNetConnectionStatus(mo, "NetConnectionStatus");
                PNPDeviceID = GetStringVal(mo, "PNPDeviceID");
                MACAddress = GetStringVal(mo, "MACAddress");
                NetConnectionID = GetStringVal(mo, "NetConnectionID");
                // Must run after PNPDeviceID is read, because it is derived from it. If
                // PNPDeviceID came back null, Split throws and the catch leaves BusID unset.
                BusID = GetBusId(PNPDeviceID);
            }
            catch (Exception e)
            {
                Log.Except("Exception: {0}", e.Message);
            }
        }

        public override string Dump()
        {
            //
            // create a string here based on the service for our logs for this object
            //
            return string.Format("Name={0} AdapterTypeID={1} NetConnectionStatus={2} MacAddress={3}",
                                 Name, AdapterTypeID, NetConnectionStatus, MACAddress) + Environment.NewLine;
        }

        /// <summary>
        /// Returns the segment after the last backslash. "ROOT\NET\0001" gives "0001". An ID with
        /// no backslash comes back whole, and one ending in a backslash gives an empty string.
        /// </summary>
        public static string GetBusId(string pnpdevid)
        {
            //
            // PNPDeviceID is the last part of the string, it is the id of the device.
            //
            string[] ids = pnpdevid.Split('\\');
            string deviceid = "";
            if (ids.Length > 0)
            {
                deviceid = ids[ids.Length - 1]; // last part is the device id
            }

            return deviceid;
        }

        /// <summary>
        /// Reads the property as UInt16, matching the enum's underlying values. Any throw from the
        /// read maps to Unknown.
        /// </summary>
        protected AdapterTypeIDEnum GetAdapterTypeID(ManagementObject mo, string fieldName)
        {
            try
            {
                return (AdapterTypeIDEnum)GetUInt16Val(mo, fieldName);
            }
            catch
            {
                return AdapterTypeIDEnum.Unknown;
            }
        }

        /// <summary>
        /// Same UInt16 read and cast. A throw maps to Unknown, and undefined numbers pass through
        /// the cast.
        /// </summary>
        protected NetConnectionStatusEnum GetNetConnectionStatus(ManagementObject mo, string fieldName)
        {
            try
            {
                return (NetConnectionStatusEnum)GetUInt16Val(mo, fieldName);
            }
            catch
            {
                return NetConnectionStatusEnum.Unknown;
            }
        }
    }

    //
    // Win32_NetworkAdapter
    //
    // Physical NIC's: AdapterTypeID = 0
    // Virtual NIC's haveDeviceId string with IDs suffixed with _v (^\d+_v\d+$)
    //
    public class Win32_NetworkAdapter : CimElementList
    {
        /// <summary>
        /// Shared instance, created once under lockObject. The public constructor below still
        /// allows separate instances.
        /// </summary>
        public static Win32_NetworkAdapter GetInstance()
        {
            if( _instance == null )
            {
                lock( lockObject )
                {
                    if( _instance == null )
                    {
                        _instance = new Win32_NetworkAdapter();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Passes Query, so only rows matching the filter below are loaded. The lists without a
        /// filter pass only the namespace and class.
        /// </summary>
        public Win32_NetworkAdapter()
            : base(Namespace, Class, Query)
        {
        }

        #region Member Data
        static private string Namespace = "\\root\\cimv2";
        static private string Class = "Win32_NetworkAdapter";
        /// <summary>
        /// Keeps adapters whose AdapterTypeID is 0, which AdapterTypeIDEnum names Ethernet802_3. It
        /// drops rows whose NetConnectionStatus or Name is null.
        /// </summary>
        static private string Query = "Select * from " + Class + " WHERE AdapterTypeID = '0' AND NetConnectionStatus <> NULL AND Name <> NULL";
        static Win32_NetworkAdapter _instance = null;	    // instance of this object used by everyone
        static Object lockObject = new Object();	// used if we need to lock
        #endregion
    }

    //
    // PnPSignedDriverCimElement
    //
    public class PnPSignedDriverCimElement : CimElement
    {
        public string DeviceID;
        public string Location;

        public PnPSignedDriverCimElement()
        {
        }

        //
        // Construct a PnPSignedDriver from a Cim object
        //
        public PnPSignedDriverCimElement(ManagementObject mo) : base(mo)
        {
        }

        //
        // Primary key for this class
        //
        public override object GetPrimaryKey()
        {
            return DeviceID;
        }

        /// <summary>
        /// Reads the key first and then Location. A failure is logged and swallowed like the other
        /// Load overrides.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                DeviceID = GetStringVal(mo, "DeviceID");
                Location = GetStringVal(mo, "Location");
            }
            catch (Exception e)
            {
                Log.Except("Exception: {0}", e.Message);
            }
        }

        public override string Dump()
        {
            //
            // create a string here based on the service for our logs for this object
            //
            return string.Format("DeviceId={0} Location={1}", DeviceID, Location) + Environment.NewLine;
        }
    }

    //
    // Win32_PnPSignedDriver
    //
    // Filter for devices that are network devices
    //
    public class Win32_PnPSignedDriver : CimElementList
    {
        /// <summary>
        /// Shared instance, created once under lockObject.
        /// </summary>
        public static Win32_PnPSignedDriver GetInstance()
        {
            if( _instance == null )
            {
                lock( lockObject )
                {
                    if( _instance == null )
                    {
                        _instance = new Win32_PnPSignedDriver();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Passes the driver Query, so the filter below applies to the load.
        /// </summary>
        public Win32_PnPSignedDriver()
            : base(Namespace, Class, Query)
        {
        }

        #region Member Data
        static private string Namespace = "\\root\\cimv2";
        static private string Class = "Win32_PnPSignedDriver";
        /// <summary>
        /// Limits rows to device class NET and drops rows where DeviceID or Location is null, the
        /// only two properties Load reads.
        /// </summary>
        static private string Query = "Select * from " + Class + " WHERE DeviceID <> NULL AND Location <> NULL AND DeviceClass = 'NET'";
        static Win32_PnPSignedDriver _instance = null;	    // instance of this object used by everyone
        static Object lockObject = new Object();	// used if we need to lock
        #endregion
    }

    //
    // ProcessorCimElement
    //
    public class ProcessorCimElement : CimElement
    {
        public string Name;

        public ProcessorCimElement()
        {
        }

        //
        // Construct a Processor from a Cim object
        //
        public ProcessorCimElement(ManagementObject mo) : base(mo)
        {
        }

        //
        // Primary key for this class
        //
        public override object GetPrimaryKey()
        {
            // The processor name is the key, so processors reporting identical names produce
            // identical keys.
            return Name;
        }

        public override void Load(ManagementObject mo)
        {
            try
            {
                Name = GetStringVal(mo, "Name");
            }
            catch (Exception e)
            {
                Log.Except("ProcessorCimElement.Load() exception: {0}", e.Message);
            }
        }

        public override string Dump()
        {
            //
            // create a string here based on the service for our logs for this object
            //
            return string.Format("Name : {0}", Name) + Environment.NewLine;
        }
    }

    //
    // Win32_Processor
    //
    public class Win32_Processor : CimElementList
    {
        /// <summary>
        /// Shared instance, created once under lockObject.
        /// </summary>
        public static Win32_Processor GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new Win32_Processor();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Passes no query, unlike the adapter and driver lists.
        /// </summary>
        public Win32_Processor()
            : base(Namespace, Class)
        {

        }

        #region Member Data
        static private string Namespace = "\\root\\cimv2";
        static private string Class = "Win32_Processor";
        static private string Query = "Select * from " + Class;
        static Win32_Processor _instance = null;	    // instance of this object used by everyone
        static Object lockObject = new Object();	// used if we need to lock
        #endregion
    }

    //
    //ComputerSystemCimElement
    //
    public class ComputerSystemCimElement : CimElement
    {
        public string BootUpState;
        public string Description;
        public string DNSHostName;
        public string Domain;
        public DomainRoleEnum DomainRole;
        public bool PartOfDomain;
        public string Name;
        public string Status;
        public string SystemType;
        public string WorkGroup;

        public ComputerSystemCimElement()
        {
        }

        //
        // Construct a ComputerSystem from a Cim object
        //
        public ComputerSystemCimElement(ManagementObject mo) : base(mo)
        {
        }

        //
        // Primary key for this class
        //
        public override object GetPrimaryKey()
        {
            // Keyed by DNSHostName rather than Name, although both are read.
            return DNSHostName;
        }

        /// <summary>
        /// DomainRole uses a helper with a default, so a bad role value does not abort Load. A
        /// throw from any other read skips the fields after it.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                BootUpState = GetStringVal(mo, "BootUpState");
                Description = GetStringVal(mo, "Description");
                DNSHostName = GetStringVal(mo, "DNSHostName");
                Domain = GetStringVal(mo, "Domain");
                DomainRole = GetDomainRole(mo, "DomainRole");
                Name = GetStringVal(mo, "Name");
                PartOfDomain = GetBoolVal(mo, "PartOfDomain");
                Status = GetStringVal(mo, "Status");
                SystemType = GetStringVal(mo, "SystemType");
                WorkGroup = GetStringVal(mo, "WorkGroup");
            }
            catch (Exception e)
            {
                Log.Except("ComputerSystemCimElement.Load() exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Builds host and domain lines, then two version lines. GetVersion and GetVersionObject
        /// each load the identity XML, so each Dump reads the file twice.
        /// </summary>
        public override string Dump()
        {
            //
            // create a string here based on the service for our logs for this object
            //
            var dump = String.Format("{0}: {1}", "Host Name", DNSHostName) + Environment.NewLine;
            dump = dump + String.Format("{0}: {1}", "Domain", Domain) + Environment.NewLine + Environment.NewLine;

            string strVersion = Identity.GetVersion();

            // An empty result covers both a missing or unreadable file and a missing version node.
            if (String.IsNullOrEmpty(strVersion))
            {
                strVersion = "Error Loading";
            }

            dump += String.Format("{0}: {1}{2}", "Version", strVersion, Environment.NewLine);
                                          
            var VersionObject = Identity.GetVersionObject();

            // VersionObject is null when the version string is empty or cannot be parsed into a
            // Version.
            if (VersionObject == null)
            {
                dump += String.Format("{0} (individual fields): Error Loading{2}", "Version", strVersion, Environment.NewLine);
            }
            else
            {
                dump += String.Format("{0}(individual fields): {1} . {2} . {3} . {4}{5}", "Version", VersionObject.Major, VersionObject.Minor, VersionObject.Build, VersionObject.Revision, Environment.NewLine);
            }

            return dump;
        }

        /// <summary>
        /// Touches the raw value before the UInt16 read. If the property holds null, GetType
        /// throws, and the method returns StandaloneWorkstation, as it does for any other throw.
        /// </summary>
        protected DomainRoleEnum GetDomainRole(ManagementObject mo, string fieldName)
        {
            try
            {
                var testObject = mo[fieldName];
                var testType = testObject.GetType().ToString();
                return (DomainRoleEnum)GetUInt16Val(mo, fieldName);
            }
            catch
            {
                return DomainRoleEnum.StandaloneWorkstation;
            }
        }
    }

    //
    // CIM_ComputerSystem
    //
    public class CIM_ComputerSystem : CimElementList
    {
        /// <summary>
        /// Shared instance, created once under lockObject. The constructor is protected, so this is
        /// the only way to get one.
        /// </summary>
        public static CIM_ComputerSystem GetInstance()
        {
            if( _instance == null )
            {
                lock( lockObject )
                {
                    if( _instance == null )
                    {
                        _instance = new CIM_ComputerSystem();
                    }
                }
            }

            return _instance;
        }

        protected CIM_ComputerSystem()
            : base(Namespace, Class)
        {
        }

        #region Member Data
        static private string Namespace = "\\root\\cimv2";
        static private string Class = "CIM_ComputerSystem";
        static private string Query = "Select * from " + Class;		// default query
        static CIM_ComputerSystem _instance = null;	    // instance of this object used by everyone
        static Object lockObject = new Object();	// used if we need to lock
        #endregion
    }

    //
    // Identity
    //
    public class Identity
    {

        // strings
        //
        static public string IDENTITY_FILE_NAME = "Identity.xml";

        /// <summary>
        /// Takes the root of the system directory, for example "C:\Windows\System32" gives "C:\",
        /// and appends a fixed folder and IDENTITY_FILE_NAME. Any exception yields an empty string.
        /// </summary>
        public static string GetIdentityFilePath()
        {
            string strIdentityPath = string.Empty; 

            try
            {
                strIdentityPath = Path.GetPathRoot(Environment.SystemDirectory);
                strIdentityPath = Path.Combine(strIdentityPath, "DALMEVIA", IDENTITY_FILE_NAME);
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return strIdentityPath;
        }

        /// <summary>
        /// Appends ".bak" to the identity path. An empty identity path stays empty, so callers can
        /// test one condition.
        /// </summary>
        public static string GetIdentityFileBackupPath()
        {
            string strBackup = GetIdentityFilePath();

            if (string.IsNullOrEmpty(strBackup))
            {
                return string.Empty;
            }

            strBackup = strBackup + ".bak";

            return strBackup;
        }

        /// <summary>
        /// Returns the root element, or null when the path is empty, the file is missing or the XML
        /// is malformed, since XmlDocument.Load throws in each of these cases.
        /// </summary>
        protected static System.Xml.XmlElement GetIdentityXml()
        {
            var doc = new System.Xml.XmlDocument();

            try
            {
                doc.Load(GetIdentityFilePath());

                return doc.DocumentElement;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public static string GetVersion()
        {
            var strVersion = string.Empty;

            var root = GetIdentityXml();

            if (root != null)
            {
                // The queries below are absolute XPath paths, which are evaluated from the
                // document, so they match only when the root element is Project.
                System.Xml.XmlNode node = null;

                // major
                node = root.SelectSingleNode("/Project/Version/Major");
                if (node == null)
                {
                    return string.Empty;
                }
                strVersion = node.InnerText;

                // minor
                node = root.SelectSingleNode("/Project/Version/Minor");
                if (node == null)
                {
                    return string.Empty;
                }
                strVersion = (strVersion + "." + node.InnerText);

                // drop
                node = root.SelectSingleNode("/Project/Version/Drop");
                if (node == null)
                {
                    return string.Empty;
                }
                strVersion = (strVersion + "." + node.InnerText);

                // build
                node = root.SelectSingleNode("/Project/Version/Build");
                if (node == null)
                {
                    return string.Empty;
                }
                strVersion = (strVersion + "." + node.InnerText);
            }

            return strVersion;
        }

        public static Version GetVersionObject()
        {
            string strVersion = GetVersion();

            if (string.IsNullOrEmpty(strVersion))
            {
                return null;
            }

            Version VersionObject;

            // This does not work with 6.0.0.0-rc1
            try
            {
                VersionObject = new Version(strVersion);
            }
            catch (Exception)
            {
                return null;
            }

            return VersionObject;

        }

        /// <summary>
        /// Replaces the identity file in three steps: back up the current file, copy the new file
        /// to a temp path, then delete the current file and move the temp file into its place.
        /// Returns true only if the move completes.
        /// </summary>
        public static bool SetNewIdentity(string strNewIdentityFilePath)
        {
            string strIdentityPath = GetIdentityFilePath();

            if (string.IsNullOrEmpty(strIdentityPath))
            {
                return false;
            }

            string strBackup = GetIdentityFileBackupPath();

            if (string.IsNullOrEmpty(strBackup))
            {
                return false;
            }

            // The temp file sits in the same folder as the target, so the final Move only renames
            // it.
            var strTempFile = strIdentityPath + ".tmp";

            // backup existing file; a failed backup is ignored
            try
            {
                // Overwrites any earlier backup. If no current file exists, the copy throws, and
                // that is ignored.
                File.Copy(strIdentityPath, strBackup, true);
            }
            catch (Exception)
            {
            }

            // copy new identity file to temp
            try
            {
                // A failed copy returns false before the current file is touched.
                File.Copy(strNewIdentityFilePath, strTempFile, true);
            }
            catch (Exception ex)
            {
                Log.Warning("Failed to copy new Identity.xml file '{0}' to temp file '{1}': {2}", strNewIdentityFilePath, strTempFile, ex);
                return false;
            }

            // move temp file to actual file (which implicitly deletes the old file)
            try
            {
                // File.Move throws when the destination exists, so the old file is deleted first.
                // If Move then fails, the identity path has no file, while the backup and the temp
                // copy remain.
                if (File.Exists(strIdentityPath))
                {
                    File.Delete(strIdentityPath);
                }
                File.Move(strTempFile, strIdentityPath);
            }
            catch (Exception ex)
            {
                Log.Warning("Failed to rename Identity.xml file from temp file '{0}': {1}", strTempFile, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the Model of the first Win32_ComputerSystem instance only. Any exception from the
        /// query gives an empty string.
        /// </summary>
        public static string GetFactoryModelString()
        {
            var factoryModelString = string.Empty;

            try
            {
                ManagementObjectSearcher objCS = new ManagementObjectSearcher("Select Model From Win32_ComputerSystem");
                foreach (ManagementObject moCS in objCS.Get())
                {
                    factoryModelString = (string)moCS.GetPropertyValue("Model");
                    break;
                }
            }
            catch (Exception)
            {  // there is a problem!!!
                factoryModelString = string.Empty;
            }

            return factoryModelString;
        }

        /// <summary>
        /// Checks the three prefixes in order and returns the first match. The exact placeholder
        /// string is grouped with the third prefix. Anything else, including an empty string, gives
        /// MODEL_UNKNOWN.
        /// </summary>
        public static WD_MODEL_IDENTITY GetModelIdentity()
        {
            var factoryModelString = Identity.GetFactoryModelString();

            if (factoryModelString.StartsWith("WDBYVE"))
            {
                return WD_MODEL_IDENTITY.MODEL_DS5100;
            }
            else if (factoryModelString.StartsWith("WDBWVL"))
            {
                return WD_MODEL_IDENTITY.MODEL_DS6100;
            }
            else if (factoryModelString.StartsWith("WDBRZD") || (factoryModelString == "To be filled by O.E.M."))
            {
                return WD_MODEL_IDENTITY.MODEL_DS4200;
            }

            return WD_MODEL_IDENTITY.MODEL_UNKNOWN;
        }

        /// <summary>
        /// Uses the same prefixes as GetModelIdentity, but the first two map to one platform, and
        /// the third prefix and the placeholder map to the other.
        /// </summary>
        public static WD_MODEL_PLATFORM GetModelPlatform()
        {
            // Expecting:
            // WDBY.. = Redhawk
            // WDBW.. = Redhawk
            // WDBR.. = Infinity
            var factoryModelString = Identity.GetFactoryModelString();

            if (factoryModelString.StartsWith("WDBYVE") || factoryModelString.StartsWith("WDBWVL"))
            {
                return WD_MODEL_PLATFORM.PLATFORM_REDHAWK;
            }
            else if (factoryModelString.StartsWith("WDBRZD") || (factoryModelString == "To be filled by O.E.M."))
            {
                return WD_MODEL_PLATFORM.PLATFORM_INFINITY;
            }

            return WD_MODEL_PLATFORM.PLATFORM_UNKNOWN;
        }

    }

    //
    //DiskCimElement
    //
    public class DiskCimElement : CimElement
    {
        public bool   BootFromDisk;
        public bool   IsBoot;
        public bool   IsSystem;
        /// <summary>
        /// SerialNumber and ObjectId start as empty strings, so Dump and GetPrimaryKey see empty
        /// text rather than null when Load throws before reaching them.
        /// </summary>
        public string SerialNumber = string.Empty;
        public UInt64 Size;
        public UInt32 Number;
        public string ObjectId = string.Empty;


        public DiskCimElement()
        {
        }

        //
        // Construct a Disk from a Cim object
        //
        public DiskCimElement(ManagementObject mo) : base(mo)
        {
        }

        //
        // Primary key for this class
        //
        public override object GetPrimaryKey()
        {
            return ObjectId;
        }

        /// <summary>
        /// ObjectId, the primary key, is read second, so it is set unless BootFromDisk or ObjectId
        /// itself throws. Later failures are logged and leave the remaining fields unchanged.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                BootFromDisk = GetBoolVal(mo, "BootFromDisk");
                ObjectId = GetIdVal(mo, "ObjectId");
                IsBoot = GetBoolVal(mo, "IsBoot");
                IsSystem = GetBoolVal(mo, "IsSystem");
                SerialNumber = GetStringVal(mo, "SerialNumber");
                Size = GetUInt64Val(mo, "Size");
                Number = GetUInt32Val(mo, "Number");
            }
            catch( Exception e )
            {
                Log.Except("DiskCimInfo.Load() exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Size is printed as the raw number read, with no unit conversion.
        /// </summary>
        public override string Dump()
        {
            //
            // create a string here based on the service for our logs for this object
            //
            return string.Format("BootFromDisk={0} Size={1} SerialNumber={2}", BootFromDisk, Size, SerialNumber) + Environment.NewLine;
        }
    }

    //
    // NORVENOR_Disk
    //
    public class NORVENOR_Disk : CimElementList
    {
        /// <summary>
        /// Shared instance, created once under lockObject.
        /// </summary>
        public static NORVENOR_Disk GetInstance()
        {
            if( _instance == null )
            {
                lock( lockObject )
                {
                    if( _instance == null )
                    {
                        _instance = new NORVENOR_Disk();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Passes no query, so the base is given only the namespace and class.
        /// </summary>
        public NORVENOR_Disk()
            : base(Namespace, Class)
        {
        }

        #region Member Data
        static private string Namespace = "\\root\\WD_Technologies";
        static private string Class = "NORVENOR_Disk";
        static private string Query = "Select * from " + Class;		// default query
        static NORVENOR_Disk _instance = null;	    // instance of this object used by everyone
        static Object lockObject = new Object();	// used if we need to lock
        #endregion
    }

    //
    // NORVENOR_DiskToPartition
    //
    public class NORVENOR_DiskToPartition : CimAssociationList
    {
        /// <summary>
        /// Shared instance, created once under lockObject.
        /// </summary>
        public static NORVENOR_DiskToPartition GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new NORVENOR_DiskToPartition();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Does not override ExtractKey, so the base's version is used with the key names below:
        /// ObjectId on the disk end and DiskId on the partition end.
        /// </summary>
        public NORVENOR_DiskToPartition()
            : base(Namespace, AssociationClass,
                   PrimaryClass, PrimaryField, PrimaryClassKey, 
                   SecondaryClass, SecondaryField, SecondaryClassKey)
        {
        }

        #region Member Data
        static private string Namespace = "\\root\\WD_Technologies";
        static private string AssociationClass = "NORVENOR_DiskToPartition";
        static private string PrimaryClass = "NORVENOR_Disk";
        /// <summary>
        /// Disk and Partition are the association's reference fields for the two ends.
        /// </summary>
        static private string PrimaryField = "Disk";
        static private string PrimaryClassKey = "ObjectId";
        static private string SecondaryClass = "NORVENOR_Partition";
        static private string SecondaryField = "Partition";
        static private string SecondaryClassKey = "DiskId";
        static NORVENOR_DiskToPartition _instance = null;        // instance of this object used by everyone
        static Object lockObject = new Object();    // used if we need to lock
        #endregion
    }

}
