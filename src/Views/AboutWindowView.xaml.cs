using System.Windows;
using System.Windows.Controls;

namespace MainApp.Views
{
	/// <summary>
	/// Interaction logic for AboutWindowView.xaml
	/// </summary>
	public partial class AboutWindowView : Window
	{
		public AboutWindowView()
		{
			InitializeComponent();
		}
	}
}
