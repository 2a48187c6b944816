/*
 * Backs the dialog for sending logs: its proceed command gathers logs through App.SupportInfo and,
 * on success, opens a support web address carrying the device details and log file name, then asks
 * the dialog to close. If gathering yields no LogRecovery, it clears IsChecked and sets
 * IsGatherLogError so the view can react while the dialog stays open. Each command object is
 * created on first access and can always execute; the close command just requests closing, and the
 * privacy command opens a fixed web page.
 */
using System;
using System.Windows.Input;
using System.Text;
using VelteTec;
using System.Diagnostics;


namespace BSSDashboard
{
    public class SendLogsToWDDialogViewModel : ViewModelBase
    {
        #region Fields

        private ICommand closeCommand;
        private ICommand privacyPolicyCommand;
        private ICommand proceedCommand;
        /// <summary>
        /// IsChecked is reset to false after a failed gather; IsGatherLogError is only ever set to
        /// true in this class.
        /// </summary>
        private bool isChecked;
        private bool isQuerying;
        private bool isGatherLogError;

        #endregion

        #region Properties and Indexers

        public SendLogsToWDDialogViewModel()
        {
        }

        public bool IsChecked
        { 
            get { return isChecked; }
            set
            {
                isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public bool IsQuerying
        { 
            get { return isQuerying; }
            set
            {
                isQuerying = value;
                OnPropertyChanged("IsQuerying");
            }
        }

        public bool IsGatherLogError
        { 
            get { return isGatherLogError; }
            set
            {
                isGatherLogError = value;
                OnPropertyChanged("IsGatherLogError");
            }
        }

        #endregion      

        #region Propertycommands
        public void OnProceedCommandClick()
        {
            // LogRecovery is read afterwards as the result: non-null means logs were gathered.
            App.SupportInfo.GatherLogs(true);

            if (App.SupportInfo.LogRecovery != null)
            {
                StringBuilder url = new StringBuilder();
                url.Append("http://websupport.vendor.example/rn/nassupport.asp?devsn=");
                url.Append(App.SupportInfo.LogRecovery.SerialNum);
                url.Append("&devmodel=");
                url.Append(App.SupportInfo.LogRecovery.ModelManufacturingString);
                url.Append("&devnastype=");
                url.Append(App.SupportInfo.LogRecovery.NasType);
                url.Append("&devlang=");
                url.Append(App.SupportInfo.LogRecovery.Lang);
                url.Append("&devhash=");
                // The query ends with the log id plus ".zip", e.g. an id of abc123 gives
                // devhash=abc123.zip.
                url.Append(App.SupportInfo.LogRecovery.LogId + ".zip");

                App.Logger.Log(Logger.Destination.File, Logger.Severity.Information,
                    "SendLogsToWDDialogViewModel.OnProceedCommandClick", "Accepted DALMEVIA policy, logs gathered");

                // The dialog is asked to close only after the launch call returns.
                App.LaunchProcess(url.ToString());

                this.OnClosingRequest();
            }
            else
            {
                App.Logger.Log(Logger.Destination.File, Logger.Severity.Information,
                    "SendLogsToWDDialogViewModel.OnProceedCommandClick", "Accepted DALMEVIA policy, error gathering logs");

               // IsChecked goes back to false and the error flag is raised; no close request is
               // made on this path.
               this.IsChecked = false;               
               this.IsGatherLogError = true;
            } 
        }

        public ICommand ProceedCommand
        {
            get
            {
                // Created once and reused, so the view always receives the same command instance;
                // CanExecute always returns true.
                if (proceedCommand == null)
                {
                    proceedCommand = new RelayCommand(delegate(object param)
                    {
                        // Runs under a lock on the view model, so two invocations of these
                        // commands never run their handlers at the same time.
                        lock (this)
                        {
                           this.OnProceedCommandClick();
                        }
                    }, delegate(object param)
                        {
                            return true;
                        });
                }
                return proceedCommand;
            }
        }

        public void OnClose()
        {
            // Raises the same close request the successful proceed path uses.
            this.OnClosingRequest();         
        }

        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new RelayCommand(delegate(object param)
                    {
                        lock (this)
                        {
                           this.OnClose();
                        }
                    }, delegate(object param)
                    {
                        return true;
                    });
                }
                return closeCommand;
            }
        }

        
        public void OnPrivacyPolicyClick()
        {
            // Process.Start with a web address opens it with the system's default handler.
            System.Diagnostics.Process.Start("http://www.vendor.example/en/company/corporateinfo/privacy.aspx");            
        }

        public ICommand PrivacyPolicyCommand
        {
            get
            {
                if (privacyPolicyCommand == null)
                {
                    privacyPolicyCommand = new RelayCommand(delegate(object param)
                    {
                        lock (this)
                        {
                           this.OnPrivacyPolicyClick();
                        }
                    }, delegate(object param)
                        {
                            return true;
                        });
                }
                return privacyPolicyCommand;
            }
        }
        #endregion
    }
}
