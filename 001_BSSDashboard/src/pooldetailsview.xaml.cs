using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
	/// <summary>
	/// Interaction logic for PoolDetailsView.xaml
	/// </summary>
	public partial class PoolDetailsView : UserControl
	{
		public PoolDetailsView()
		{
			// PoolDetails_DockPanel and PoolStatus_Header are null until this call loads the XAML.
			this.InitializeComponent();
		}
	}
}
