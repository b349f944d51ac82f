/*
 * A stateless screen the main window shows when no devices are present.
 */
namespace MainApp.ViewModels
{
	internal class NoDevicesViewModel : Caliburn.Micro.Screen
	{
		public NoDevicesViewModel()
		{
		}
	}
}
