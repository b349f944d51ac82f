// Stand-in for the maker's wizard window view: the current page above its Finish and Cancel buttons.
using System.Windows;
using System.Windows.Controls;

namespace IXDEFEN.Wizards.Views
{
	public partial class WizardWindowView : Window
	{
		public WizardWindowView()
		{
			InitializeComponent();
		}

		private void ElementButton_Click(object sender, RoutedEventArgs e)
		{
			((NavigationElement)((Button)sender).DataContext).Invoke();
		}
	}
}
