using Actions;
using MainApp.Models;
using MainApp.Properties;
using MainApp.Services;
using IXDEFEN.RocketApp;
using System.Collections.Generic;

namespace MainApp.Commands.Devices
{
	/// <summary>
	/// Queues one eject per drive.
	/// </summary>
	[Singleton]
	internal class EjectCommand : DeviceCommand
	{
		private readonly ITelemetryTransmitter _telemetry;
		private readonly IActionsQueue _actionsQueue;

		public EjectCommand(ITelemetryTransmitter telemetry, IActionsQueue actionsQueue)
		{
			_telemetry = telemetry;
			_actionsQueue = actionsQueue;
		}

		public override void Execute(IEnumerable<DeviceModel> devices)
		{
			foreach (var device in devices)
			{
				_telemetry.SendEventAsync($"Eject", props =>
				{
					props.Add("Device type", device.Profile.IDWithoutCapacity);
					props.Add("Device type with capacity", device.Profile.ID);
				});

				_actionsQueue.Enqueue(Resources.EjectShortTitle, string.Format(Resources.EjetErrorFormat, device.DisplayName), new[] { device }, () => EjectService.Eject(device));
			}
		}
	}
}
