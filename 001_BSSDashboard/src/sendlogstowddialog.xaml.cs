/*
 * Dialog hosting SendLogsToWDDialogViewModel; it closes on Escape or whenever the view model
 * raises ClosingRequest.
 */
using System.Windows;
using System.Windows.Input;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for SendLogsToWDDialog.xaml
    /// </summary>
    public partial class SendLogsToWDDialog : DialogBase
    {
        public SendLogsToWDDialog()
        {
            InitializeComponent();

            this.KeyDown += new KeyEventHandler(HandleKeyDown);

            var vm = new SendLogsToWDDialogViewModel();

            DataContext = vm;     
            // The view model's proceed and close commands reach the window through this event.
            vm.ClosingRequest += (sender, e) => this.Close();
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
