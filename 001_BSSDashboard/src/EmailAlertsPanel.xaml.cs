/*
 * Code-behind for a WPF user control whose constructor just loads the panel's XAML-defined layout.
 */
using System.Windows.Controls;
using WDLocale;
using System.Windows;
using VelteTec;


namespace BSSDashboard
{
    /// <summary>Email Alerts panel</summary>
    public partial class EmailAlertsPanel : UserControl
    {
        /// <summary>Constructor</summary>
        public EmailAlertsPanel()
        {
            // Without this generated call, none of the XAML-declared controls or bindings would
            // exist.
            this.InitializeComponent();            
        }
    }
}
