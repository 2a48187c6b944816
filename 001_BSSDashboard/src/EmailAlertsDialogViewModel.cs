using System;
using System.Windows;
using System.Windows.Input;
using WDLocale;
using VelteTec;
using WDUtilities;


namespace BSSDashboard
{
    /// <summary>View Model for use with Email Alert dialog</summary>
    public class EmailAlertsDialogViewModel : ViewModelBase
    {
        //--------------------------------------------------------
        // Fields
        //--------------------------------------------------------

        // enable/disable email alerts
        private bool isEmailAlertsEnabled;
        // email addresses to recipients who are to be sent alerts
        private string recipientsEmail = string.Empty;
        // sender's email address
        private string fromEmail = string.Empty;
        // use built-in mail server or SMTP server
        private bool useWDServer = true;

        // SMTP server fields
        private bool userSpecifiedServer = false;
        private string smtpServerName = string.Empty;
        /// <summary>
        /// An unset port stays 0, which validation rejects when a custom server is chosen.
        /// </summary>
        private UInt16 smtpPort = 0;
        private bool isAuthenticationRequired = false;
        private string username = string.Empty;

        // method data members
        protected ICommand cancelCommand;
        protected ICommand saveCommand;
        protected ICommand sendTestEmailCommand;
    
        // Constructor
        public EmailAlertsDialogViewModel()
        {
            // Loads the stored settings through the property setters, so each one raises its
            // change notification during construction.
            GetFromTranslationLayer();
        }

        //--------------------------------------------------------
        // Property Members
        //--------------------------------------------------------
        
        /// <summary>Indicates email alerts are enabled</summary>
        public bool IsEmailAlertsEnabled
        {
            get
            {
                return this.isEmailAlertsEnabled;
            }
            set
            {
                this.isEmailAlertsEnabled = value;
                OnPropertyChanged("IsEmailAlertsEnabled");
            }
        }

        /// <summary>Email address of recipient(s) who receive alerts</summary>
        public string RecipientsEmail 
        {
            get
            {
                return recipientsEmail;
            }
            set
            {
                // The whole list is trimmed here; a null value would throw, so the stored address
                // must be a string.
                recipientsEmail = value.Trim();
                OnPropertyChanged("RecipientsEmail");
            }
        }

        /// <summary>Email address of sender</summary>
        public string FromEmail
        {
            get
            {
                return this.fromEmail;
            }
            set
            {
                this.fromEmail = value.Trim();
                OnPropertyChanged("FromEmail");
            }
        }

        /// <summary>Indicate use of built-in mail server</summary>
        public bool UseWDServer
        {
            get
            {
                return this.useWDServer;
            }
            set
            {
                this.useWDServer = value;
                OnPropertyChanged("UseWDServer");
            }
        }

        /// <summary>Indicate user specified mail server</summary>
        public bool UserSpecifiedServer
        {
            get
            {
                return this.userSpecifiedServer;
            }
            set
            {
                this.userSpecifiedServer = value;
                OnPropertyChanged("UserSpecifiedServer");
                // IsAuthenticationCredentialsEnabled is derived from this flag, so bound username
                // and password fields must be told it changed.
                OnPropertyChanged("IsAuthenticationCredentialsEnabled");
            }
        }

        /// <summary> SMTP server name </summary>
        public string SMTPServername
        {
            get
            {
                // Trimmed on read, not on write. The text box keeps any spaces, but validation and
                // saving see the trimmed name, so an all-blank name counts as empty.
                return this.smtpServerName.Trim();
            }
            set
            {
                this.smtpServerName = value;
                OnPropertyChanged("SMTPServername");
            }
        }

        /// <summary>SMTP server port</summary>
        public UInt16 SMTPPort
        {
            get
            {
                return this.smtpPort;
            }
            set
            {
                this.smtpPort = value;
                OnPropertyChanged("SMTPPort");
            }
        }

        /// <summary>Indicates SMTP server requires SSL</summary>
        public bool IsSSLRequired 
        { 
            // Unlike the other flags, this raises no change notification. In this class it is set
            // only while loading.
            get; 
            set; 
        }

        /// <summary>Indicates SMTP server requires authentication</summary>
        public bool IsAuthenticationRequired 
        { 
            get
            {
                return this.isAuthenticationRequired;
            }
            set
            {
                this.isAuthenticationRequired = value;
                OnPropertyChanged("IsAuthenticationRequired");
                OnPropertyChanged("IsAuthenticationCredentialsEnabled");
            }
        }

        /// <summary>Controls if Username and password fields are enabled</summary>
        public bool IsAuthenticationCredentialsEnabled
        {
            get
            {
                // Credentials are editable only for a custom server that also requires login.
                return this.UserSpecifiedServer && this.IsAuthenticationRequired;
            }
        }

        /// <summary>Username for SMTP server</summary>
        public string Username 
        {
            get
            {
                return this.username;
            }
            set 
            {
                this.username = value.Trim();
                OnPropertyChanged("Username");
            }
        }

