/*
 * Code-behind for a user control that only loads its XAML-defined layout on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for BootPoolDetailsView.xaml
    /// </summary>
    public partial class BootPoolDetailsView : UserControl
    {
        public BootPoolDetailsView()
        {
            InitializeComponent();
        }
    }
}
