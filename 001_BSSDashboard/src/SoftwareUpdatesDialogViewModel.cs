/*
 * Drives the software updates dialog. Construction starts a background task that asks the
 * application's update info for available components. A continuation then marshals back to the UI
 * dispatcher, turns each returned file into a SoftwareUpdateItem and clears the checking flag.
 * Setting that flag raises notifications for every derived property, so the status text, item list
 * and button state refresh together. Cancel raises the closing request the dialog listens for,
 * while install asks for confirmation and then schedules the update through the main window.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using WDUpdateService;
using VelteTec;

namespace BSSDashboard
{
    public class SoftwareUpdatesDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Stays true from construction until the background load has finished and the items have
        /// been replaced; the derived properties all read it.
        /// </summary>
        private bool _IsCheckingForUpdates;
        private ObservableCollection<SoftwareUpdateItem> _UpdateItems;
        private ComponentRelease _AvailableComponents;
        
        public SoftwareUpdatesDialogViewModel()
        {
            _IsCheckingForUpdates = true;
            _UpdateItems = new ObservableCollection<SoftwareUpdateItem>();
            DoCheckForUpdatesTask();
        }

        public bool IsCheckingForUpdates
        {
            get { return _IsCheckingForUpdates; }
            set
            {
                // The derived properties have no backing fields, so each one must be notified by
                // name here. Any new property that depends on this flag needs to be added to this
                // list.
                _IsCheckingForUpdates = value;
                OnPropertyChanged("IsCheckingForUpdates");
                OnPropertyChanged("IsNotCheckingForUpdates");
                OnPropertyChanged("UpdateStatusText");
                OnPropertyChanged("UpdateItems");
                OnPropertyChanged("IsUpdateAvailable");
                OnPropertyChanged("IsInstallUpdateButtonEnabled");
            }
        }

        public bool IsNotCheckingForUpdates
        {
            get
            {
                return !IsCheckingForUpdates;
            }
        }

        public bool IsInstallUpdateButtonEnabled
        {
            get
            {
                // Returns false while the check is running and false when the list is empty.
                return !IsCheckingForUpdates && IsUpdateAvailable;
            }
        }

        public string UpdateStatusText
        {
            get
            {
                // Chooses among three states: checking, items found, or none found. For example,
                // after a load that returns two files, the update-contents text is shown.
                if (IsCheckingForUpdates)
                {
                    return WDLocale.LocaleMgr.Instance.LookupString("CHECKING_FOR_AVAILABLE_UPDATES_txt");
                }
                else
                {
                    if (IsUpdateAvailable)
                    {
                        return WDLocale.LocaleMgr.Instance.LookupString("UPDATE_CONTENTS_txt");
                    }
                    else
                    {
                        return WDLocale.LocaleMgr.Instance.LookupString("NO_UPDATES_AVAILABLE_txt");
                    }
                }
            }
        }

        public bool IsUpdateAvailable
        {
            get
            {
                // Reads the current collection's count. The collection is replaced rather than
                // filled in place, so the count only changes after the assignment in LoadItems.
                return UpdateItems.Count > 0;
            }
        }

        public ObservableCollection<SoftwareUpdateItem> UpdateItems
        {
            get
            {
                return _UpdateItems;
            }
            set
            {
                _UpdateItems = value;
                OnPropertyChanged("UpdateItems");
            }
        }

        #region Helpers
        private void DoCheckForUpdatesTask()
        {
            // The fetch runs on a thread-pool task so the UI stays responsive. The continuation
            // has no options, so it runs whether the fetch succeeded or threw.
            Task.Factory.StartNew(() =>
            {
                _AvailableComponents = App.UpdateInfo.GetAvailableComponents();
            }).ContinueWith((t) =>
            {
                // LoadItems and the flag change touch bound properties, so they are queued on the
                // application dispatcher. The items are set before the flag so that the
                // notifications raised by the flag see the new list.
                SimpleDelegate del = new SimpleDelegate(() =>
                {
                    LoadItems();

                    IsCheckingForUpdates = false;
                });
                App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, del);
            });
        }

        private void LoadItems()
        {
            try
            {
                ObservableCollection<SoftwareUpdateItem> updateItems = new ObservableCollection<SoftwareUpdateItem>();
                // A null result, as left by a fetch that threw, or an empty file array leaves the
                // new collection empty, which shows the no-updates text.
                if (_AvailableComponents != null && _AvailableComponents.Files.Length > 0)
                {
                    foreach (WDUpdateService.File file in _AvailableComponents.Files)
                    {
                        // Version strings are parsed here. A malformed string throws, which skips
                        // the assignment below, keeps the previous list and logs the exception.
                        updateItems.Add(new SoftwareUpdateItem(file.Name, new Version(file.InstalledVersion), new Version(file.Version), file.FileSize, file.ReleaseNotes));
                    }
                }
                // Replacing the whole collection raises one change notification instead of one per
                // added item.
                UpdateItems = updateItems;
            }
            catch (Exception e)
            {
                App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "SoftwareUpdatesDialogViewModel.LoadItems", "Threw an exception", e);
            }
        }
        #endregion
        #region Commands and command execution

        protected ICommand cancelCommand;
        /// <summary>
        /// Returns a command that cancels this dialog.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    // Both commands are created on first read and cached, and their execute
                    // actions lock on this view model.
                    cancelCommand = new RelayCommand(param => { lock (this) { this.OnCancel(); } },
                    param => this.IsCancelEnabled);
                }
                return cancelCommand;
            }
        }

        protected ICommand installUpdateCommand;
        /// <summary>
        /// Returns a command that installs updates.
        /// </summary>
        public ICommand InstallUpdateCommand
        {
            get
            {
                if (installUpdateCommand == null)
                {
                    installUpdateCommand = new RelayCommand(param => { lock (this) { this.OnInstallUpdate(); } },
                    param => this.IsInstallUpdateEnabled);
                }
                return installUpdateCommand;
            }
        }

        private void OnCancel()
        {
            OnClosingRequest();
        }

        /// <summary>
        /// Shows a localized OK/Cancel warning. Only OK schedules the update, passing an empty
        /// string, and the dialog stays open in either case.
        /// </summary>
        private void OnInstallUpdate()
        {
            MessageBoxResult result = System.Windows.MessageBox.Show(WDLocale.LocaleMgr.Instance.LookupString("UPGRADE_WARN_USER_DIALOG"), WDLocale.LocaleMgr.Instance.LookupString("INSTALL_UPDATE_btn"), MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.OK)
            {
                App.MainWin.ScheduleSoftwareUpdate(string.Empty);
            }
        }

        public bool IsCancelEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Always true. The check-result state is exposed separately by
        /// IsInstallUpdateButtonEnabled.
        /// </summary>
        public bool IsInstallUpdateEnabled
        {
            get { return true; }
        }

        #endregion

    }
}
