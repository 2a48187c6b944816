using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
	/// <summary>
	/// Interaction logic for VirtualDiskInfoView.xaml
	/// </summary>
	public partial class VirtualDiskInfoView : UserControl
	{
		public VirtualDiskInfoView()
		{
			// InitializeComponent loads the XAML, so VirtualDisk_ItemsControl exists only after
			// this call.
			this.InitializeComponent();
		}
	}
}
