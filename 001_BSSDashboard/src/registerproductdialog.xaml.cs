/*
 * Product registration dialog that acts as its own binding source, with the text fields, device
 * checkbox and button states as properties that raise change notifications. Finish trims each
 * field, validates them in a fixed order and shows the first failure. It then calls the
 * registration service and reports success, already registered or failure. Only success or already
 * registered set a true dialog result and close the dialog. Validation errors, a failed
 * registration and exceptions all leave the dialog open so the user can retry or cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BSSDashboard
{
    public partial class RegisterProductDialog : DialogBase
    {
        public RegisterProductDialog()
        {
            InitializeComponent();
            // Fields start as empty strings rather than null, so the Trim calls in the finish
            // handler do not throw if the user types nothing.
            FirstName_Text = string.Empty;
            LastName_Text = string.Empty;
            Email_Text = string.Empty;
            ConfirmEmail_Text = string.Empty;
            PartnerID_Text = string.Empty;
            IsRegisterDeviceChecked = true;
            IsCancelButtonEnabled = true;
            IsFinishButtonEnabled = true;
            // The dialog binds to itself. The properties are already set above, so bindings read
            // these initial values when the context is assigned.
            this.DataContext = this;
        }

        private string _FirstName_Text;
        public string FirstName_Text
        {
            get { return _FirstName_Text; }
            set
            {
                _FirstName_Text = value;
                OnPropertyChanged("FirstName_Text");
            }
        }

        private string _LastName_Text;
        public string LastName_Text
        {
            get { return _LastName_Text; }
            set
            {
                _LastName_Text = value;
                OnPropertyChanged("LastName_Text");
            }
        }

        private string _Email_Text;
        public string Email_Text
        {
            get { return _Email_Text; }
            set
            {
                _Email_Text = value;
                OnPropertyChanged("Email_Text");
            }
        }

        private string _ConfirmEmail_Text;
        public string ConfirmEmail_Text
        {
            get { return _ConfirmEmail_Text; }
            set
            {
                _ConfirmEmail_Text = value;
                OnPropertyChanged("ConfirmEmail_Text");
            }
        }

        private string _PartnerID_Text;
        public string PartnerID_Text
        {
            get { return _PartnerID_Text; }
            set
            {
                _PartnerID_Text = value;
                OnPropertyChanged("PartnerID_Text");
            }
        }

        private bool _IsRegisterDeviceChecked;
        public bool IsRegisterDeviceChecked
        {
            get { return _IsRegisterDeviceChecked; }
            set
            {
                _IsRegisterDeviceChecked = value;
                OnPropertyChanged("IsRegisterDeviceChecked");
            }
        }

        private bool _IsCancelButtonEnabled;
        public bool IsCancelButtonEnabled
        {
            get { return _IsCancelButtonEnabled; }
            // The setters are private, so only this class can change the button state. The
            // constructor sets both to true, and nothing else here changes them.
            private set
            {
                _IsCancelButtonEnabled = value;
                OnPropertyChanged("IsCancelButtonEnabled");
            }
        }

        private bool _IsFinishButtonEnabled;
        public bool IsFinishButtonEnabled
        {
            get { return _IsFinishButtonEnabled; }
            private set
            {
                _IsFinishButtonEnabled = value;
                OnPropertyChanged("IsFinishButtonEnabled");
            }
        }

        /// <summary>
        /// Reports a false dialog result to the caller of ShowDialog before closing.
        /// </summary>
        public void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
        
        public void OnFinishButtonClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The finally block restores the arrow cursor on every exit, including the early
                // returns.
                this.Cursor = Cursors.Wait;
                string firstName = FirstName_Text.Trim();
                string lastName = LastName_Text.Trim();
                string email = Email_Text.Trim();
                string confirmEmail = ConfirmEmail_Text.Trim();
                string partnerID = PartnerID_Text.Trim();
                
                string errorMessage = String.Empty;
                
                if (!ValidateInputFields(firstName, lastName, email, confirmEmail, partnerID, ref errorMessage))
                {
                    // A validation failure shows the localized message and returns without a
                    // dialog result, so the dialog stays open.
                    MessageBox.Show(errorMessage);
                    return;
                }

                VelteTec.ProductRegistration productRegistration = new VelteTec.ProductRegistration();

                // This call runs on the UI thread inside the click handler, so the dialog does not
                // respond until it returns.
                VelteTec.RegisterResult registerResult = productRegistration.Register(firstName, lastName, email, partnerID, IsRegisterDeviceChecked);
                    
                switch (registerResult)
                {
                    case VelteTec.RegisterResult.Success:
                        App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Information, "RegisterProductDialog.OnFinishButtonClicked", "Registered product");
                        MessageBox.Show(WDLocale.LocaleMgr.Instance.LookupString("PRODUCT_SUCCESSFULLY_REGISTERED"));
                        break;
                    case VelteTec.RegisterResult.Registered:
                        App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Information, "RegisterProductDialog.OnFinishButtonClicked", "Product already registered");
                        MessageBox.Show(WDLocale.LocaleMgr.Instance.LookupString("PRODUCT_ALREADY_REGISTERED"));
                        break;
                    // Any other result is logged as an error and returns early, skipping the
                    // dialog result and close at the end.
                    default:
                        App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "RegisterProductDialog.OnFinishButtonClicked", "Product registration failed");
                        MessageBox.Show(WDLocale.LocaleMgr.Instance.LookupString("PRODUCT_REGISTRATION_FAILED_ERROR"));
                        return;
                }
            }
            catch (Exception e2)
            {
               // Exceptions are only logged, with no message to the user, and the dialog stays
               // open.
               App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "RegisterProductDialog.OnFinishButtonClicked", "Threw an exception", e2);
               return;
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
            // Reached only after Success or Registered, because every other path returns inside
            // the try.
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, writing that field's localized error
        /// into errorMessage. When all checks pass, errorMessage is left unchanged.
        /// </summary>
        protected bool ValidateInputFields(string firstName, string lastName, string email, string confirmEmail, string partnerID, ref string errorMessage)
        {
            // Check the first name field
            if (!WDUtilities.StringUtils.IsValidName(firstName))
            {
                errorMessage = WDLocale.LocaleMgr.Instance.LookupString("INVALID_FIRST_NAME_ERROR");
                return false;
            }

            // Check the last name field
            if (!WDUtilities.StringUtils.IsValidName(lastName))
            {
                errorMessage = WDLocale.LocaleMgr.Instance.LookupString("INVALID_LAST_NAME_ERROR");
                return false;
            }

            // Check the email field
            if (!WDUtilities.StringUtils.IsValidEmailAddress(email))
            {
                errorMessage = WDLocale.LocaleMgr.Instance.LookupString("INVALID_EMAIL_ERROR");
                return false;
            }

            // Check the confirm email field
            if (!WDUtilities.StringUtils.IsValidEmailAddress(confirmEmail))
            {
                errorMessage = WDLocale.LocaleMgr.Instance.LookupString("INVALID_CONFIRM_EMAIL_ERROR");
                return false;
            }

            // Check that email and confirmEmail match
            if (string.Compare(email, confirmEmail, ignoreCase: true) != 0)
            {
                errorMessage = WDLocale.LocaleMgr.Instance.LookupString("NONMATCHING_EMAILS_ERROR");
                return false;
            }

            return true;
        }
    }
}
