using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for SoftwareUpdatesPanel.xaml
    /// </summary>
    public partial class SoftwareUpdatesPanel : UserControl
    {
        /// <summary>
        /// No DataContext is set, and the controls in its XAML have no bindings.
        /// </summary>
        public SoftwareUpdatesPanel()
        {
            InitializeComponent();
        }
    }
}
