/*
 * Code-behind for the network information dash; it only loads its XAML.
 */
namespace BSSDashboard
{
    public partial class NetworkInformationDash
    {
        public NetworkInformationDash()
        {
            InitializeComponent();
        }
    }
}
