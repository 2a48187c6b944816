/*
 * Code-behind for a user control that only loads its XAML markup and sets no data context of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for RegisterProductPanel.xaml
    /// </summary>
    public partial class RegisterProductPanel : UserControl
    {
        public RegisterProductPanel()
        {
            InitializeComponent();
        }
    }
}
