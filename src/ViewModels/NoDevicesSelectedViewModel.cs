/*
 * A stateless screen the device browser shows when no device row is selected.
 */
namespace MainApp.ViewModels
{
	internal class NoDevicesSelectedViewModel : Caliburn.Micro.Screen
	{
		public NoDevicesSelectedViewModel()
		{
		}
	}
}
