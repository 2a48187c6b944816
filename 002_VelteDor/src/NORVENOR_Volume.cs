/*
 * Lists the objects of the NORVENOR_Volume class in the \root\LanteLio namespace through the
 * CimElementList base, adding no logic of its own. GetInstance lazily creates one shared instance
 * behind a double-checked lock.
 */
using System.Linq;
using System.Management;
using WDSoftwareServicesLib;

namespace VelteDor
{
    public class NORVENOR_Volume : CimElementList
    {
        private static string Namespace = "\\root\\LanteLio";
        private static string Class = "NORVENOR_Volume";
        private static string Query = "Select * from " + Class;

        private static NORVENOR_Volume _instance = null;
        private static object lockObject = new object();

        public static NORVENOR_Volume GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new NORVENOR_Volume();
                    }
                }
            }
            return _instance;
        }

        public NORVENOR_Volume() : base(Namespace, Class) { }
    }
}
