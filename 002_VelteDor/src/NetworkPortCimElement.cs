using System;
using System.Management;
using System.Linq;

//
// CIM_NetworkPort cim class
// A NetworkPort is a specialized type of LogicalPort which transmits and receives digital information over a communications interface.
// So Ethernet interfaces, Token Ring interfaces and other types of digital communications interfaces are examples of NetworkPorts.
//
// Description: Select * from CIM_NetworkPort
//
namespace VelteDor
{
    /// <summary>
    /// One network port together with its adapter details. The element is keyed by InstanceID.
    /// </summary>
    public class NetworkPortCimElement : CimElement
    {
        //CIM_NetworkPort Data Properties:
        public string Name;
        public UInt16 PortNumber; // Map uint16 to UInt16
        public string PermanentAddress;
        public string InstanceID;
        public UInt16 VlanID; // Map uint16 to UInt16
        public UInt64 Speed;
        public UInt64 TransmitLinkSpeed;
        public UInt64 ReceiveLinkSpeed;
        public StateType State;
        public LinkStatusType InterfaceOperationalStatus;

        //FailoverNetworkAdapters Data Properties:
        public UInt32 InterfaceIndex;
        public string InterfaceGuid;
        public string PnPDeviceID;
        public bool HardwareInterface;
        public UInt32[] LowerLayerInterfaceIndices;

        public NetworkPortCimElement()
            : base()
        { }

        public NetworkPortCimElement(ManagementObject mo)
            : base(mo)
        { }

        public override Object GetPrimaryKey()
        {
            return InstanceID;
        }

        public override void Load(ManagementObject mo)
        {
            // The fields are read in order. Once one read throws, the fields after it are left at
            // their defaults or at earlier values.
            try
            {
                Name = Base.GetStringVal(mo, "Name");
                InterfaceIndex = Base.GetUIntVal(mo, "InterfaceIndex");
                InstanceID = Base.GetStringVal(mo, "InstanceID");
                PortNumber = Base.GetUInt16Val(mo, "PortNumber"); // Map uint16 to UInt16
                PermanentAddress = Base.GetStringVal(mo, "PermanentAddress");
                VlanID = Base.GetUInt16Val(mo, "VlanID"); // Map uint16 to UInt16
                Speed = Base.GetUInt64Val(mo, "Speed");
                TransmitLinkSpeed = Base.GetUInt64Val(mo, "TransmitLinkSpeed");
                ReceiveLinkSpeed = Base.GetUInt64Val(mo, "ReceiveLinkSpeed");
                InterfaceOperationalStatus = GetLinkStatusType(mo, "InterfaceOperationalStatus");
                State = GetStateType(mo, "State");
                InterfaceGuid = Base.GetStringVal(mo, "InterfaceGuid");
                PnPDeviceID = Base.GetStringVal(mo, "PnPDeviceID");
                HardwareInterface = Base.GetBoolVal(mo, "HardwareInterface");
                LowerLayerInterfaceIndices = Base.GetUInt32ArrayVal(mo, "LowerLayerInterfaceIndices");
            }
            catch (Exception e)
            {
                WDSoftwareServicesLib.Log.Except("NetworkPortCimElement.Load() exception: {0}", e.Message);
            }
        }

        public override string Dump()
        {
            // PnPDeviceID is printed with no '=' separator.
            return String.Format("Name={0} PortNumber={1} PermanentAddress={2} VlanID={3} Speed={4} InterfaceOperationalStatus={5} State={6} PnPDeviceID{7}",
                    Name,
                    PortNumber,
                    PermanentAddress,
                    VlanID,
                    Speed,
                    InterfaceOperationalStatus,
                    State,
                    PnPDeviceID) + Environment.NewLine;


        }

        /// <summary>
        /// An unchecked cast of the numeric status. Only a read failure gives Unknown.
        /// </summary>
        protected LinkStatusType GetLinkStatusType(ManagementObject mo, String fieldName)
        {
            try
            {
                return (LinkStatusType)Base.GetUIntVal(mo, fieldName);
            }
            catch
            {
                return LinkStatusType.Unknown;
            }
        }

        /// <summary>
        /// The fallback is StateType.Unknown, used only when the read throws.
        /// </summary>
        protected StateType GetStateType(ManagementObject mo, String fieldName)
        {
            try
            {
                return (StateType)Base.GetUIntVal(mo, fieldName);
            }
            catch
            {
                return StateType.Unknown;
            }
        }

        /// <summary>
        /// A FailoverNetworkAdapter is a virtual network port representing two or more physical network adapters configured to act as a single device
        /// </summary>
        protected TeamRoleType GetTeamRoleType(ManagementObject mo, String fieldName)
        {
            try
            {
                return (TeamRoleType)Base.GetUIntVal(mo, fieldName);
            }
            catch
            {
                return TeamRoleType.None;
            }
        }
    };

}
