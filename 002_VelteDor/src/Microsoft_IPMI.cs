using System.Linq;
using System.Management;


//
// Microsoft_IPMI reqest and response to get ip and mac addresses.
// https://technet.microsoft.com/en-us/library/dn282276.aspx?f=253&mspperror=-2147217396
//
namespace VelteDor
{
    /// <summary>
    /// This wraps the root\wmi Microsoft_IPMI class. Each element loaded from it issues raw IPMI
    /// requests.
    /// </summary>
    public class Microsoft_IPMI : CimElementList
    {
        /// <summary>
        /// Double-checked lock, so there is one shared instance.
        /// </summary>
        public static Microsoft_IPMI GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new Microsoft_IPMI();
                    }
                }
            }
            return _instance;
        }

        protected Microsoft_IPMI()
            : base(Namespace, Class)
        {}

        //Global variable _instance is used by GetInstance() to access this cllass singlton.
        //Not a good practice to initialize a singleton variable and never free it, like the below.
        static string Namespace = "\\root\\wmi";
        static string Class = "Microsoft_IPMI";
        static string Query = "Select * from " + Class;
        /// <summary>
        /// The instance is never released.
        /// </summary>
        static Microsoft_IPMI _instance = null;
        static object lockObject = new object();
    }
}
