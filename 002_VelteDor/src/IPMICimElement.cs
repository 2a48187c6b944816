using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;


//
// Microsoft_IPMI reqest and response to get ip and mac addresses.
// https://technet.microsoft.com/en-us/library/dn282276.aspx?f=253&mspperror=-2147217396
//
namespace VelteDor
{
    /// <summary>
    /// BMC network settings, fetched by sending raw IPMI commands through the RequestResponse
    /// method instead of reading plain properties.
    /// </summary>
    public class IPMICimElement : CimElement
    {
        public short LanChannel;
        //Name, will be "IPMI" as previously used.
        public string Name;
        public string MACAddress;
        public List<NetworkEndpoint> EndPoints;

        public IPMICimElement()
            : base()
        { }

        public IPMICimElement(ManagementObject mo)
            : base(mo)
        { }

        public override Object GetPrimaryKey()
        {
            return MACAddress;
        }

        //
        // IPMI has 0Ch for the root of the network function in the same way that SMBIOS has A
        // 02-rsp cd 0c devdata  lan-channel set-addr-src  4=require DHCP
        //    00=success b0=invalid address-source-field
        //    minimum bytes=2
        //request-cc 02-rsp cd 0c devdata lan-channel set-addr-src
        // resp-cc 02 rsp cd 0c data
        //response-0x08: No Response defined, operation abandoned
        //
        // *** This will cause the BMC to go out an DHCP for an IP address.  It will abort any set IP operation.
        //
        //get-addr-src  0x04 = DHCP

        public override void Load(ManagementObject mo)
        {
            try
            {
                // The channel must be found first, because every later request sends it as its
                // first data byte. A result of -1 means no LAN channel was found, and the other
                // fields are left unset.
                LanChannel = GetLanChannel(mo);
                if (LanChannel >= 0)
                {
                    Name = "IPMI";
                    MACAddress = GetIPMIMacAddress(mo, LanChannel);
                    this.EndPoints = new List<NetworkEndpoint>();
                    NetworkEndpoint ipEndpoint = new NetworkEndpoint();
                    ipEndpoint.IPAddress = GetIPMIIPAddress(mo, LanChannel);
                    ipEndpoint.Subnet = GetIPMISubnet(mo, LanChannel);
                    this.EndPoints.Add(ipEndpoint);
                }
            }
            catch (Exception e)
            {
                WDSoftwareServicesLib.Log.Except("IPMICimElement.Load() exception: {0}", e.Message);
            }
        }

        private string GetIPMIIPAddress(ManagementObject mo, short lanChannel)
        {
            // The empty string is what callers receive when the request fails.
            String ipAddress = "";
            try
            {
                ManagementBaseObject inParams = mo.GetMethodParameters("RequestResponse");
                inParams["Command"] = (byte)0x02;         //Refer to the standard for a description of this byte.
                inParams["Lun"] = (byte)0x00;         //Refer to the standard for a description of this byte.
                inParams["NetworkFunction"] = (byte)0x0C; // Refer to the standard for a description of this byte.
                inParams["ResponderAddress"] = (byte)0x20; //The target address is always 20h as a command request is always meant for the local BMC.

                // 64 bytes max data size so see chart in 11.6 of standard for data size
                // 64 bytes max per frame, protocol overhead of 5 bytes, 12 userdata bytes, checksum
                byte[] ucRequestData = { (byte)lanChannel, (byte)3, 0, 0 };
                //Refer to the standard for a description of this array of bytes.
                inParams["RequestData"] = ucRequestData;
                //Allows for variable length request. Always set this to the actual number of bytes contained in the RequestData array.
                inParams["RequestDataSize"] = ucRequestData.Length;

                ManagementBaseObject outParams = mo.InvokeMethod("RequestResponse", inParams, new InvokeMethodOptions());

                byte[] ResponseData = (byte[])outParams["ResponseData"];
                uint ResponseDataSize = (uint)outParams["ResponseDataSize"];

                // The address is taken from response bytes 2 through 5, in order. The response
                // size is not checked, so a short reply throws and the empty string is returned.
                ipAddress = String.Format("{0}.{1}.{2}.{3}", ResponseData[2], ResponseData[3], ResponseData[4], ResponseData[5]);
            }
            catch (System.SystemException e)
            {
                WDSoftwareServicesLib.Log.Except("IPMICimElement.GetIPMIIPAddress() exception: LanChannel={0} {1}", lanChannel, e.Message);
            }
            return ipAddress;
        }

