namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for ActivityListDash.xaml
    /// </summary>
    public partial class ActivityListDash
    {
        /// <summary>
        /// Only loads the list defined in XAML; no other logic lives here.
        /// </summary>
        public ActivityListDash()
        {
            InitializeComponent();
        }
    }
}
