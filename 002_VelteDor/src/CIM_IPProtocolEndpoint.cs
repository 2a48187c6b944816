using System.Linq;
using System.Management;


//
// CIM_IPProtocolEndpoint cim class
// A ProtocolEndpoint that uses the Internet Protocol (IP) to exchange data.
// It is the representation of an IP account including the IP address of a system, its corresponding SubnetMask and other data
//
// Description: Select * from CIM_IPProtocolEndpoint
//
//note: MSFT_IPProtocolEndpoint does not exist.
namespace VelteDor
{
    /// <summary>
    /// Handlers receive one endpoint element.
    /// </summary>
    public delegate void CIM_IPProtocolEndpointEventHandler(object sender, IPProtocolEndpointCimElement e);
    
    public class CIM_IPProtocolEndpoint : CimElementList
    {
        /// <summary>
        /// Double-checked lock, so all callers share one list.
        /// </summary>
        public static CIM_IPProtocolEndpoint GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new CIM_IPProtocolEndpoint();
                    }
                }
            }
            return _instance;
        }

        protected CIM_IPProtocolEndpoint()
            : base(Namespace, Class)
        {}

        //Global variable _instance is used by GetInstance() to access this cllass singlton.
        //Not a good practice to initialize a singleton variable and never free it, like the below.
        static string Namespace = "\\root\\StandardCimv2";
        static string Class = "CIM_IPProtocolEndpoint";
        static string Query = "Select * from " + Class;
        static CIM_IPProtocolEndpoint _instance = null;
        static object lockObject = new object();
    };
}
