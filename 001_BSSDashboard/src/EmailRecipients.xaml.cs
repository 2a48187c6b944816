using System.Windows;
using System.Windows.Controls;
using WDLocale;
using VelteTec;

namespace BSSDashboard
{
    /// <summary>Page for entering email addresses to be notified of email alerts</summary>
    public partial class EmailRecipients : UserControl
    {
        /// <summary>Constructor</summary>
        public EmailRecipients()
        {
            // Builds the recipients field and verify button from XAML; no handlers are wired here.
            this.InitializeComponent();            
        }
    }
}
