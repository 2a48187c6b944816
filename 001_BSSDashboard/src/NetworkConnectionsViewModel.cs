/*
 * Backs the network connections dialog with a single close command. Running it calls
 * OnClosingRequest, and the dialog answers the ClosingRequest event by closing itself.
 */
using System.Windows.Input;
using System.Windows.Input;

namespace BSSDashboard
{
    public class NetworkConnectionsViewModel : ViewModelBase
    {
        private ICommand closeCommand;

        public NetworkConnectionsViewModel()
        {}

        #region "Command Handler"

        public void OnClose()
        {
            this.OnClosingRequest();
        }

        #endregion

        #region "Facades"

        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    // Built on first read and cached, so every binding gets the same command
                    // object.
                    closeCommand = new RelayCommand(
                        param => { lock (this) { this.OnClose(); } },
                        param => true
                        );
                }

                return closeCommand;
            }
        }

        #endregion
    }
}
