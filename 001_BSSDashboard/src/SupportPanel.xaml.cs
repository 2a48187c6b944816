/*
 * Code-behind for the support panel; construction only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    public partial class SupportPanel : UserControl
    {
        public SupportPanel()
        {
            InitializeComponent();
        }
    }
}
