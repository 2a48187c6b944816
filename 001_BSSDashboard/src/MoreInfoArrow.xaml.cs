using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for MoreInfoArrow.xaml
    /// </summary>
    public partial class MoreInfoArrow : UserControl
    {
        public MoreInfoArrow()
        {
            InitializeComponent();
        }
    }        
}