        /// <summary>Password for SMTP server</summary>
        public string Password 
        { 
            // Not trimmed, unlike Username: spaces typed in the password are kept.
            get;
            set; 
        }

        //--------------------------------------------------------
        // Methods
        //--------------------------------------------------------

        /// <summary>
        /// Fill in view model variables from translation layer
        /// </summary>
        private void GetFromTranslationLayer()
        {
            IsEmailAlertsEnabled = App.AlertEmailInfo.EnableEmailNotification;
            RecipientsEmail = App.AlertEmailInfo.ToAddress;
            FromEmail = App.AlertEmailInfo.FromAddress;
            UseWDServer = App.AlertEmailInfo.UseWDSMTPServer;
            // Two separate flags are kept as opposites. Saving and the test send branch on
            // UseWDServer, while validation and the server-field save branch on
            // UserSpecifiedServer.
            UserSpecifiedServer = !App.AlertEmailInfo.UseWDSMTPServer;
            SMTPServername = App.AlertEmailInfo.SmtpServerName;
            SMTPPort = App.AlertEmailInfo.SmtpServerPort;
            IsSSLRequired = App.AlertEmailInfo.SmtpServerRequiresSSL;
            IsAuthenticationRequired = App.AlertEmailInfo.SmtpServerRequiresAuth;
            Username = App.AlertEmailInfo.SmtpUserName;
            Password = App.AlertEmailInfo.SmtpUserPassword;
        }

        /// <summary>
        /// Send user settings to translation layer
        /// </summary>
        private void SaveToTranslationLayer()
        {
            // Always written. The other settings are written only while alerts are enabled, so
            // disabling alerts leaves the stored addresses and server settings as they were.
            App.AlertEmailInfo.EnableEmailNotification = IsEmailAlertsEnabled;

            if(IsEmailAlertsEnabled)
            {
                // target
                App.AlertEmailInfo.ToAddress = RecipientsEmail;
                // source
                App.AlertEmailInfo.FromAddress = FromEmail;
                App.AlertEmailInfo.UseWDSMTPServer = UseWDServer;
                // With the built-in server chosen, the stored custom server settings are left
                // untouched for a later switch back.
                if (UserSpecifiedServer)
                {
                    // server 
                    App.AlertEmailInfo.SmtpServerName = SMTPServername;
                    App.AlertEmailInfo.SmtpServerPort = SMTPPort;
                    App.AlertEmailInfo.SmtpServerRequiresSSL = IsSSLRequired;

                    // .. credentials
                    App.AlertEmailInfo.SmtpServerRequiresAuth = IsAuthenticationRequired;
                    // Written whenever a custom server is saved, even with authentication off.
                    App.AlertEmailInfo.SmtpUserName = Username;
                    App.AlertEmailInfo.SmtpUserPassword = Password;
                }
            }
        }

