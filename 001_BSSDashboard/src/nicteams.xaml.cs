namespace BSSDashboard
{
    /// <summary>
    /// Interaction logic for NICTeams.xaml
    /// </summary>
    public partial class NICTeams
    {
        /// <summary>
        /// Only loads the layout defined in XAML.
        /// </summary>
        public NICTeams()
        {
            InitializeComponent();
        }
    }
}
