using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for GlobalSparesTable.xaml
    /// </summary>
    public partial class GlobalSparesTable : UserControl
    {
        /// <summary>
        /// Loads the global spares grid declared in the XAML.
        /// </summary>
        public GlobalSparesTable()
        {
            InitializeComponent();
        }
    }
}
