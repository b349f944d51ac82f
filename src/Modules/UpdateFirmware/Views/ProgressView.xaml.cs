using System.Windows.Controls;

namespace MainApp.Modules.UpdateFirmware.Views
{
	/// <summary>
	/// Interaction logic for ProgressView.xaml
	/// </summary>
	public partial class ProgressView : UserControl
	{
		public ProgressView()
		{
			InitializeComponent();
		}
	}
}
