/*
 * Hosts the alert summary tile, building its XAML content and then setting a new
 * SystemAlertDashViewModel as its binding source.
 */
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for SystemAlertDash.xaml
    /// </summary>
    public partial class SystemAlertDash : UserControl
    {
        public SystemAlertDash()
        {
            InitializeComponent();
            this.DataContext = new SystemAlertDashViewModel();
        }

    }
}