        /// <summary>
        /// Validate input fields
        /// </summary>
        /// <returns>True if all the input fields are valid. False otherwise.</returns>
        protected bool ValidateInputFields(ref string errorMessage)
        {
            // do not check other fields if service disabled
            if (!IsEmailAlertsEnabled)
            {
                // there is nothing to validate
                // results OK
                return true;
            }

            // check mandatory fields for the service
            // .. need email addresses
            if (string.IsNullOrEmpty(RecipientsEmail))
            {
                // The checks stop at the first failure, so only one message is reported. On
                // success errorMessage is left unchanged.
                errorMessage = LocaleMgr.Instance.LookupString("INVALID_EMAIL_ERROR");
                return false;
            }
            string[] recipientEmailAddresses = RecipientsEmail.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (recipientEmailAddresses.Length < 1)
            {
                errorMessage = LocaleMgr.Instance.LookupString("INVALID_EMAIL_ERROR");
                return false;
            }

            foreach (string address in recipientEmailAddresses)
            {
                if (StringUtils.IsValidEmailAddress(address.Trim()) == false)
                {
                    errorMessage = LocaleMgr.Instance.LookupString("INVALID_EMAIL_LIST_ERROR");
                    return false;
                }
            }
            
            
            // .. if using custom smtp server, validate custom fields
            if (UserSpecifiedServer)
            {
                // from Email
                if (StringUtils.IsValidEmailAddress(FromEmail) == false)
                {
                    // The sender is checked only for a custom server. With the built-in server it
                    // is passed on unchecked.
                    errorMessage = LocaleMgr.Instance.LookupString("INVALID_EMAIL_ERROR");
                    return false;
                }

                // .. smtp servername; not empty
                if (string.IsNullOrEmpty(SMTPServername))
                {
                    errorMessage = LocaleMgr.Instance.LookupString("EMPTY_SERVERNAME_ERROR");
                    return false;
                }

                // .. smtp port not empty; valid range fo decimal
                if (SMTPPort < 1 || SMTPPort > 65535)
                {
                    errorMessage = LocaleMgr.Instance.LookupString("SMTPPORT_OUT_OF_RANGE_ERROR");
                    return false;
                }

                // ssl and authentication checkboxes do not need validation
                // ssl is either checked/unchecked
                // authentication is either checked/not checked


                // .. if authenticate checked; check other fields not empty
                if (IsAuthenticationRequired)
                {
                    // .. username not empty
                    if (string.IsNullOrEmpty(Username) || string.IsNullOrWhiteSpace(Username))
                    {
                        errorMessage = LocaleMgr.Instance.LookupString("EMPTY_USERNAME_ERROR");
                        return false;
                    }

                    // password not empty
                    if (string.IsNullOrEmpty(Password) || string.IsNullOrWhiteSpace(Password))
                    {
                        errorMessage = LocaleMgr.Instance.LookupString("EMPTY_PASSWORD_ERROR");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Close email alerts dialog
        /// </summary>
        private void CloseEmailAlerts()
        {
            OnClosingRequest();
        }

        //--------------------------------------------------------
        // Commands
        //--------------------------------------------------------        

        /// <summary>
        /// Invoked when user has selected cancel
        /// </summary>
        public void OnCancel()
        {
            // do nothing; close dialog
            CloseEmailAlerts();
        }

        /// <summary>
        /// Gets command invoked when Cancel button is pressed
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    // All three commands lock this instance, so cancel, save and test send never
                    // run at the same time. Each can always execute.
                    cancelCommand = new RelayCommand(param => { lock (this) { this.OnCancel(); } }, param => true);
                }
                return cancelCommand;
            }
        }


        /// <summary>
        /// Invoked when user has selected save
        /// </summary>
        public void OnSave()
        {
            string errorMessage = string.Empty;

            // get error message from validation
            if (!ValidateInputFields(ref errorMessage))
            {
                // On failure the dialog stays open and nothing is saved.
                MessageBox.Show(errorMessage);
                return;
            }

            // enable alerts: save settings in translation layer
            SaveToTranslationLayer();

            // close dialog
            CloseEmailAlerts();
        }

        /// <summary>
        /// Gets command invoked when Save button is pressed
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    saveCommand = new RelayCommand(param => { lock (this) { this.OnSave(); } }, param => true);
                }
                return saveCommand;
            }
        }

        /// <summary>
        /// Invoked when user has selected send test email
        /// </summary>
        public void OnSendTestEmail()
        {
            string errorMessage = string.Empty;
            
            try
            {
                // validate inputs
                if(!ValidateInputFields(ref errorMessage))
                {
                    // When alerts are disabled, validation passes without checking any field, so
                    // the test send uses whatever the fields hold.
                    MessageBox.Show(LocaleMgr.Instance.LookupString("SERVER_FIELDS_ERROR") + " " + errorMessage);
                    return;
                }

                      
                // build email parameters
                string subject = LocaleMgr.Instance.LookupString("TEST_EMAIL_SUBJECT_txt");
                // The localized body takes the server's host name as its first format argument.
                string body = string.Format(LocaleMgr.Instance.LookupString("TEST_EMAIL_BODY_txt"), App.ServerInfo.HostName);
                
                 // Send
                // check if it's the built-in SMTP Server, send email straight away.
                if(UseWDServer)
                {
                    // Sends with the current, unsaved field values. The recipient list goes
                    // through as the raw comma-separated string. A false result falls through to
                    // the failure message.
                    if (App.AlertEmailInfo.SendEmail(FromEmail, RecipientsEmail, subject, body))
                    {
                        // success; notify the user
                        MessageBox.Show(LocaleMgr.Instance.LookupString("TEST_EMAIL_SENT"));
                        // done
                        return;
                    }
                }
                else // custom Email server
                {
                    // send email
                    if(App.AlertEmailInfo.SendEmail(FromEmail, RecipientsEmail,
                                        subject, body,
                                        SMTPPort, SMTPServername,
                                        IsSSLRequired, IsAuthenticationRequired,
                                        Username, Password))
                    {
                        // success; notify the user
                        MessageBox.Show(LocaleMgr.Instance.LookupString("TEST_EMAIL_SENT"));
                        // done
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // A thrown exception is logged and then ends in the same failure message as a
                // false result, so the user sees one message either way.
                App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error,
                    "EmailAlertsDialogViewModel.SendServerFieldsToTranslationLayer", 
                    "Failed to send test email", ex);
            }

            // failure; notify the user
            errorMessage = LocaleMgr.Instance.LookupString("TEST_SEND_EMAIL_ERROR");
            MessageBox.Show(errorMessage);
        }

        /// <summary>
        /// Gets command invoked when Send Test Email button is pressed
        /// </summary>
        public ICommand SendTestEmailCommand
        {
            get
            {
                if (sendTestEmailCommand == null)
                {
                    sendTestEmailCommand = new RelayCommand(param => { lock (this) { this.OnSendTestEmail(); } }, param => true);
                }
                return sendTestEmailCommand;
            }
        }
    }
}
