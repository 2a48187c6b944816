/*
 * Modal window that asks whether to bring an unsupported drive online. Popup shows it centred over
 * the main window and maps DialogResult to Yes or No. Yes asks App.StorageInfo to set the drive to
 * Enabled, logs whether that call returned true or false, and closes with true. No closes with
 * false and leaves the drive unchanged. The window is its own DataContext and can be dragged with
 * the left mouse button.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using VelteDor;

namespace BSSDashboard
{
	/// <summary>
	/// Interaction logic for UnsupportedDriveDialog.xaml
	/// </summary>
	public partial class UnsupportedDriveDialog : Window, INotifyPropertyChanged
	{
		// UUID of the drive to be set to online
		private string DiskUUID { get; set; }

		/// <summary>
		/// View for UnsupportedDrive
		/// </summary>
		/// <param name="diskUUID"> </param>
		public UnsupportedDriveDialog(string diskUUID)
		{
		    DiskUUID = diskUUID;
			InitializeComponent();
			this.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
			// The owner is set before the window is shown so that CenterOwner can position it over
			// the main window.
			this.Owner = Application.Current.MainWindow;
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			this.DataContext = this;
		}

		public MessageBoxResult Popup()
		{
			// If the window closes without a button setting DialogResult, ShowDialog returns
			// false, so this case also maps to No.
			bool result = (bool)ShowDialog();
			if (Owner != null)
			{
				Owner.Focus();
			}

			if (result)
			{
				return MessageBoxResult.Yes;
			}
			else
			{
				return MessageBoxResult.No;
			}
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		public void OnYesButtonClicked(Object sender, RoutedEventArgs e)
		{
            if(App.StorageInfo.RequestStateChange(DiskUUID, PhysicalDiskCimElement.RequestedStateEnum.Enabled, true))
            {
					   // User elected to continue with unsupported drive, online the drive
					   App.Logger.Log(Logger.Destination.File, Logger.Severity.Information, "UnsupportedDriveViewModel.OnYesClick", string.Format("User selected to continue with unsupported drive, return: true"));
            }
            else
            {
				   App.Logger.Log(Logger.Destination.File, Logger.Severity.Information, "UnsupportedDriveViewModel.OnYesClick", string.Format("User selected to continue with unsupported drive, return: false"));
            }
			// This is set whether or not the state change succeeded, so Popup returns Yes even
			// when the request returned false.
			DialogResult = true;
			this.Close();
		}

		public void OnNoButtonClicked(Object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			this.Close();
		}

		public void OnBuyLinkClicked(Object sender, RoutedEventArgs e)
		{
			App.LaunchProcess(App.BuyLink);
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
