/*
 * Execute gives its drives, the telemetry transmitter, the actions queue, a fixed name and
 * localized titles to the inherited QueueForEach, along with a per-drive delegate. That delegate
 * asks ExternalTool for the drive's health and announces the result through the event aggregator.
 */
using Actions;
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Messages;
using MainApp.Models;
using MainApp.Properties;
using IXDEFEN.RocketApp;
using System.Collections.Generic;

namespace MainApp.Commands.Devices
{
	/// <summary>
	/// Queues one health check per drive; the health found is published for the drive's row.
	/// </summary>
	[Singleton]
	internal class CheckHealthCommand : DeviceCommand
	{
		private readonly ITelemetryTransmitter _telemetry;
		private readonly IActionsQueue _actionsQueue;
		private readonly IEventAggregator _eventAggregator;

		public CheckHealthCommand(ITelemetryTransmitter telemetry, IActionsQueue actionsQueue, IEventAggregator eventAggregator)
		{
			_telemetry = telemetry;
			_actionsQueue = actionsQueue;
			_eventAggregator = eventAggregator;
		}

		public override void Execute(IEnumerable<DeviceModel> devices)
		{
			QueueForEach(devices, _telemetry, _actionsQueue, "Check health", Resources.CheckHealthShortTitle, Resources.CheckHealthErrorTItleFormat, device =>
			{
				var result = ExternalTool.CheckHealth(device);
				// The publish is not awaited, and Caliburn's PublishOnUIThreadAsync delivers it on
				// the UI thread. The disk's InstanceID tells subscribers which drive the health
				// belongs to.
				_eventAggregator.PublishOnUIThreadAsync(new DiskHealthMessage(device.Disk.DiskInterface.InstanceID, result.Health));
			});
		}
	}
}
