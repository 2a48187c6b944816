/*
 * Code-behind for a user control that only loads its XAML markup and sets no data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for SoftwareUpdatesPanel.xaml
    /// </summary>
    public partial class SoftwareUpdatesPanel : UserControl
    {
        public SoftwareUpdatesPanel()
        {
            InitializeComponent();
        }
    }
}
