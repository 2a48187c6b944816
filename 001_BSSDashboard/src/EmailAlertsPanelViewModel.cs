/*
 * Opens the email alerts dialog modally through a command that is created on first read and then
 * reused, and can always execute.
 */
namespace BSSDashboard
{
    using System.Windows.Input;

    public class EmailAlertsPanelViewModel : ViewModelBase
    {
        protected ICommand setupEmailAlertsCommand;

        public EmailAlertsPanelViewModel()
        {

        }

        #region Command

        public ICommand SetupEmailAlertsCommand
        {
            get
            {
                if (setupEmailAlertsCommand == null)
                    setupEmailAlertsCommand = new RelayCommand(param => { lock (this) { this.OnSetupEmailAlerts(); } }, param => true);
                return setupEmailAlertsCommand;
            }
        }

        private void OnSetupEmailAlerts()
        {
            EmailAlertsDialog dialog = new EmailAlertsDialog();
            dialog.ShowDialog();
        }

        #endregion  
    }
}
