using System.Windows.Controls;

namespace MainApp.Modules.UpdateFirmware.Views
{
	/// <summary>
	/// Interaction logic for ConfirmationView.xaml
	/// </summary>
	public partial class ConfirmationView : UserControl
	{
		public ConfirmationView()
		{
			InitializeComponent();
		}
	}
}
