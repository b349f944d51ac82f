/*
 * Resolves the device commands from the IoC container once, when the class is first used, so the
 * container must already be configured by then.
 */
using Caliburn.Micro;
using MainApp.Commands.Devices;
using System.Windows.Input;

namespace MainApp.Commands
{
	internal static class DeviceCommands
	{
		public static ICommand UpdateFirmware = IoC.Get<UpdateFirmwareCommand>();
		public static ICommand CheckHealth = IoC.Get<CheckHealthCommand>();
		public static ICommand Sanitize = IoC.Get<SanitizeCommand>();
		public static ICommand Eject = IoC.Get<EjectCommand>();
	}
}
