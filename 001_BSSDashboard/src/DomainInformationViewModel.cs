/*
 * Feeds the domain information panel with the server's host name and its domain or workgroup, and
 * offers a click command that launches the computer-name dialog. The constructor subscribes to
 * App.ServerInfo.InfoChanged. Each change posts a delegate to the UI dispatcher that copies the
 * values and clears IsQuerying. IsQuerying starts true, so the panel shows a query in progress
 * until the first change event is handled.
 */
using System;
using System.Security;
using System.Windows.Input;
using System.Windows;
using System.Diagnostics;

using VelteDor;
using WDUtilities;

namespace BSSDashboard
{
    public class DomainInformationViewModel : ViewModelBase
    {
        #region command handlers and properties
        protected ICommand clickCommand;
        /// <summary>
        /// Returns the background click handling command
        /// </summary>
        public ICommand ClickCommand
        {
            get
            {
                if (clickCommand == null)
                {
                    // Built once and cached; the action runs OnClick under a lock on this view
                    // model, and the can-execute test always allows it.
                    clickCommand = new RelayCommand(param => { lock (this) { OnClick(); } },
                                                    param => { return true; });
                }

                return clickCommand;
            }
        }

        private void OnClick()
        {
            try
            {
                System.Diagnostics.Process process = App.LaunchProcess("SystemPropertiesComputerName.exe");
                // Blocks the calling thread until the launched process exits.
                process.WaitForExit();
            }
            catch (Exception e)
            {
                // An exception from launching or waiting is logged as an error to file and event
                // log and goes no further, so a failed launch does not break the command.
                App.Logger.Log(Logger.Destination.FileAndEvent, 
                               Logger.Severity.Error, 
                               "DomainInformationViewModel.OnClick", 
                               "Threw an exception",  
                               e);            
            }
        }
        #endregion

        public DomainInformationViewModel()
        {
            App.ServerInfo.InfoChanged += InfoChanged;
        }

        #region public members
        private bool isQuerying = true;
        public bool IsQuerying
        {
            get
            {
                return isQuerying;
            }

            set
            {
                isQuerying = value;
                OnPropertyChanged("IsQuerying");
            }
        }

        private string serverName = string.Empty;
        public string ServerName
        {
            get
            {
                return serverName;
            }

            set
            {
                serverName = value;
                OnPropertyChanged("ServerName");
            }
        }

        private string workGroup = string.Empty;
        public string Workgroup
        {
            get
            {
                return workGroup;
            }

            set
            {
                workGroup = value;
                OnPropertyChanged("Workgroup");
            }
        }
        #endregion

        #region event handlers
        private void InfoChanged(object sender, VelteTec.BaseInfoChangeEventArgs e)
        {
            SimpleDelegate myDelegate = delegate()
                                            {
                                                // this is being run on the User Interface Thread
                                                ServerName = App.ServerInfo.HostName;
                                                // Example: a domain-joined server shows its domain
                                                // name here, and a standalone server shows its
                                                // workgroup name in the same Workgroup property.
                                                Workgroup = App.ServerInfo.IsPartOfDomain ? 
                                                            App.ServerInfo.Domain : App.ServerInfo.Workgroup;
                                                IsQuerying = false;
                                            };
            App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, myDelegate);
        }
        #endregion
    }
}
