/*
 * Execute shows a warning confirmation before anything is queued and returns at once if it is
 * refused. Once confirmed, it gives the drives to the inherited QueueForEach with per-drive work:
 * run ExternalTool.Sanitize, publish any health it reports, then format the disk when the profile
 * calls for it.
 */
using Actions;
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Messages;
using MainApp.Models;
using MainApp.Properties;
using IXDEFEN.Dialogs;
using IXDEFEN.RocketApp;
using IXDEFEN.RocketUI;
using System.Collections.Generic;
using System.Linq;

namespace MainApp.Commands.Devices
{
	/// <summary>
	/// Asks first, then queues one sanitize per drive. Profiles without "-sd-" are formatted here
	/// afterwards; the tool formats the others with the SD tool it is given.
	/// </summary>
	[Singleton]
	internal class SanitizeCommand : DeviceCommand
	{
		private readonly ITelemetryTransmitter _telemetry;
		private readonly IActionsQueue _actionsQueue;
		private readonly IEventAggregator _eventAggregator;

		public SanitizeCommand(ITelemetryTransmitter telemetry, IActionsQueue actionsQueue, IEventAggregator eventAggregator)
		{
			_telemetry = telemetry;
			_actionsQueue = actionsQueue;
			_eventAggregator = eventAggregator;
		}

		public override void Execute(IEnumerable<DeviceModel> devices)
		{
			// devices is enumerated several times (Count, Single, then QueueForEach), so it must
			// yield the same items each time. A count of exactly 1 picks the singular texts with
			// the drive's DisplayName. Any other count, zero included, picks the plural texts, so
			// 3 drives give a title and button formatted with 3.
			var count = devices.Count();
			var confirmed = count == 1
				? TaskDialog.Confirm(string.Format(Resources.SanitizeConfirmationTitleSingularFormat, devices.Single().DisplayName),
					string.Format(Resources.SanitizeConfirmationContentSingularFormat, devices.Single().DisplayName),
					Resources.SanitizeButtonSingular, StatusType.Warning)
				: TaskDialog.Confirm(string.Format(Resources.SanitizeConfirmationTitlePluralFormat, count),
					Resources.SanitizeConfirmationContentPluralFormat,
					string.Format(Resources.SanitizeButtonPluralFormat, count), StatusType.Warning);
			if (!confirmed)
				return;

			QueueForEach(devices, _telemetry, _actionsQueue, "Sanitize", Resources.SanitizeShortTitle, Resources.SanitizeErrorTitleFormat, device =>
			{
				var result = ExternalTool.Sanitize(device);
				// Health is nullable here, so a message is published only when the tool reported a
				// value.
				if (result.Health.HasValue)
					_eventAggregator.PublishOnUIThreadAsync(new DiskHealthMessage(device.Disk.DiskInterface.InstanceID, result.Health.Value));
				// The format runs only if ExternalTool.Sanitize returned without throwing.
				// Contains is ordinal and case-sensitive, so a profile ID holding "-SD-" is
				// formatted here as well.
				if (!device.Profile.ID.Contains("-sd-"))
					PowerShellHelpers.FormatDisk(device.DiskNumber, device.Profile.VolumeLabel);
			});
		}
	}
}
