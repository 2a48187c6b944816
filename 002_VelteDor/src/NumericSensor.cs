using WDSoftwareServicesLib;
using System.Management;

namespace VelteDor
{
    /// <summary>
    /// Handlers receive one loaded sensor element.
    /// </summary>
    public delegate void NumericSensorCimElementEventHandler(object sender, NumericSensorCimElement e);
    //
    // MSFT_NumericSensor class
    // A sensor that can monitor a specific measurement and can have thresholds set to determine the operating state of the measurement.
    //
    //note:     CIM_NumericSensor is identical to MSFT_NumericSensor, and MSFT_Sensor is identical to CIM_Sensor.  Use the CIM classes wherever possible.
    //note:      MSFT_Sensor is the base class of MSFT_NumericSensor.
    public class NumericSensor : CimElementList
    {
        /// <summary>
        /// Double-checked lock: the outer test avoids taking the lock once the instance exists, and
        /// the inner test stops two threads from both creating it.
        /// </summary>
        public static NumericSensor GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new NumericSensor();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Protected, so instances come only from GetInstance or from a subclass.
        /// </summary>
        protected NumericSensor()
            : base(Namespace, Class)
        {}

        //Global variable _instance is used by GetInstance() to access this cllass singlton.
        //Not a good practice to initialize a singleton variable and never free it, like the below.
        static string Namespace = "\\root\\hardware";
        static string Class = "NumericSensor";
        static string Query = "Select * from " + Class;
        /// <summary>
        /// It is created on first use and never released for the life of the process.
        /// </summary>
        static NumericSensor _instance = null;
        static object lockObject = new object();
    };
}
