/*
 * Holds the display fields shared by network and activity rows: address text, link rate and
 * status, brushes for showing them, and a link status value. Defaults are empty text, a rate of 0,
 * black brushes and Unknown status. Every setter stores its value unchanged and raises
 * PropertyChanged. LinkType stores into connectionStatus but reports under the name "LinkType".
 */
using System;

using System.Windows;
using System.Windows.Media;

using VelteDor;

namespace BSSDashboard
{
    public class NetworkInfoBaseItem : ModelBase
    {
        #region private members
        private string ipAddress = String.Empty;
        /// <summary>
        /// Nullable, so a row can carry no rate at all; IPInfoBaseViewModel sets null for the IPMI
        /// port, which differs from the default 0.
        /// </summary>
        private ulong? linkRate = 0;
        private string linkStatusString = String.Empty;
        private Brush linkRateColor = Brushes.Black;
        private Brush linkStatusColor = Brushes.Black;
        private LinkStatusType connectionStatus = LinkStatusType.Unknown;
        #endregion

        public NetworkInfoBaseItem()
        {
        }
        public string IpAddress { get { return this.ipAddress; } set { ipAddress = value; OnPropertyChanged("IpAddress"); } }
        public ulong? LinkRate { get { return this.linkRate; } set { linkRate = value; OnPropertyChanged("LinkRate"); } }
        public Brush LinkRateColor { get { return this.linkRateColor; } set { linkRateColor = value; OnPropertyChanged("LinkRateColor");} }
        public string LinkStatusString { get { return this.linkStatusString; } set { linkStatusString = value; OnPropertyChanged("LinkStatusString"); } }
        public Brush LinkStatusColor { get { return this.linkStatusColor; } set { linkStatusColor = value; OnPropertyChanged("LinkStatusColor");} }
        public LinkStatusType LinkType { get { return this.connectionStatus; } set { connectionStatus = value; OnPropertyChanged("LinkType");} }
    }
}
