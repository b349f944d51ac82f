/*
 * Execute gives its drives, telemetry transmitter, actions queue, a fixed name and localized
 * titles to the inherited QueueForEach. EjectService.Eject is passed as a method group, so it is
 * the per-drive work and is called with one DeviceModel at a time.
 */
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
			QueueForEach(devices, _telemetry, _actionsQueue, "Eject", Resources.EjectShortTitle, Resources.EjetErrorFormat, EjectService.Eject);
		}
	}
}
