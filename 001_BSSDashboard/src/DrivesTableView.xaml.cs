using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for DrivesTableView.xaml
    /// </summary>
    public partial class DrivesTableView : UserControl
    {
        /// <summary>
        /// Loads the drives table layout declared in the XAML.
        /// </summary>
        public DrivesTableView()
        {
            InitializeComponent();
        }
    }
}
