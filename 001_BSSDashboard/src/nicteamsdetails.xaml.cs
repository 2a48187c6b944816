using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for NICTeamsDetails.xaml
    /// </summary>
    public partial class NICTeamsDetails : UserControl
    {
        /// <summary>
        /// Only loads the layout defined in XAML.
        /// </summary>
        public NICTeamsDetails()
        {
            InitializeComponent();
        }
    }
}
