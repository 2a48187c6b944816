/*
 * Gives the activity information panel one click command. The command is built on first read and
 * cached in clickCommand. It runs ShowActivityDetails while holding a lock on the view model. Its
 * can-execute test always returns true, so the command is never disabled.
 */
using System.Windows.Input;
using System.Security;
using System.Windows;

namespace BSSDashboard
{
    public class ActivityInformationDashViewModel : ViewModelBase
    {
        #region command handlers and properties
        protected ICommand clickCommand;
        /// <summary>
        /// Returns the background click handling command
        /// </summary>
        public ICommand ClickCommand
        {
            get
            {
                if (clickCommand == null)
                {
                    clickCommand = new RelayCommand(param => { lock (this) { ShowActivityDetails(); } },
                                                    param => { return true; });
                }

                return clickCommand;
            }
        }
        #endregion

        public ActivityInformationDashViewModel()
        {
        }

        private void ShowActivityDetails()
        {
        }
    }
}
