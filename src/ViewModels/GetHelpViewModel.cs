/*
 * A screen with no state or logic of its own, marked per-request, for the help view.
 */
using IXDEFEN.RocketApp;

namespace MainApp.ViewModels
{
	[PerRequest]
	internal class GetHelpViewModel : Caliburn.Micro.Screen
	{
		public GetHelpViewModel()
		{
		}
	}
}
