/*
 * Chooses the main window content by whether any devices exist: a device browser when at least one
 * is present, otherwise a no-devices screen, with the background waves state set to match. The
 * choice is made on initialization and again on each arrival or removal message, both on the UI
 * thread. While a browser is shown, changes to its SelectedDevices switch the waves between the
 * devices and device-selected states. The firmware warning flag is recomputed on every check.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Actions;
using Caliburn.Micro;
using MainApp.Messages;
using MainApp.Models;
using MainApp.Properties;
using MainApp.Services;
using IXDEFEN.RocketApp;

namespace MainApp.ViewModels
{
	[PerRequest]
	internal class MainWindowViewModel : Conductor<Screen>.Collection.OneActive,
		IHandle<DeviceArrivedMessage>,
		IHandle<DeviceRemovedMessage>
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly ITelemetryTransmitter _telemetry;
		private readonly DiskHealthService _diskHealthService;
		private readonly DeviceModelService _devicesService;
		private readonly IActionsQueue _actionsQueue;
		private readonly Library.ProfilesDocument _profilesDocument;

		public WavesViewModel Waves { get; } = new WavesViewModel();

		public MainWindowViewModel(IEventAggregator eventAggregator, ITelemetryTransmitter telemetry,
			DiskHealthService diskHealthService, DeviceModelService devicesService,
			IActionsQueue actionsQueue, Library.ProfilesDocument profilesDocument)
		{
			_eventAggregator = eventAggregator;
			_telemetry = telemetry;
			_diskHealthService = diskHealthService;
			_devicesService = devicesService;
			_actionsQueue = actionsQueue;
			_profilesDocument = profilesDocument;
			eventAggregator.SubscribeOnUIThread(this);
		}

		protected override async Task OnInitializedAsync(CancellationToken cancellationToken)
		{
			await base.OnInitializedAsync(cancellationToken);
			// The first check runs on the UI thread, as the checks on arrival and removal do.
			UpdateMainContent();
		}

		private void UpdateMainContent()
		{
			var hasDevices = _devicesService.Devices.Any();
			var showingDevicesBrowser = ActiveItem is DeviceBrowserViewModel;

			// True when any current device reports firmware version exactly "81.89". It is set
			// before the early return, so it updates even when the screen stays the same.
			ShowFirmware8189Warning = _devicesService.Devices.Any(d => d.FirmwareVersion == "81.89");
			
			// Nothing is swapped when the shown screen already matches. For example, a second
			// device arriving while the browser is active keeps the same browser and its
			// selection.
			if (ActiveItem != null && hasDevices == showingDevicesBrowser)
				return;

			if (hasDevices)
			{
				var devicesBrowser = new DeviceBrowserViewModel(_eventAggregator, _telemetry,
					_diskHealthService, _profilesDocument, _devicesService, _actionsQueue);
				// Uses the new selection count: any selected device gives DeviceSelected, and none
				// gives Devices.
				devicesBrowser.PropertyChanged += (sender, e) =>
				{
					if (e.PropertyName == nameof(DeviceBrowserViewModel.SelectedDevices))
					{
						var selectedCount = devicesBrowser.SelectedDevices.Cast<DeviceModel>().Count();
						Waves.State = selectedCount > 0 ? WavesState.DeviceSelected : WavesState.Devices;
					}
				};
				// A new browser starts with no selection, so the waves start in the Devices state.
				ActivateItemAsync(devicesBrowser);
				Waves.State = WavesState.Devices;
			}
			else
			{
				ActivateItemAsync(new NoDevicesViewModel());
				Waves.State = WavesState.NoDevices;
			}
		}

		public Task HandleAsync(DeviceArrivedMessage message, CancellationToken cancellationToken)
		{
			UpdateMainContent();
			return Task.CompletedTask;
		}

		public Task HandleAsync(DeviceRemovedMessage message, CancellationToken cancellationToken)
		{
			UpdateMainContent();
			return Task.CompletedTask;
		}

		private bool _showFirmware8189Warning;

		public bool ShowFirmware8189Warning
		{
			get => _showFirmware8189Warning;
			private set => Set(ref _showFirmware8189Warning, value, nameof(ShowFirmware8189Warning));
		}
	}
}
