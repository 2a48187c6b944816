/*
 * Hosts the storage page, whose view model exposes three commands that each start an outside
 * program through App.LaunchProcess: the buy link, the disk management console and Server Manager.
 * Each command is built on the first read of its property and cached in a field. It runs its
 * handler while holding a lock on the view model, and its can-execute test always returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VelteTec;
using System.Windows.Input;

namespace BSSDashboard
{
	public partial class StoragePage : UserControl
	{
		public StoragePage()
		{
			this.InitializeComponent();
            // A new view model becomes the data context, so bindings in the page's markup resolve
            // against its command properties.
            DataContext = new StoragePageViewModel();
		}
    }

    public class StoragePageViewModel : ViewModelBase
    {
        /// <summary>
        /// These back the command properties and stay null until each property is first read.
        /// </summary>
        protected ICommand diskManagementCommand;
        protected ICommand manageStorageCommand;
        protected ICommand _CommandBuyClick;

        public StoragePageViewModel()
        {
        }

        public ICommand CommandBuyClick
        {
            get
            {
                if (_CommandBuyClick == null)
                {
                    // The command is created only once, so later reads return the same instance
                    // and the binding keeps a stable command.
                    _CommandBuyClick = new RelayCommand(param => { lock (this) { this.OnBuyLinkClick(); } }, param => true);
                }
                return _CommandBuyClick;
            }
        }

        private void OnBuyLinkClick()
        {
            try
            {
                App.LaunchProcess(App.BuyLink);
            }
            catch (Exception ex)
            {
                // A launch failure is logged to both file and event log instead of being rethrown,
                // so the click ends quietly.
                App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "StoragePageViewModel.OnBuyLinkClick", "Error ", ex);
            }
        }

        public ICommand DiskManagementCommand
        {
            get
            {
                if (this.diskManagementCommand == null)
                {
                    diskManagementCommand = new RelayCommand(param => { lock (this) { this.OnDiskManagement(); } }, param => true);
                }
                return diskManagementCommand;
            }
        }

        private void OnDiskManagement()
        {
            App.LaunchProcess("diskmgmt.msc");
        }

        public ICommand ManageStorageCommand
        {
            get
            {
                if (this.manageStorageCommand == null)
                {
                    manageStorageCommand = new RelayCommand(param => { lock (this) { this.OnManageStorage(); } }, param => true);
                }
                return manageStorageCommand;
            }
        }

        private void OnManageStorage()
        {
            try
            {
                App.LaunchProcess("ServerManager.exe");
            }
            catch (Exception e)
            {
                // As with the buy link, the exception is logged with its source name and not
                // passed on.
                App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "StoragePageViewModel.OnManageStorage", "Error trying to launch ServerManager.exe", e);
            }
        }
    }
}