        /// <summary>
        /// This probes channels 0 through 11 in turn and returns the first one whose third response
        /// byte is 0x04, or -1 if none matches.
        /// </summary>
        private short GetLanChannel(ManagementObject mo)
        {
            short lanChannel = -1;
            try
            {
                ManagementBaseObject inParams = mo.GetMethodParameters("RequestResponse");
                inParams["Command"] = (byte)0x42;         //Refer to the standard for a description of this byte.
                inParams["Lun"] = (byte)0x00;         //Refer to the standard for a description of this byte.
                inParams["NetworkFunction"] = (byte)0x06; // Refer to the standard for a description of this byte.
                inParams["ResponderAddress"] = (byte)0x20; //The target address is always 20h as a command request is always meant for the local BMC.

                for (byte b = 0x00; b <= 0x0b; b++)
                {
                    byte[] ucRequestData = { b };
                    //Refer to the standard for a description of this array of bytes.
                    inParams["RequestData"] = ucRequestData;
                    //Allows for variable length request. Always set this to the actual number of bytes contained in the RequestData array.
                    inParams["RequestDataSize"] = ucRequestData.Length;

                    ManagementBaseObject outParams = mo.InvokeMethod("RequestResponse", inParams, new InvokeMethodOptions());

                    uint ResponseDataSize = (uint)outParams["ResponseDataSize"];
                    byte[] ResponseData = (byte[])outParams["ResponseData"];
                    // This guards the read of ResponseData[2]. Replies of two bytes or fewer are
                    // skipped.
                    if (ResponseDataSize > 2)
                    {
                        if (ResponseData[2] == 0x04)
                        {
                            lanChannel = b;
                            break;
                        }
                    }
                }
            }
            catch (System.SystemException e)
            {
                WDSoftwareServicesLib.Log.Except("IPMICimElement.GetLanChannel() exception: {0}", e.Message);
            }
            return lanChannel;
        }

        /// <summary>
        /// This returns the prefix length computed by SubnetMask.GetCIDR, or 0 on failure.
        /// </summary>
        private int GetIPMISubnet(ManagementObject mo, short lanChannel)
        {
            try
            {
                ManagementBaseObject inParams = mo.GetMethodParameters("RequestResponse");
                inParams["Command"] = (byte)0x02;         //Refer to the standard for a description of this byte.
                inParams["Lun"] = (byte)0x00;         //Refer to the standard for a description of this byte.
                inParams["NetworkFunction"] = (byte)0x0C; // Refer to the standard for a description of this byte.
                inParams["ResponderAddress"] = (byte)0x20; //The target address is always 20h as a command request is always meant for the local BMC.

                // 64 bytes max data size so see chart in 11.6 of standard for data size
                // 64 bytes max per frame, protocol overhead of 5 bytes, 12 userdata bytes, checksum
                byte[] ucRequestData = { (byte)lanChannel, (byte) 6, 0, 0 }; // see page 213 of MonAdvIPMI2v1.pdf.  6 is subnet.
                //Refer to the standard for a description of this array of bytes.
                inParams["RequestData"] = ucRequestData;
                //Allows for variable length request. Always set this to the actual number of bytes contained in the RequestData array.
                inParams["RequestDataSize"] = ucRequestData.Length;

                ManagementBaseObject outParams = mo.InvokeMethod("RequestResponse", inParams, new InvokeMethodOptions());

                byte[] ResponseData = (byte[])outParams["ResponseData"];
                uint ResponseDataSize = (uint)outParams["ResponseDataSize"];

                SubnetMask subnetMask = new SubnetMask();
                // The mask bytes are stored in reverse, so the first mask byte goes into byte4.
                subnetMask.byte4 = ResponseData[2];
                subnetMask.byte3 = ResponseData[3];
                subnetMask.byte2 = ResponseData[4];
                subnetMask.byte1 = ResponseData[5];

                return subnetMask.GetCIDR();
            }
            catch (System.SystemException e)
            {
                WDSoftwareServicesLib.Log.Except("IPMICimElement.GetIPMISubnet() exception: {0}", e.Message);
            }
            return 0;
        }


