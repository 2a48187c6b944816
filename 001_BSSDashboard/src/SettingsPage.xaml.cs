/*
 * Code-behind for the settings user control that loads its markup and then binds to a new
 * SettingsPageViewModel, so each instance gets its own view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : UserControl
    {
        public SettingsPage()
        {
            InitializeComponent();
            this.DataContext = new SettingsPageViewModel();
        }
    }
}
