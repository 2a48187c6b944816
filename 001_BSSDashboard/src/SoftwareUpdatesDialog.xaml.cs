/*
 * Modal updates dialog. It applies the locale font before loading its markup, then binds a new
 * view model that immediately starts checking for updates. It closes when that view model raises
 * ClosingRequest or when Escape is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BSSDashboard
{
    public partial class SoftwareUpdatesDialog : DialogBase
    {
        public SoftwareUpdatesDialog()
        {
            this.FontFamily = WDLocale.LocaleMgr.Instance.Font;
            InitializeComponent();
            this.KeyDown += HandleKeyDown;
            SoftwareUpdatesDialogViewModel vm = new SoftwareUpdatesDialogViewModel();
            this.DataContext = vm;
            vm.ClosingRequest += (sender, e) => this.Close();
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) // Esc
            {
                Close();
            }
        }
    }
}
