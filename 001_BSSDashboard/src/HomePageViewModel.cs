/*
 * Backs the home page with a count of remaining setup tasks and a manage-storage command. The
 * count is held as text, starts as "1000", and raises PropertyChanged on every assignment.
 * ManageStorageCommand is built on first read and cached in manageStorageCommand. It runs
 * OnManageStorage under a lock on the view model, and its can-execute test always returns true.
 */
using System.Windows;
using WDSoftwareServicesLib;

using System.Windows.Input;

using VelteDor;
using WDUtilities;

namespace BSSDashboard
{
    /// <summary>
    /// controls command handlers and data updates
    /// </summary>
    public class HomePageViewModel : ViewModelBase
    {
        #region command handlers and properties
        protected ICommand additionalSetupCommand;
        protected ICommand manageStorageCommand;
        #endregion
        public HomePageViewModel()
        {
        }

        #region public members
        private string numberOfRemainingAdditionalSetupTasks = "1000";
        public string NumberOfRemainingAdditionalSetupTasks { get { return numberOfRemainingAdditionalSetupTasks; } set { numberOfRemainingAdditionalSetupTasks = value; OnPropertyChanged("NumberOfRemainingAdditionalSetupTasks"); } }

        /// <summary>
        /// Returns the background click handling command
        /// </summary>
        public ICommand ManageStorageCommand
        {
            get
            {
                // The null check builds the command once per view model, so every binding gets the
                // same instance.
                if (manageStorageCommand == null)
                {
                    manageStorageCommand = new RelayCommand(
                                        param => { lock (this) { this.OnManageStorage(); } },
                                        param => { return true; });
                }

                return manageStorageCommand;
            }
        }
        #endregion
        #region private methods
        private void OnManageStorage()
        {
        }
        #endregion
    }
}
