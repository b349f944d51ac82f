using System.Windows.Controls;

namespace MainApp.Views
{
	/// <summary>
	/// Interaction logic for ItemHealthView.xaml
	/// </summary>
	public partial class ItemHealthView : UserControl
	{
		public ItemHealthView()
		{
			InitializeComponent();
		}
	}
}
