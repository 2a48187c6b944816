/*
 * Help page view model with no state or logic beyond ViewModelBase.
 */
using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    public class HelpPageViewModel : ViewModelBase
    {
        public HelpPageViewModel()
        {
        }     
    }
}
