/*
 * Shows the network connections view as a dialog with its own freshly created view model. The
 * dialog closes on the Escape key or when that view model raises ClosingRequest.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for NetworkConnectionsDialog.xaml
    /// </summary>
    public partial class NetworkConnectionsDialog : DialogBase
    {
        public NetworkConnectionsDialog()
        {
            InitializeComponent();

            this.KeyDown += this.HandleKeyDown;

            NetworkConnectionsViewModel viewModel = new NetworkConnectionsViewModel();
            this.DataContext = viewModel;

            viewModel.ClosingRequest += (sender, e) => this.Close();
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys pass through untouched, and Handled is never set.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
