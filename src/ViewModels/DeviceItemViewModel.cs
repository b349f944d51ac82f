using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Actions;
using Caliburn.Micro;
using MainApp.Messages;
using MainApp.Models;
using MainApp.Properties;
using MainApp.Services;

namespace MainApp.ViewModels
{
	/// <summary>
	/// One row in the drive list. Its status area shows busy while an action targets the drive,
	/// otherwise health when a value is known, otherwise nothing.
	/// </summary>
	internal class DeviceItemViewModel : PropertyChangedBase,
		IHandle<ActionStartedMessage>, IHandle<DiskHealthMessage>, IHandle<VolumeDetailsChangedMessage>, IHandle<DriveLetterChangedMessage>
	{
		public DeviceBrowserViewModel Parent { get; }

		public DeviceModel Device { get; }

		public ImageSource Icon => Device.Profile.Icon;

		/// <summary>
		/// Eight hex digits pad the number so text sorting matches numeric order, e.g. 10 becomes
		/// 0000000A and sorts after 9 as 00000009.
		/// </summary>
		public string SortValue => Device.Disk.DeviceNumber.ToString("X8");

		public string GroupName => Resources.AtlasListGroup;

		public string DetailText => Device.ModelName;

		private int? _health;

		private Screen _statusContent;
		public Screen StatusContent
		{
			get => _statusContent;
			private set => Set(ref _statusContent, value, nameof(StatusContent));
		}

		public Task HandleAsync(ActionStartedMessage message, CancellationToken cancellationToken)
		{
			// Only an action that targets this drive is taken; other actions leave the current one
			// in place.
			var runningAction = message.ActionsQueue.RunningActions.Where(action => action.Targets.Contains(Device)).FirstOrDefault();
			if (runningAction != null)
				RunningAction = runningAction;
			return Task.CompletedTask;
		}

		private IRunningAction _runningAction;

		public IRunningAction RunningAction
		{
			get => _runningAction;
			private set
			{
				if (Set(ref _runningAction, value, nameof(RunningAction)))
				{
					// When the action ends the row clears itself, which puts health back, unless a
					// newer action has taken its place, and refreshes the name and path the action
					// may have changed.
					value?.Promise.WhenFinished(() =>
					{
						if (RunningAction == value)
							RunningAction = null;
						Device.UpdateDisplayNameAndPathAsync();
					});

					if (value != null)
					{
						// An existing busy screen is kept so a follow-on action does not rebuild
						// it.
						if (!(StatusContent is ItemBusyViewModel))
						{
							StatusContent = new ItemBusyViewModel();
						}
					}
					else
					{
						StatusContent = _health == null
							? null
							: new ItemHealthViewModel(_health.Value);
					}
				}
			}
		}

		public Task HandleAsync(VolumeDetailsChangedMessage message,
			CancellationToken cancellationToken)
		{
			// device path may have changed due to some other device having been ejected and its drive letter re-used
			Device.UpdateDisplayNameAndPathAsync();
			return Task.CompletedTask;
		}

		public Task HandleAsync(DriveLetterChangedMessage message,
			CancellationToken cancellationToken)
		{
			// device path may have changed due to some other device having been ejected and its drive letter re-used
			Device.UpdateDisplayNameAndPathAsync();
			return Task.CompletedTask;
		}

		public DeviceItemViewModel(IEventAggregator eventAggregator, DiskHealthService diskHealthService, DeviceBrowserViewModel parent,
			DeviceModel device, DeviceItemViewModel toReplace)
		{
			Parent = parent;
			Device = device;
			_health = diskHealthService.TryGet(Device.Disk.DiskInterface.InstanceID);
			// Set before the health check so a carried-over action keeps the row busy rather than
			// showing health.
			RunningAction = toReplace?.RunningAction;

			if (StatusContent == null && _health.HasValue)
			{
				StatusContent = new ItemHealthViewModel(_health.Value);
			}

			eventAggregator.SubscribeOnUIThread(this);
		}

		public DeviceItemViewModel()
		{
			// for designer
		}

		public Task HandleAsync(DiskHealthMessage message, CancellationToken cancellationToken)
		{
			if (Device.Disk.DiskInterface.InstanceID == message.DeviceID)
			{
				_health = message.Health;

				// Health never replaces the busy screen; it is shown once the action ends.
				if (StatusContent == null)
					StatusContent = new ItemHealthViewModel(_health.Value);
			}
			return Task.CompletedTask;
		}
	}
}
