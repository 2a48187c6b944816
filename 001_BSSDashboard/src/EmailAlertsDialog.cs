/*
 * Shows a modal email alerts window that takes its font from the locale manager, creates its own
 * view model as data context, and closes on Escape or when that view model raises ClosingRequest.
 */
namespace BSSDashboard
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;
    using WDEnclosure;

    public partial class EmailAlertsDialog : DialogBase
    {
        #region Constructor

        public EmailAlertsDialog()
        {
            this.FontFamily = WDLocale.LocaleMgr.Instance.Font;
            
            InitializeComponent();

            this.KeyDown += HandleKeyDown;

            EmailAlertsDialogViewModel viewModel = new EmailAlertsDialogViewModel();
            this.DataContext = viewModel;

            // The view model has no reference to the window, so it asks to close through this
            // event.
            viewModel.ClosingRequest += (sender, e) => this.Close();

        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        #endregion
    }
}
