using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for ResiliencyInfoView.xaml
    /// </summary>
    public partial class ResiliencyInfoView : UserControl
    {
        /// <summary>
        /// Loads the resiliency type, capacity and status text blocks.
        /// </summary>
        public ResiliencyInfoView()
        {
            InitializeComponent();
        }
    }
}
