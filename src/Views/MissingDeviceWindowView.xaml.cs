using System.Windows;
using System.Windows.Controls;

namespace MainApp.Views
{
	/// <summary>
	/// Interaction logic for MissingDeviceWindowView.xaml
	/// </summary>
	public partial class MissingDeviceWindowView : Window
	{
		public MissingDeviceWindowView()
		{
			InitializeComponent();
		}
	}
}
