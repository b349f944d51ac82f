/*
 * A screen with no state or logic of its own, marked per-request, for the missing-device window.
 */
using IXDEFEN.RocketApp;

namespace MainApp.ViewModels
{
	[PerRequest]
	internal class MissingDeviceWindowViewModel : Caliburn.Micro.Screen
	{
		public MissingDeviceWindowViewModel()
		{
		}
	}
}
