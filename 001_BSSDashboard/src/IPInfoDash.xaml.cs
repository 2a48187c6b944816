namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for IPInfoDash.xaml
    /// </summary>
    public partial class IPInfoDash
    {
        public IPInfoDash()
        {
            InitializeComponent();
        }
    }
}
