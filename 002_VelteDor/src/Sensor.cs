using WDSoftwareServicesLib;
using System.Management;

namespace VelteDor
{
    public delegate void SensorCimElementEventHandler(object sender, SensorCimElement e);
    //
    // MSFT_Sensor class
    // Physical sensors are discrete measurement devices of any type, such as temperature, voltage, current, tachometer speed, or any number of other values.
    //
    //note:     CIM_Sensor is identical to MSFT_Sensor.  Use the CIM classes wherever possible
    //note:     MSFT_Sensor is the base class of MSFT_NumericSensor.
    public class Sensor : CimElementList
    {
        /// <summary>
        /// Double-checked lock, so only one Sensor list is ever created.
        /// </summary>
        public static Sensor GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new Sensor();
                    }
                }
            }
            return _instance;
        }

        protected Sensor()
            : base(Namespace, Class)
        {}

        //Global variable _instance is used by GetInstance() to access this cllass singlton.
        //Not a good practice to initialize a singleton variable and never free it, like the below.
        static string Namespace = "\\root\\hardware";
        static string Class = "Sensor";
        static string Query = "Select * from " + Class;
        /// <summary>
        /// This is created lazily and kept for the lifetime of the process.
        /// </summary>
        static Sensor _instance = null;
        static object lockObject = new object();
    };
}
