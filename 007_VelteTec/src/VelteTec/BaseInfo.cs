/*
 * Base for WMI-published instance classes that carry a target computer, user name and password.
 * The parameterless constructor copies the static defaults, and the other stores its arguments
 * without checks. Load, Dispose and RaiseInfoChanged are empty virtual hooks for derived classes
 * to override.
 */
namespace VelteTec
{
    using System;
    using System.Management.Instrumentation;

    [InstrumentationClass(InstrumentationType.Instance)]
    public class BaseInfo : IDisposable
    {
	    #region Override Variables

        /// <summary>
        /// These defaults are public, mutable statics read only by the parameterless constructor,
        /// so changing them affects objects built afterwards, not existing ones.
        /// </summary>
        public static string _defaultComputer = @"\\localhost";

        public static string _defaultUsername = "";

        public static string _defaultPassword = "";

	    public static string _defaultNamespace = @"\root\StandardCimv2";

        /// <summary>
        /// Registry key of the product's own values, below the root that WDSoftwareServicesLib.Registry
        /// already adds; both are empty, so the key is that root, where the update service keeps Version.
        /// </summary>
        protected const string service_key_root_path = "";
        protected const string service_key_bp_app_path = "";

	    private string _remoteComputer;
	    private string _userName;
	    private string _password;

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string RemoteComputer
        {
            get { return _remoteComputer; }
            set { _remoteComputer = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
	    #endregion
	    #region Constructor/Misc Methods

        public BaseInfo() : this(_defaultComputer, _defaultUsername, _defaultPassword)
        {
        }

        public BaseInfo(string remoteComputer, string username, string password)
        {
            this._remoteComputer = remoteComputer;
            this._userName = username;
            this._password = password;
        }

        public virtual void Load()
	    {
	    }

        public virtual void Dispose()
        {
        }

        public virtual void RaiseInfoChanged()
        {
        }

        /// <summary>
        /// IgnoreMember keeps this handler out of the published WMI members. Because it is a plain
        /// field rather than an event, any holder can replace or invoke it, and it is null until
        /// assigned.
        /// </summary>
        [IgnoreMember]
        public EventHandler<BaseInfoChangeEventArgs> InfoChanged = null;
        #endregion
    }
}
