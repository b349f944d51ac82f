using System.Windows.Controls;

namespace MainApp.Modules.UpdateFirmware.Views
{
	/// <summary>
	/// Interaction logic for SuccessView.xaml
	/// </summary>
	public partial class SuccessView : UserControl
	{
		public SuccessView()
		{
			InitializeComponent();
		}
	}
}
