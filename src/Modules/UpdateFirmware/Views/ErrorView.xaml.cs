using System.Windows.Controls;

namespace MainApp.Modules.UpdateFirmware.Views
{
	/// <summary>
	/// Interaction logic for ErrorView.xaml
	/// </summary>
	public partial class ErrorView : UserControl
	{
		public ErrorView()
		{
			InitializeComponent();
		}
	}
}
