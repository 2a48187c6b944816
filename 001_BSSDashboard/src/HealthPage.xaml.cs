/*
 * Code-behind for the health page view; construction only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using WDEnclosure;
using VelteTec;

namespace BSSDashboard
{
    public partial class HealthPage : UserControl
    {
        public HealthPage()
        {
            InitializeComponent();
        }
    }
}
