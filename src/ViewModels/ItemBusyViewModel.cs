/*
 * A stateless screen shown in a device row's status area while an action runs.
 */
namespace MainApp.ViewModels
{
	internal class ItemBusyViewModel : Caliburn.Micro.Screen
	{
		public ItemBusyViewModel()
		{
		}
	}
}
