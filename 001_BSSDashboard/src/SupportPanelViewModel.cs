/*
 * Provides the support panel's five click commands. Four of them open web pages through
 * App.LaunchProcess, and one shows the send-logs dialog. Each command property builds its
 * RelayCommand on first read and keeps it in its own field. It runs the matching handler under a
 * lock on the view model and always reports that it can execute.
 */
using System.Windows.Input;

namespace BSSDashboard
{
    public class SupportPanelViewModel : ViewModelBase
    {
        #region constructors
        public SupportPanelViewModel()
        {

        }
        #endregion
        #region command handlers and properties

        private ICommand _AdminGuideClickCommand;
        private ICommand _SupportClickCommand;
        private ICommand _RequestSupportClickCommand;
        private ICommand _PrivacyPolicyClickCommand;
        private ICommand _CompatibleDrivesClickCommand;

        /// <summary>
        /// launch admin guide
        /// </summary>
        public ICommand AdminGuideClickCommand
        {
            get
            {
                // The null check builds the command once per view model, and the same instance is
                // returned to every binding.
                if (_AdminGuideClickCommand == null)
                {
                    _AdminGuideClickCommand = new RelayCommand(
                                                  param => { lock (this) { this.OnAdminGuideClick(); } },
                                                  param => { return true; });
                }

                return _AdminGuideClickCommand;
            }
        }

        private void OnAdminGuideClick()
        {
            // Passes a web address to App.LaunchProcess, the launcher DomainInformationViewModel
            // uses for an executable. Unlike there, the returned process is neither kept nor
            // waited on.
            App.LaunchProcess("http://products.vendor.example/?id=storage-server&type=um");
        }

        /// <summary>
        /// launch support site
        /// </summary>
        public ICommand SupportClickCommand
        {
            get
            {
                if (_SupportClickCommand == null)
                {
                    _SupportClickCommand = new RelayCommand(
                                                  param => { lock (this) { this.OnSupportClick(); } },
                                                  param => { return true; });
                }

                return _SupportClickCommand;
            }
        }

        private void OnSupportClick()
        {
            // Opens the support site the same way, without waiting on the launched process.
            App.LaunchProcess("http://support.vendor.example");
        }

        /// <summary>
        /// open send logs dialog
        /// </summary>
        public ICommand RequestSupportClickCommand
        {
            get
            {
                if (_RequestSupportClickCommand == null)
                {
                    _RequestSupportClickCommand = new RelayCommand(
                                                  param => { lock (this) { this.OnRequestSupportClick(); } },
                                                  param => { return true; });
                }

                return _RequestSupportClickCommand;
            }
        }

        private void OnRequestSupportClick()
        {
            // ShowDialog does not return until the dialog closes, so the lock taken by the command
            // stays held for as long as the dialog is open.
            SendLogsToWDDialog dlg = new SendLogsToWDDialog();
            dlg.ShowDialog();
        }

        /// <summary>
        /// launch privacy policy
        /// </summary>
        public ICommand PrivacyPolicyClickCommand
        {
            get
            {
                if (_PrivacyPolicyClickCommand == null)
                {
                    _PrivacyPolicyClickCommand = new RelayCommand(
                                                    param => { lock (this) { this.OnPrivacyPolicyClick(); } },
                                                    param => { return true; });
                }

                return _PrivacyPolicyClickCommand;
            }
        }

        private void OnPrivacyPolicyClick()
        {
            // Same launch pattern as the other page links; the target address is fixed in this
            // literal.
            App.LaunchProcess("http://www.vendor.example/en/company/corporateinfo/privacy.aspx");
        }

        /// <summary>
        /// launch compatible drive list
        /// </summary>
        public ICommand CompatibleDrivesClickCommand
        {
            get
            {
                if (_CompatibleDrivesClickCommand == null)
                {
                    _CompatibleDrivesClickCommand = new RelayCommand(
                                                   param => { lock (this) { this.OnCompatibleDrivesClick(); } },
                                                   param => { return true; });
                }

                return _CompatibleDrivesClickCommand;
            }
        }

        private void OnCompatibleDrivesClick()
        {
            // Same launch pattern; pointing this link elsewhere means editing this literal.
            App.LaunchProcess("http://help.vendor.example/app/answers/detail/a_id/9443");
        }
        #endregion
    }
}
