/*
 * Opens the firmware update wizard for one selected device, after sending a telemetry event tagged
 * with the device type with and without capacity.
 */
using MainApp.Models;
using MainApp.Modules.UpdateFirmware.ViewModels;
using IXDEFEN.RocketApp;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Caliburn.Micro;

namespace MainApp.Commands.Devices
{
	[Singleton]
	internal class UpdateFirmwareCommand : DeviceCommand
	{
		private readonly ITelemetryTransmitter _telemetry;

		public UpdateFirmwareCommand(ITelemetryTransmitter telemetry)
		{
			_telemetry = telemetry;
		}

		/// <summary>
		/// The command is enabled only when the base checks pass and exactly one device is
		/// selected. Execute relies on this, since Single throws for zero or several devices.
		/// </summary>
		public override bool CanExecute(IEnumerable<DeviceModel> devices)
		{
			return base.CanExecute(devices) &&
				   devices.Count() == 1;
		}

		public override void Execute(IEnumerable<DeviceModel> devices)
		{
			_telemetry.SendEventAsync("Update firmware", props =>
			{
				props.Add("Device type", devices.Single().Profile.IDWithoutCapacity);
				props.Add("Device type with capacity", devices.Single().Profile.ID);
			});

			// An error while creating or showing the wizard is written to the log.
			try
			{
				// The factory builds the wizard around the single device, and its window view
				// model is what gets shown.
				var viewModel = IoC.Get<WizardViewModel.Factory>().CreateViewModel(devices.Single());
				IoC.Get<IWindowManager>().ShowDialogAsync(viewModel.WindowViewModel);
			}
			catch (Exception e)
			{
				Trace.WriteLine($"The firmware update wizard could not be shown: {e}");
			}
		}
	}
}
