using System.Linq;
using System.Management;


//
// CIM_NetworkPort cim class
// A NetworkPort is a specialized type of LogicalPort which transmits and receives digital information over a communications interface.
// So Ethernet interfaces, Token Ring interfaces and other types of digital communications interfaces are examples of NetworkPorts.
//
// Description: Select * from CIM_NetworkPort
//
//
namespace VelteDor
{
    public delegate void CIM_NetworkPortEventHandler(object sender, NetworkPortCimElement e);
    
    public class CIM_NetworkPort : CimElementList
    {
        /// <summary>
        /// Double-checked lock, so there is one shared port list.
        /// </summary>
        public static CIM_NetworkPort GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new CIM_NetworkPort();
                    }
                }
            }
            return _instance;
        }

        protected CIM_NetworkPort()
            : base(Namespace, Class)
        {}

        //Global variable _instance is used by GetInstance() to access this cllass singlton.
        //Not a good practice to initialize a singleton variable and never free it, like the below.
        static string Namespace = "\\root\\StandardCimv2";
        static string Class = "CIM_NetworkPort";
        static string Query = "Select * from " + Class;
        static CIM_NetworkPort _instance = null;
        static object lockObject = new object();
    }
}
