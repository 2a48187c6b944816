/*
 * Builds the home page, binds it to a new HomePageViewModel, and then removes the dashboard panels
 * that configuration does not turn on. Each of the six panels stays in MainGrid only when
 * App.Settings.GetBoolValue, given a default of false, returns true for that panel's setting name.
 * Otherwise it is taken out of the grid.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;

using VelteDor;
using WDUtilities;
using VelteTec;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : UserControl
    {
        #region constructors
        public HomePage()
        {
            InitializeComponent();

            // create the controls view model
            this.DataContext = new HomePageViewModel(); // HomePageViewModel base is ViewModelBase which deals with INotifyPropertyChanged

            // The checks come after InitializeComponent because the panels are created by the XAML
            // and must already be in MainGrid before they can be removed.
            if (!App.Settings.GetBoolValue("SystemCapacityPanel", defaultValue: false))
            {
                this.MainGrid.Children.Remove(this.SystemCapacityDash);
            }
            if (!App.Settings.GetBoolValue("SystemAlertPanel", defaultValue: false))
            {
                this.MainGrid.Children.Remove(this.SystemAlertDash);
            }
            if (!App.Settings.GetBoolValue("SystemUtilizationPanel", defaultValue: false))
            {
                this.MainGrid.Children.Remove(this.SystemUtilizationDash);
            }
            if (!App.Settings.GetBoolValue("DomainInformationPanel", defaultValue: false))
            {
                this.MainGrid.Children.Remove(this.DomainInformationDash);
            }
            if (!App.Settings.GetBoolValue("ActivityInformationPanel", defaultValue: false))
            {
                this.MainGrid.Children.Remove(this.ActivityInformationDash);
            }
            if (!App.Settings.GetBoolValue("NetworkInformationPanel", defaultValue: false))
            {
                this.MainGrid.Children.Remove(this.NetworkInformationDash);
            }
        }
        #endregion
    }
}
