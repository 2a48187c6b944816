/*
 * Modal dialog listing system alerts. It binds to a new SystemAlertsDialogViewModel and closes on
 * Escape or when that model raises ClosingRequest.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for SystemAlertsDialog.xaml
    /// </summary>
    public partial class SystemAlertsDialog : DialogBase
    {
        public SystemAlertsDialog()
        {
            InitializeComponent();
            this.KeyDown += new KeyEventHandler(HandleKeyDown);

            // Create the view-model and hook it up
            SystemAlertsDialogViewModel ViewModel = new SystemAlertsDialogViewModel();
            this.DataContext = ViewModel;

            // Lets the view model close this window without holding a reference to it.
            ViewModel.ClosingRequest += new EventHandler((sender, e) => this.Close());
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
