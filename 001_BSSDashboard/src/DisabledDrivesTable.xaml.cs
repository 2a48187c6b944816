/*
 * Code-behind for a user control that only loads its XAML-defined layout on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for DisabledDrivesTable.xaml
    /// </summary>
    public partial class DisabledDrivesTable : UserControl
    {
        public DisabledDrivesTable()
        {
            InitializeComponent();
        }
    }
}
