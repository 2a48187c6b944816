/*
 * Backs the software-updates panel by exposing the automatic-update settings and two update
 * commands for data binding. The constructor builds the lists of localized day names and hour
 * labels once. The bound selected-index properties read and write the matching fields on
 * App.UpdateInfo directly, so a list position and the stored value are the same number. Both
 * commands are created on first access and can run only while the boot volume is not rebuilding.
 * The folder command walks the user through picking a folder and confirming, then hands the path
 * to the main window to schedule the install.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;

using WDLocale;

namespace BSSDashboard
{
    public class SoftwareUpdatesPanelViewModel : ViewModelBase
    {
        #region Constructor

        public SoftwareUpdatesPanelViewModel()
        {
            // Order matters: position 0 is Sunday and position 6 is Saturday, matching the number
            // stored as InstallDayOfWeek.
            _DaysOfWeek = new List<string>();
            _DaysOfWeek.Add(LocaleMgr.Instance.LookupString("Sunday_txt"));
            _DaysOfWeek.Add(LocaleMgr.Instance.LookupString("Monday_txt"));
            _DaysOfWeek.Add(LocaleMgr.Instance.LookupString("Tuesday_txt"));
            _DaysOfWeek.Add(LocaleMgr.Instance.LookupString("Wednesday_txt"));
            _DaysOfWeek.Add(LocaleMgr.Instance.LookupString("Thursday_txt"));
            _DaysOfWeek.Add(LocaleMgr.Instance.LookupString("Friday_txt"));
            _DaysOfWeek.Add(LocaleMgr.Instance.LookupString("Saturday_txt"));

            _HoursOfDay = new List<string>();
            for (int index = 0; index < 24; index++)
            {
                // The ",2" width right-aligns the hour in two characters, so 5 gives " 5:00" and
                // 23 gives "23:00"; position equals the hour.
                string hourOfDay = string.Format("{0,2}:00", index);
                _HoursOfDay.Add(hourOfDay);
            }
        }

        #endregion

        #region Software Update Status

        public bool CanCheckForSoftwareUpdate
        {
            get
            {
                // The result is not cached, so it reflects the current rebuild state each time it
                // is read.
                return !VelteTec.UpdateInfo.IsBootVolumeRebuilding();
            }
        }

        #endregion

        #region Properties

        public bool IsAutomaticUpdatesChecked
        {
            get
            {
                return App.UpdateInfo.AutomaticUpdatesEnabled;
            }
            set
            {
                // The setter writes through to the shared settings before notifying, and it
                // notifies even when the value has not changed.
                App.UpdateInfo.AutomaticUpdatesEnabled = value;

                OnPropertyChanged("IsAutomaticUpdatesChecked");
            }
        }

        public List<string> AutomaticUpdateDaysOfWeekCollection
        {
            get
            {
                return this._DaysOfWeek;
            }
        }

        public int AutomaticUpdateDayOfWeekSelectedIndex
        {
            get
            {
                return App.UpdateInfo.InstallDayOfWeek;
            }
            set
            {
                // The bound index is stored as is, so selecting "Monday" (index 1) stores 1.
                App.UpdateInfo.InstallDayOfWeek = value;

                OnPropertyChanged("AutomaticUpdateDayOfWeekSelectedIndex");
            }
        }

        public List<string> AutomaticUpdateHoursOfDayCollection
        {
            get
            {
                return this._HoursOfDay;
            }
        }

        public int AutomaticUpdateHoursOfDaySelectedIndex
        {
            get
            {
                return App.UpdateInfo.InstallHourOfDay;
            }
            set
            {
                // Selecting " 3:00" stores 3, because list positions equal hours.
                App.UpdateInfo.InstallHourOfDay = value;

                OnPropertyChanged("AutomaticUpdateHoursOfDaySelectedIndex");
            }
        }

        public bool CheckForUpdatesEnabled
        {
            get
            {
                // The check-for-updates button and the update-from-folder button share the same
                // rebuild condition.
                return this.CanCheckForSoftwareUpdate;
            }
        }

        public bool UpdateFromFileEnabled
        {
            get
            {
                return this.CanCheckForSoftwareUpdate;
            }
        }

        #endregion

        #region Commands

        public ICommand CheckForUpdatesCommand
        {
            get
            {
                if (checkForUpdatesCommand == null)
                {
                    // The second lambda is the command's can-execute condition. Locking on the
                    // view model keeps two runs of either update handler from overlapping.
                    checkForUpdatesCommand = new RelayCommand((param) => { lock (this) { this.OnCheckForUpdates(); } },
                                                                (param) => this.CheckForUpdatesEnabled);
                }
                return checkForUpdatesCommand;
            }
        }

        protected ICommand checkForUpdatesCommand;

        public ICommand UpdateFromFolderCommand
        {
            get
            {
                if (updateFromFolderCommand == null)
                {
                    // This uses the same lock object as the check command, so a folder update and
                    // an update check cannot run at the same time.
                    updateFromFolderCommand = new RelayCommand((param) => { lock (this) { this.OnUpdateFromFolder(); } },
                                                                (param) => this.UpdateFromFileEnabled);
                }
                return updateFromFolderCommand;
            }
        }

        protected ICommand updateFromFolderCommand;

        #endregion

        #region Command Helpers

        void OnCheckForUpdates()
        {
            SoftwareUpdatesDialog dialog = new SoftwareUpdatesDialog();
            dialog.ShowDialog();
        }
        
        void OnUpdateFromFolder()
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = LocaleMgr.Instance.LookupString("SELECT_FOLDER_CONTAINING_UPDATE_FILES_txt");
            folderDialog.ShowNewFolderButton = false;

            // The install goes ahead only if the user pressed OK and the chosen path still exists
            // as a directory; a cancelled or missing folder silently does nothing.
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && Directory.Exists(folderDialog.SelectedPath))
            {
                System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(LocaleMgr.Instance.LookupString("UPGRADE_WARN_USER_DIALOG"),
                                                            LocaleMgr.Instance.LookupString("INSTALL_UPDATE_btn"),
                                                            System.Windows.MessageBoxButton.OKCancel);

                // Only an explicit OK in the warning box schedules the update; Cancel or closing
                // the box leaves everything unchanged.
                if (result == MessageBoxResult.OK)
                {
                    App.MainWin.ScheduleSoftwareUpdate(folderDialog.SelectedPath);
                }
            }
        }

        #endregion

        #region Data

        List<string> _DaysOfWeek;
        List<string> _HoursOfDay;

        #endregion
    }
}
