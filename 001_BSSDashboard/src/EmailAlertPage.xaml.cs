using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>Page for Email Alerts dialog</summary>
    public partial class EmailAlertPage : UserControl
    {
        /// <summary> Constructor </summary>
        public EmailAlertPage()
        {
            // Builds the controls declared in the XAML; this class adds no handlers or logic.
            this.InitializeComponent();
        }       
    }
}
