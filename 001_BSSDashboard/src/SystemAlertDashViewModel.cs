/*
 * Keeps three alert counts and a querying flag for the dashboard alert tile, recomputed from
 * App.AlertInfo each time that source reports a change. The change handler only queues LoadItems
 * on the application dispatcher, so the counting runs there and the setters raise their
 * notifications from that thread. The click command opens the full alert list as a modal dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using VelteTec;

namespace BSSDashboard
{
    /// <summary>
    /// Summary of alerts still in the Unresolved state, counted per severity. Nothing is counted at
    /// construction; the first counts arrive with the first change event.
    /// </summary>
    public class SystemAlertDashViewModel : ViewModelBase
    {
        #region Private Data
        /// <summary>
        /// Built on the first read of ClickCommand and reused afterwards.
        /// </summary>
        protected ICommand clickCommand;
        private int criticalAlertCount;
        private int warningAlertCount;
        private int infoAlertCount;
        /// <summary>
        /// Starts as true and is cleared only by a load that finds App.AlertInfo set, and nothing
        /// sets it back to true.
        /// </summary>
        private bool isQuerying = true;
        #endregion

        #region Constructor
        public SystemAlertDashViewModel()
        {
            // Going through the setters raises a notification for each zero before any alerts are
            // read.
            CriticalAlertCount = 0;
            WarningAlertCount = 0;
            InfoAlertCount = 0;
            App.AlertInfo.InfoChanged += new EventHandler<BaseInfoChangeEventArgs>(this.InfoChanged);
        }
        #endregion

        public int CriticalAlertCount
        {
            get { return criticalAlertCount; }
            set
            {
                criticalAlertCount = value;
                OnPropertyChanged("CriticalAlertCount");
            }
        }
        public int WarningAlertCount
        {
            get { return warningAlertCount; }
            set
            {
                warningAlertCount = value;
                OnPropertyChanged("WarningAlertCount");
            }
        }
        public int InfoAlertCount
        {
            get { return infoAlertCount; }
            set
            {
                infoAlertCount = value;
                OnPropertyChanged("InfoAlertCount");
            }
        }

        public bool IsQuerying
        {
            get { return isQuerying; }
            set
            {
                isQuerying = value;
                OnPropertyChanged("IsQuerying");
            }
        }

        #region Click-through command
        public ICommand ClickCommand
        {
            get
            {
                // The handler runs under this view model's lock, and the command is always
                // enabled. ShowDialog blocks until the dialog is closed.
                if (clickCommand == null)
                    clickCommand = new RelayCommand((param) => { lock (this) { this.ShowAlertDetails(); } }, (param) => true);
                return clickCommand;
            }
        }

        private void ShowAlertDetails()
        {
            SystemAlertsDialog dialog = new SystemAlertsDialog();
            dialog.ShowDialog();
        }
        #endregion

        #region Helper methods
        private void LoadItems()
        {
            // With no alert source nothing is recomputed, so the counts keep their old values and
            // IsQuerying is left unchanged.
            if (App.AlertInfo != null)
            {
                List<Alert> aList = App.AlertInfo.GetAlertList();

                // Only Unresolved alerts are counted, e.g. three critical alerts of which one is
                // Unresolved give a count of 1.
                CriticalAlertCount = aList.Where(alert => alert.Severity == AlertSeverityType.Error
                    && alert.ResolutionState == AlertResolutionType.Unresolved).Count();
                // Error severity feeds CriticalAlertCount above, and each count makes its own pass
                // over the list. For example, Error, Warning and Warning alerts, all Unresolved,
                // give counts of 1, 2 and 0.
                WarningAlertCount = aList.Where(alert => alert.Severity == AlertSeverityType.Warning
                    && alert.ResolutionState == AlertResolutionType.Unresolved).Count();
                InfoAlertCount = aList.Where(alert => alert.Severity == AlertSeverityType.Info
                    && alert.ResolutionState == AlertResolutionType.Unresolved).Count();

                // Cleared only after all three counts are set, so anything reacting to the end of
                // querying already sees the new counts.
                IsQuerying = false;
            }
        }
        #endregion

        #region Handle the events from the leveled down
        private void InfoChanged(object sender, BaseInfoChangeEventArgs e)
        {
            SimpleDelegate d = delegate() { LoadItems(); };
            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d); 
        }
        #endregion
    }
}
