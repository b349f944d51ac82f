using System.Windows.Controls;

namespace MainApp.Views
{
	/// <summary>
	/// Interaction logic for NoDevicesSelectedView.xaml
	/// </summary>
	public partial class NoDevicesSelectedView : UserControl
	{
		public NoDevicesSelectedView()
		{
			InitializeComponent();
		}
	}
}
