/*
 * Reads the properties of a computer system through CIM_ComputerSystem and exposes them as
 * read-only properties. Load fills the cached fields, and RaiseInfoChanged refills them and then
 * notifies InfoChanged subscribers with this instance. StartListening replaces any running
 * ServerInfoListener with a new one bound to this object, and StopListening or Dispose stops it.
 * The backing fields are written only by LoadComputerSystemProperties, so the properties hold
 * their previous values until a load runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelteDor;
using WDSoftwareServicesLib;

namespace VelteTec
{
    /// <summary>
    /// Maintains Server Information
    /// </summary>
    public class ServerInfo : BaseInfo
    {

        #region fields and properties

        private string _bootUpState;
        private string _description;
        private string _hostName;
        private string _domain;
        private string _domainRole;
        private bool _isPartOfDomain;
        private string _name;
        private string _status;
        private string _systemType;
        private string _workGroup;


        public string HostName
        {
            get { return _hostName; }
        }
        public string Domain
        {
            get { return _domain; }
        }
        public string BootUpState
        {
            get { return _bootUpState; }
        }
        public string Description
        {
            get { return _description; }
        }
        public string DomainRole
        {
            get { return _domainRole; }
        }
        public bool IsPartOfDomain
        {
            get { return _isPartOfDomain; }
        }
        public string Name
        {
            get { return _name; }
        }
        public string Status
        {
            get { return _status; }
        }
        public string SystemType
        {
            get { return _systemType; }
        }
        public string Workgroup
        {
            get { return _workGroup; }
        }



        #endregion //fields and properties

        #region constructors and destructors

        /// <summary>
        /// Uses the base class defaults for computer, user name and password. No properties are
        /// loaded here.
        /// </summary>
        public ServerInfo()
            : this(_defaultComputer, _defaultUsername, _defaultPassword)
        {
        }

        /// <summary>
        /// Only stores the connection details through the base constructor, so Load must be called
        /// before the properties return anything.
        /// </summary>
        public ServerInfo(string remoteComputer, string username, string password) : base(remoteComputer, username, password)
        {
        }

        #endregion //constructors and destructors 

        #region WMI EVENT WATCH LOGIC


        /// <summary>
        /// Marked volatile so a listener reference written by one thread is seen by others that
        /// call StopListening.
        /// </summary>
        private volatile ServerInfoListener _workerThread = null;

        public void StartListening()
        {
            object[] parms;
            try
            {
                // Stopping first means an earlier listener from this instance is stopped and
                // dropped before its replacement starts.
                StopListening();

                _workerThread = new ServerInfoListener(this);
                _workerThread.Start();
            }
            catch (System.Management.ManagementException e)
            {
                // Each handler passes the exception text as the single format argument and
                // swallows the exception. A failure in the constructor leaves _workerThread null,
                // while a failure in Start leaves the new listener assigned.
                parms = new object[1];
                parms[0] = e.ToString();
                Log.Except("ServerInfo.StartListening: Management exception {0}", parms);
            }
            catch (System.SystemException e)
            {
                parms = new object[1];
                parms[0] = e.ToString();
                Log.Except("ServerInfo.StartListening: System exception {0}", parms);
            }
            catch (System.Exception e)
            {
                parms = new object[1];
                parms[0] = e.ToString();
                Log.Except("ServerInfo.StartListening: General exception {0}", parms);
            }

        }

        public void StopListening()
        {
            // The null check makes repeated calls, or a call before any start, do nothing.
            if (null != _workerThread)
            {
                _workerThread.Stop();
                _workerThread = null;
            }
        }

        #endregion //WMI EVENT WATCH LOGIC


        //  Loads server/computer properties
        public override void Load()
        {
            LoadComputerSystemProperties();
        }

        //  Stops listening for changes
        public override void Dispose()
        {
            StopListening();
        }

        //  Causes server/computer properties to be reloaded - raising event
        public override void RaiseInfoChanged()
        {
            // Copying the event to a local keeps the null check and the call on the same delegate
            // if a subscriber leaves in between. The reload happens only when someone is
            // subscribed.
            EventHandler<BaseInfoChangeEventArgs> handler = InfoChanged;
            if (null != handler)
            {
                LoadComputerSystemProperties();
                handler(this, new BaseInfoChangeEventArgs(this));
            }

        }

        //Loads computer/server properties
        private void LoadComputerSystemProperties()
        {
            CIM_ComputerSystem Computers = CIM_ComputerSystem.GetInstance();
            // Refreshes the collection before it is enumerated.
            Computers.Load();
            ComputerSystemCimElement computer;
            //Only the first computer system is used
            foreach (KeyValuePair<object, CimElement> kvPair in Computers)
            {
                // A value of any other element type throws InvalidCastException. An empty
                // collection leaves every field unchanged.
                computer = (ComputerSystemCimElement)kvPair.Value;
                _bootUpState = computer.BootUpState;
                _description = computer.Description;
                _hostName = computer.DNSHostName;
                _domain = computer.Domain;
                // The numeric role is stored as display text rather than as the enum.
                _domainRole = GetDomainRoleString(computer.DomainRole);
                _name = computer.Name;
                _isPartOfDomain = computer.PartOfDomain;
                _status = computer.Status;
                _systemType = computer.SystemType;
                _workGroup = computer.WorkGroup;
                // Leaving after the first entry means only one computer system is read, even if
                // several are returned.
                break;
            }
        }


        //Returns a get descriptive text from the domain role ID
        private string GetDomainRoleString(DomainRoleEnum role)
        {
            switch (role)
            {
                case DomainRoleEnum.StandaloneWorkstation:
                    return "Standalone Workstation";
                case DomainRoleEnum.MemberWorkstation:
                    return "Member Workstation";
                case DomainRoleEnum.StandaloneServer:
                    return "Standalone Server";
                case DomainRoleEnum.MemberServer:
                    return "Member Server";
                case DomainRoleEnum.BackupDomainController:
                    return "Backup Domain Controller";
                case DomainRoleEnum.PrimaryDomainController:
                    return "Primary Domain Controller";
                // Any role outside the six listed values yields an empty string rather than an
                // error.
                default:
                    return string.Empty;
            }
        }

    }

}