        /*
            lanChannel is 08 for a Supermicro.
            Refer to the standard for a description of this byte
            38.1.2 Get Channel Info.  Page 306 of ipmi_2.0_rev1_1_specifications
lanChannel=00	539A → C2-03-08-F7-00-7B-0A 
lanChannel=01	873A → C4-28-0E-00-00-80-0E 
lanChannel=02	97A3 → C4-32-55-00-00-01-03 
lanChannel=03	103A → 80-00-00-9C-00-00-04 
lanChannel=04	115A → 80-00-00-9C-00-00-01 
lanChannel=05	124A → 80-00-00-9C-00-00-21 
lanChannel=06	132B → 86-00-00-50-00-00-11 
lanChannel=07	259A → 80-00-00-9C-00-00-04 
lanChannel=08	276A → 82-0C-29-DD-1D-89-00 C3.   Supermicro
lanChannel=09	468A → 80-00-00-9C-00-00-04 
lanChannel=0A	668A → 80-00-00-9C-00-00-04 
lanChannel=0B	859A → 80529C000004 
        */
        private string GetIPMIMacAddress(ManagementObject mo, short lanChannel)
        {
            String macAddress = "";
            try
            {
                ManagementBaseObject inParams = mo.GetMethodParameters("RequestResponse");
                inParams["Command"] = (byte)0x02;         //Refer to the standard for a description of this byte.
                inParams["Lun"] = (byte)0x00;         //Refer to the standard for a description of this byte.
                inParams["NetworkFunction"] = (byte)0x0C; // Refer to the standard for a description of this byte.
                inParams["ResponderAddress"] = (byte)0x20; //The target address is always 20h as a command request is always meant for the local BMC.

                // 64 bytes max data size so see chart in 11.6 of standard for data size
                // 64 bytes max per frame, protocol overhead of 5 bytes, 12 userdata bytes, checksum
                byte[] ucRequestData = { (byte)lanChannel, (byte) 5, 0, 0 };
                //Refer to the standard for a description of this array of bytes.
                inParams["RequestData"] = ucRequestData;
                //Allows for variable length request. Always set this to the actual number of bytes contained in the RequestData array.
                inParams["RequestDataSize"] = ucRequestData.Length;

                ManagementBaseObject outParams = mo.InvokeMethod("RequestResponse", inParams, new InvokeMethodOptions());

                byte[] ResponseData = (byte[])outParams["ResponseData"];
                uint ResponseDataSize = (uint)outParams["ResponseDataSize"];

                macAddress = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}", ResponseData[2], ResponseData[3], ResponseData[4], ResponseData[5], ResponseData[6], ResponseData[7]);
            }
            catch (System.SystemException e)
            {
                WDSoftwareServicesLib.Log.Except("IPMICimElement.GetIPMIMacAddress() exception: LanChannel={0} {1}", lanChannel, e.Message);
            }
            return macAddress;
        }


        public override string Dump()
        {
            // Only a newline is returned, so dumps show nothing for this element.
            return Environment.NewLine;
        }
    }
}
