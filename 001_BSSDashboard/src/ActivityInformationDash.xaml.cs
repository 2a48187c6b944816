using WDUtilities;

namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for ActivityInformationDash.xaml
    /// </summary>
    public partial class ActivityInformationDash
    {
        /// <summary>
        /// Only loads the panel defined in XAML; no other logic lives here.
        /// </summary>
        public ActivityInformationDash()
        {
            InitializeComponent();
        }
    }
}
