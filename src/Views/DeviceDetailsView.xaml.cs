using System.Windows.Controls;

namespace MainApp.Views
{
	/// <summary>
	/// Interaction logic for DeviceDetailsView.xaml
	/// </summary>
	public partial class DeviceDetailsView : UserControl
	{
		public DeviceDetailsView()
		{
			InitializeComponent();
		}
	}
}
