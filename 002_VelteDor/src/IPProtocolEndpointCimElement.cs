using System;
using System.Linq;
using System.Management;
using System.Net;

//
// CIM_IPProtocolEndpoint CIM class.
// To query the this classes from CMD:  wmic /namespace:"root/StandardCimv2" path CIM_IPProtocolEndpoint get *
//
// Description: Select * from CIM_IPProtocolEndpoint
//
//
namespace VelteDor
{
    /// <summary>
    /// One IP address bound to an interface. The address is used as the key, so two entries with
    /// the same address would collide.
    /// </summary>
    public class IPProtocolEndpointCimElement : CimElement
    {
        //CIM_IPProtocolEndpoint Data Properties:
        public string Name;
        public UInt32 InterfaceIndex;  // map uint32 to UInt32
        public string IPAddress;
        public Byte PrefixLength;  // map uint8 to byte

        public IPProtocolEndpointCimElement()
            : base()
        { }

        public IPProtocolEndpointCimElement(ManagementObject mo)
            : base(mo)
        { }

        /// <summary>
        /// This may be null when Load failed before IPAddress was read.
        /// </summary>
        public override Object GetPrimaryKey()
        {
            return IPAddress;
        }

        /// <summary>
        /// A failure leaves later fields unset. For example, PrefixLength stays 0 if the read of
        /// IPAddress throws.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                Name = Base.GetStringVal(mo, "Name");
                InterfaceIndex = Base.GetUIntVal(mo, "InterfaceIndex");
                IPAddress = Base.GetStringVal(mo, "IPAddress");
                PrefixLength = Base.GetByteVal(mo, "PrefixLength");
            }
            catch (Exception e)
            {
                WDSoftwareServicesLib.Log.Except("IPProtocolEndpointCimElement.Load() exception: {0}", e.Message);
            }
        }

        public override string Dump()
        {
            return String.Format(" [{0} / {1}] ",IPAddress, PrefixLength)+Environment.NewLine;
        }
    };

}
