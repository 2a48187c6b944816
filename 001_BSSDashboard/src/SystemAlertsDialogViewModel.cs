/*
 * Backs a dialog that lists system alerts from App.AlertInfo, filters them by severity and lets
 * the user save, delete or toggle the resolution state of one. LoadItems copies
 * App.AlertInfo.GetAlertList() into AlertItems, then calls OnFilter, which rebuilds FilteredItems
 * from FilterIndex. The constructor runs LoadItems once, and InfoChanged queues it on the UI
 * dispatcher each time App.AlertInfo raises InfoChanged. Delete and action commands only call
 * App.AlertInfo; the lists change on the next reload. Each command is a lazily created
 * RelayCommand that runs its handler under lock(this) and reads its enabled state from a matching
 * Boolean property.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VelteDor;
using WDLocale;
using VelteTec;
using Alert = VelteTec.Alert;

namespace BSSDashboard
{
    /// <summary>
    /// The view reads AlertItems, FilteredItems and SelectedAlert, and it learns of changes through
    /// the OnPropertyChanged notifications inherited from ViewModelBase.
    /// </summary>
    public class SystemAlertsDialogViewModel : ViewModelBase
    {
        #region Enums

        public enum ActionTypes
        {
            Action,
            SaveAs,
            SendEmailNotifications,
            Ignore,
            Delete
        }

        /// <summary>
        /// OnFilter compares FilterIndex with these values cast to int, so All is 0, Error 1,
        /// Warning 2 and Info 3. Any other index matches no case and leaves FilteredItems
        /// unchanged.
        /// </summary>
        public enum FilterType
        {
            All,
            Error,
            Warning,
            Info
        }

        #endregion Enums

        #region Member Variables

        /// <summary>
        /// Each command field stays null until its property getter first runs, then the same
        /// RelayCommand instance is returned on every later read.
        /// </summary>
        private ICommand closeCommand = null;
        private ICommand filterSelectedCommand = null;
        private ICommand saveCommand = null;
        private ICommand setupEmailNotificationCommand = null;
        private ICommand deleteCommand = null;
        private ICommand actionCommand = null;

        /// <summary>
        /// AlertItems holds every loaded alert. FilteredItems is either the same instance (filter
        /// All) or a separate copy holding only the matching alerts.
        /// </summary>
        private ObservableCollection<Alert> _AlertItems = new ObservableCollection<Alert>();
        private ObservableCollection<Alert> _FilteredItems = new ObservableCollection<Alert>();

        private Alert selectedAlert = null;

        /// <summary>
        /// Setting this raises no change notification and does not refilter on its own; the list
        /// only changes when OnFilter runs.
        /// </summary>
        public int FilterIndex { get; set; }
        #endregion Member Variables

        #region Public Methods

        public SystemAlertsDialogViewModel()
        {
            App.AlertInfo.InfoChanged += this.InfoChanged;

            // FilterIndex must hold a valid value before LoadItems runs, because LoadItems ends by
            // calling OnFilter, which reads it.
            FilterIndex = (int)FilterType.All;

            //
            //load the data
            if (App.AlertInfo != null)
            {
                LoadItems();
            }
        }

        #endregion Public Methods

        #region Properties

        /// <summary>
        /// Get/Set the selected alerts
        /// </summary>
        public Alert SelectedAlert
        {
            get { return selectedAlert; }
            set
            {
                //
                //store and raise property changed event
                selectedAlert = value;
                // ActionText changes with the selection, since its label depends on the selected
                // alert's resolution state, so it is announced together with SelectedAlert.
                OnPropertyChanged("SelectedAlert");
                OnPropertyChanged("ActionText");
                OnPropertyChanged("AlertItems");
                OnPropertyChanged("FilteredItems");
            }
        }

        /// <summary>
        /// Gets the alert items collection
        /// </summary>
        public ObservableCollection<Alert> AlertItems
        {
            get
            {
                return _AlertItems;
            }
            set
            {
                // Replacing the instance, rather than refilling it, is what makes the view rebind,
                // so the notification must follow the assignment.
                _AlertItems = value;
                OnPropertyChanged("AlertItems");
            }
        }

        /// <summary>
        /// Gets the filtered alert items collection
        /// </summary>
        public ObservableCollection<Alert> FilteredItems
        {
            get
            {
                return _FilteredItems;
            }
            set
            {
                _FilteredItems = value;
                OnPropertyChanged("FilteredItems");
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Close the window
        /// </summary>
        public void OnClose()
        {
            OnClosingRequest();
        }

        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    // The lock serialises this handler with the other command handlers, which all
                    // lock the same view model instance.
                    closeCommand = new RelayCommand(param => { lock (this) { OnClose(); } }, param => true);
                }
                return closeCommand;
            }
        }

        /// <summary>
        /// Filter the alerts by severity
        /// </summary>
        public void OnFilter()
        {
            // The All case reuses the AlertItems instance itself. Every other case copies the
            // matches into a new collection. For example, with three alerts of severities Error,
            // Info and Error, index 1 yields a new collection holding the two Error alerts.
            switch (FilterIndex)
            {
                case (int)FilterType.All:
                    FilteredItems = AlertItems;
                    break;

                case (int)FilterType.Error:
                    {
                        // The Error filter selects Error severity.
                        List<Alert> filteredItems =
                            AlertItems.Where(alerts => alerts.Severity == AlertSeverityType.Error).ToList();

                        // A fresh collection is assigned instead of editing the old one, so the
                        // FilteredItems setter raises its change notification.
                        FilteredItems = new ObservableCollection<Alert>(filteredItems);
                    }
                    break;

                case (int)FilterType.Warning:
                    {
                        List<Alert> filteredItems =
                            AlertItems.Where(alerts => alerts.Severity == AlertSeverityType.Warning).ToList();

                        FilteredItems = new ObservableCollection<Alert>(filteredItems);
                    }
                    break;

                case (int)FilterType.Info:
                    {
                        List<Alert> filteredItems =
                            AlertItems.Where(alerts => alerts.Severity == AlertSeverityType.Info).ToList();

                        FilteredItems = new ObservableCollection<Alert>(filteredItems);
                    }
                    break;
            }
        }

        public ICommand FilterSelectedCommand
        {
            get
            {
                if (filterSelectedCommand == null)
                {
                    filterSelectedCommand = new RelayCommand(param => { lock (this) { OnFilter(); } }, param => true);
                }
                return filterSelectedCommand;
            }
        }

        /// <summary>
        /// Save the selected alert as a file
        /// </summary>
        public void OnSave()
        {
            // Any failure while opening or writing the file is caught and logged, so nothing
            // propagates to the caller.
            try
            {
                //ask the user for prompt for folder
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";

                if (saveFileDialog.ShowDialog() == true)
                {
                    // OpenFile opens the stream at the path the user chose in the dialog.
                    Stream saveAs = saveFileDialog.OpenFile();

                    StreamWriter fileWriter = new StreamWriter(saveAs);

                    //
                    //build the text
                    System.Text.StringBuilder data = new System.Text.StringBuilder();
                    // The text has three blocks separated by blank lines: a host and time line, an
                    // ID and severity line, then the alert message, for example "Host: PC1\t\tTime
                    // generated: …", then "ID: 7\t\tSeverity: Warning", then the message.
                    data.Append("Host: ");
                    data.Append(SelectedAlert.MachineName);
                    data.Append("\t\t");
                    data.Append("Time generated: ");
                    data.Append(SelectedAlert.TimeGenerated);
                    data.Append("\r\n\r\n");

                    data.Append("ID: ");
                    data.Append(SelectedAlert.AlertId);
                    data.Append("\t\t");
                    data.Append("Severity: ");

                    // Error severity is written out as "Critical". Any severity not listed adds
                    // nothing after the "Severity: " label.
                    switch (SelectedAlert.Severity)
                    {
                        case AlertSeverityType.Error:
                            data.Append("Critical");
                            break;

                        case AlertSeverityType.Info:
                            data.Append("Info");
                            break;

                        case AlertSeverityType.Warning:
                            data.Append("Warning");
                            break;

                        default:
                            data.Append("");
                            break;
                    }
                    data.Append("\r\n\r\n");

                    data.Append(SelectedAlert.Message);

                    //
                    //write out the data
                    fileWriter.WriteLine(data.ToString());
                    fileWriter.Flush();
                    fileWriter.Close();
                }
            }
            catch (Exception e)
            {
                // The log entry names the selected alert's ID so the failed save can be matched to
                // its alert.
                App.Logger.Log(Logger.Destination.File, Logger.Severity.Error, "SystemAlersDialogViewModel.OnSave",
                    "Error saving alert ID: " + SelectedAlert.AlertId, e);
            }
        }

        /// <summary>
        /// True only when alerts are loaded and one is selected, because OnSave reads fields of
        /// SelectedAlert.
        /// </summary>
        public Boolean SaveEnabled
        {
            get
            {
                // Save writes the selected alert, so the button needs alerts and a selection.
                if (AlertItems != null && AlertItems.Count > 0 && SelectedAlert != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    // SaveEnabled is passed as the can-execute check, so the command is only
                    // enabled while an alert is selected.
                    saveCommand = new RelayCommand(param => { lock (this) { OnSave(); } }, param => SaveEnabled);
                }
                return saveCommand;
            }
        }

        /// <summary>
        /// Launch the setup email notifications dialog
        /// </summary>
        public void OnSetupEmailNotificationsCommand()
        {
            // The email setup dialog is shown modelessly, so this call returns straight away
            // without waiting for it to close.
            EmailAlertsDialog dlg = new EmailAlertsDialog();
            dlg.Show();
        }

        public ICommand SetupEmailNotificationCommand
        {
            get
            {
                if (setupEmailNotificationCommand == null)
                {
                    setupEmailNotificationCommand = new RelayCommand(param => { lock (this) { OnSetupEmailNotificationsCommand(); } }, param => true);
                }
                return setupEmailNotificationCommand;
            }
        }

        /// <summary>
        /// Delete all or one
        /// </summary>
        public void OnDeleteCommand(bool isDeleteAll)
        {
            // A true argument removes every alert, whatever is selected. A false argument removes
            // only the selected alert, and does nothing when no alert is selected.
            if (isDeleteAll)
            {
                if (!App.AlertInfo.RemoveAllAlerts())
                {
                    App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Warning,
                        "SystemAlertsDialogViewModel.OnDeleteCommand - delete all", "Unable to delete all alerts");
                }
            }
            else if (SelectedAlert != null)
            {
                // Failures are reported by the boolean result and logged as warnings; nothing is
                // thrown to the caller, and the local lists are left untouched.
                if (!App.AlertInfo.RemoveAlert(SelectedAlert.AlertId))
                {
                    App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Warning,
                        "SystemAlertsDialogViewModel.OnDeleteCommand - delete item", "Unable to delete alert");
                }
            }
        }

        /// <summary>
        /// Unlike SaveEnabled, this does not require a selection, because delete-all needs none.
        /// </summary>
        public Boolean DeleteEnabled
        {
            get
            {
                if (AlertItems != null && AlertItems.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                if (deleteCommand == null)
                {
                    // The command parameter is cast to bool, so the view must pass true or false;
                    // it decides between deleting all alerts and deleting only the selected one.
                    deleteCommand = new RelayCommand(param => { lock (this) { OnDeleteCommand((bool)param); } }, param => DeleteEnabled);
                }
                return deleteCommand;
            }
        }

        /// <summary>
        /// It reads SelectedAlert without a null check, so it relies on ActionEnabled to keep the
        /// command disabled when nothing is selected.
        /// </summary>
        public void OnActionCommand()
        {
            // This toggles between Unresolved and Ignored. Any other resolution state matches
            // neither branch and nothing is changed.
            if (SelectedAlert.ResolutionState == AlertResolutionType.Unresolved)
            {
                //
                //change state from Unresolved to Ignored
                if (!App.AlertInfo.SetResolutionState(SelectedAlert.AlertId, AlertCimElement.AlertResolutionType.Ignored))
                {
                    App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Warning,
                        "SystemAlertsDialogViewModel.OnActionCommand",
                        "Unable to set resolution state from unresolved to ignored");
                }
            }
            else if (SelectedAlert.ResolutionState == AlertResolutionType.Ignored)
            {
                //
                //change state from Ignored to Unresolved
                if (!App.AlertInfo.SetResolutionState(SelectedAlert.AlertId, AlertCimElement.AlertResolutionType.Unresolved))
                {
                    App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Warning,
                        "SystemAlertsDialogViewModel.OnActionCommand",
                        "Unable to set resolution state from ignored to unresolved");
                }
            }
        }

        /// <summary>
        /// Uses the same test as SaveEnabled, so the action button and the save button are enabled
        /// and disabled together.
        /// </summary>
        public Boolean ActionEnabled
        {
            get
            {
                if (AlertItems != null && AlertItems.Count > 0 && SelectedAlert != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The label shows Ignore for an Unresolved alert and Activate for every other state. With
        /// no alerts, or none selected, it falls back to Ignore.
        /// </summary>
        public string ActionText
        {
            // The label is looked up through LocaleMgr by key, so the displayed text comes from
            // the current locale rather than from this class.
            get
            {
                if (AlertItems != null && AlertItems.Count > 0 && SelectedAlert != null)
                {
                    if (SelectedAlert.ResolutionState == AlertResolutionType.Unresolved)
                    {
                        return LocaleMgr.Instance.LookupString("IGNORE_btn", null);
                    }
                    else
                    {
                        return LocaleMgr.Instance.LookupString("ACTIVATE_btn", null);
                    }
                }
                else
                {
                    return LocaleMgr.Instance.LookupString("IGNORE_btn", null);
                }
            }
        }

        public ICommand ActionCommand
        {
            get
            {
                if (actionCommand == null)
                {
                    actionCommand = new RelayCommand(param => { lock (this) { OnActionCommand(); } }, param => ActionEnabled);
                }
                return actionCommand;
            }
        }

        #endregion Commands

        #region Private Methods

        /// <summary>
        /// It runs both from the constructor and from the dispatcher callback queued by
        /// InfoChanged, so each alert change causes a full reload rather than an item-by-item
        /// update.
        /// </summary>
        public void LoadItems()
        {
            // This empties the previous collection before it is replaced; a FilteredItems that
            // still shares it under the All filter is empty until OnFilter runs.
            AlertItems.Clear();
            //
            //load the data
            AlertItems = new ObservableCollection<Alert>(App.AlertInfo.GetAlertList());

            // Reapplying the filter keeps the user's current severity choice across reloads. For
            // example, with FilterIndex 2, only the Warning alerts from the new list appear.
            OnFilter();
        }

        #endregion Private Methods

        #region Event Handlers

        /// <summary>
        /// Notification from app class that an <c>Info</c> object has been modified.  We need to update the Alerts collection.
        /// </summary>
        /// <param name="sender">Notification Info object</param>
        /// <param name="e">Give type of info thats changed <c>AlertInfo</c> type</param>
        private void InfoChanged(object sender, BaseInfoChangeEventArgs e)
        {
            // Alerts changed
            SimpleDelegate del = delegate
            {
                //
                //event that alerts got updated so we need to refresh the information
                LoadItems();
            };

            //
            //Executes the specified delegate at the specified priority on the thread the Dispatcher
            //is associated with, asynchronously.  Without this change the UI freezes when saving changes
            //from the main UI
            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, del);
        }

        /// <summary>
        /// Raises change notifications for every selection-dependent property, including the three
        /// enablement flags that the SelectedAlert setter leaves out, so bound buttons re-read
        /// their state.
        /// </summary>
        public void SelectionChanged()
        {
            OnPropertyChanged("AlertItems");
            OnPropertyChanged("FilteredItems");
            OnPropertyChanged("ActionText");
            OnPropertyChanged("SelectedAlert");
            OnPropertyChanged("ActionEnabled");
            OnPropertyChanged("DeleteEnabled");
            OnPropertyChanged("SaveEnabled");
        }

        #endregion Event Handlers
    }
}
