using System.Windows;

namespace BSSDashboard
{
    /// <summary>
    /// The main window (App's StartupUri): it hosts the four pages and starts the data listeners
    /// once it is loaded.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            App.OnMainWindowLoaded();
        }

        /// <summary>
        /// Ends the program so that App.OnExit starts the update: from the files in the folder
        /// at path, or of all available components when path is empty.
        /// </summary>
        public void ScheduleSoftwareUpdate(string path)
        {
            App.SoftwareUpdateToLaunch = path;
            App.IsSoftwareUpdateEnabled = true;
            Application.Current.Shutdown();
        }
    }
}
