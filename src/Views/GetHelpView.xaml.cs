using System.Windows;
using System.Windows.Controls;

namespace MainApp.Views
{
	/// <summary>
	/// Interaction logic for GetHelpView.xaml
	/// </summary>
	public partial class GetHelpView : Window
	{
		public GetHelpView()
		{
			InitializeComponent();
		}
	}
}
