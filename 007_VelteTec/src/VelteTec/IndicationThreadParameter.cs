/*
 * Bundles an indication class name, its namespace and an AutoResetEvent into one object, so all
 * three can travel together as a single argument. The constructor sets all three, and the
 * read-write properties expose them without validation, so null values are accepted.
 */
using System.Threading;


namespace VelteTec
{
    public class IndicationThreadParameter
    {
        #region Private Data Members

        private string _indicationClassName;
        private string _indicationNamespace;
        /// <summary>
        /// The event is held by reference, so the code that created this object and whoever
        /// receives it signal and wait on the same AutoResetEvent instance.
        /// </summary>
        private AutoResetEvent _eventToFire;

        #endregion



        #region Public Methods

        public string IndicationClassName
        {
            get { return _indicationClassName; }
            set { _indicationClassName = value; }
        }


        public string IndicationNamespace
        {
            get { return _indicationNamespace; }
            set { _indicationNamespace = value; }
        }


        public AutoResetEvent EventToFire
        {
            get { return _eventToFire; }
            set { _eventToFire = value; }
        }


        public IndicationThreadParameter(string indicationClassName, string indicationNamespace, AutoResetEvent eventToFire)
        {
            _indicationClassName = indicationClassName;
            _indicationNamespace = indicationNamespace;
            _eventToFire = eventToFire;
        }

        #endregion

    }
}
