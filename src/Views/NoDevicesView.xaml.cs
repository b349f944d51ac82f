using System.Windows.Controls;

namespace MainApp.Views
{
	/// <summary>
	/// Interaction logic for NoDevicesView.xaml
	/// </summary>
	public partial class NoDevicesView : UserControl
	{
		public NoDevicesView()
		{
			InitializeComponent();
		}
	}
}
