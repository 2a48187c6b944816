namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for DomainInformationDash.xaml
    /// </summary>
    public partial class DomainInformationDash
    {
        /// <summary>
        /// Only loads the panel defined in XAML; no other logic lives here.
        /// </summary>
        public DomainInformationDash()
        {
            InitializeComponent();
        }
    }
}
