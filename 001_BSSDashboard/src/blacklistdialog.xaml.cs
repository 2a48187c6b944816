/*
 * Code-behind for a dialog that sets a new BlacklistDialogViewModel as its data context and closes
 * the window when that view model raises ClosingRequest.
 */
using System.Windows;
using WDLocale;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for BlacklistDialog.xaml
    /// </summary>
    public partial class BlacklistDialog : DialogBase
    {
        public BlacklistDialog()
        {
            InitializeComponent();

            BlacklistDialogViewModel viewModel = new BlacklistDialogViewModel();
            this.DataContext = viewModel;
            viewModel.ClosingRequest += (sender, e) => this.Close();
        }
    }
}
