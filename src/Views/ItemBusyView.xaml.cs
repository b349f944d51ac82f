using System.Windows.Controls;

namespace MainApp.Views
{
	/// <summary>
	/// Interaction logic for ItemBusyView.xaml
	/// </summary>
	public partial class ItemBusyView : UserControl
	{
		public ItemBusyView()
		{
			InitializeComponent();
		}
	}
}
