/*
 * Describes one available software update for display in a list. The constructor captures the
 * name, the installed and offered versions, the download size and a release-notes address, and
 * read-only properties expose them. The two version texts are prefixed with localized labels. A
 * command created on first read passes the release-notes address to the application's process
 * launcher.
 */
using System;
using System.Windows.Input;
using VelteTec;

namespace BSSDashboard
{
    public class SoftwareUpdateItem : ModelBase
    {
        #region Members

        protected ICommand releaseNotesClickCommand;

        #endregion
        #region Properties

        /// <summary>
        /// Values are fixed at construction and have no public setters, so this item never raises
        /// change notifications for them.
        /// </summary>
        private string _Name { get; set; }
        private Version _CurrentVersion { get; set; }
        private Version _UpdateVersion { get; set; }
        private double _DownloadSize { get; set; }
        private string _ReleaseNotesURL { get; set; }

        public SoftwareUpdateItem(string name,
            Version currentVersion,
            Version updateVersion,
            double downloadSize,
            string releaseNotesURL)
        {
            _Name = name;
            _CurrentVersion = currentVersion;
            _UpdateVersion = updateVersion;
            _DownloadSize = downloadSize;
            _ReleaseNotesURL = releaseNotesURL;
        }
        #endregion
        #region External Properties

        public string Name
        {
            get { return _Name; }
        }

        public string CurrentVersionText
        {
            // Builds the localized label, a space, then the version, for example the label
            // followed by " 1.2.3". A null version throws here.
            get { return  WDLocale.LocaleMgr.Instance.LookupString("CURRENT_VERSION_txt") + " " + _CurrentVersion.ToString(); }
        }

        public string UpdateVersionText
        {
            get { return WDLocale.LocaleMgr.Instance.LookupString("VERSION_txt") + " " + _UpdateVersion.ToString(); }
        }

        public double DownloadSize
        {
            get { return _DownloadSize; }
        }

        public string ReleaseNotesURL
        {
            get { return _ReleaseNotesURL; }
        }

        public Boolean ReleaseNotesEnabled
        {
            get { return true; }
        }
        #endregion
        #region Commands

        public System.Windows.Input.ICommand ReleaseNotesClickCommand
        {
            get
            {
                if (releaseNotesClickCommand == null)
                {
                    // Created once and cached. Execution locks on this item, and the command is
                    // always enabled because ReleaseNotesEnabled returns true.
                    releaseNotesClickCommand = new RelayCommand(param => { lock (this) { this.OnReleaseNotesClick(); } },
                    param => this.ReleaseNotesEnabled);
                }
                return releaseNotesClickCommand;
            }
        }
        #endregion

        #region Implementation
        private void OnReleaseNotesClick()
        {
            App.LaunchProcess(_ReleaseNotesURL);
        }
        #endregion
    }
}
