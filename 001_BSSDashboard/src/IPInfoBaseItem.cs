/*
 * Adds a port label to the network row; setting Port raises PropertyChanged for "Port".
 */
using VelteDor;

namespace BSSDashboard
{
    public class IPInfoBaseItem : NetworkInfoBaseItem
    {
        #region private members
        private string port = string.Empty;
        #endregion

        public IPInfoBaseItem()
        {
        }
        public string Port { get { return this.port; } set { port = value; OnPropertyChanged("Port"); } }
    }
}
