/*
 * Code-behind that only loads the XAML layout for this control.
 */
using System.Windows;

namespace BSSDashboard
{
    public partial class UnallocatedCapacityTable
    {
        public UnallocatedCapacityTable()
        {
            InitializeComponent();
        }
    }
}
