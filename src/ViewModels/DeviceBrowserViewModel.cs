/*
 * Keeps a list of device rows in step with device arrival and removal messages, tracks which rows
 * are selected, and shows either a details screen for the selection or a placeholder when nothing
 * is selected. Arrivals and removals are moved to the UI thread, where rows are added, replaced or
 * removed, and the selection, details screen and select-all label are refreshed after each change.
 * Every selection change goes through SelectedDevicesViewModels, whose setter derives
 * SelectedDevices and runs the same refreshes, so the menu texts and details follow the rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Actions;
using Caliburn.Micro;
using MainApp.Messages;
using MainApp.Models;
using MainApp.Properties;
using MainApp.Services;

namespace MainApp.ViewModels
{
	internal class DeviceBrowserViewModel : Conductor<Screen>.Collection.OneActive,
		IHandle<DeviceArrivedMessage>,
		IHandle<DeviceRemovedMessage>,
		IHandle<SelectAllMessage>
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly ITelemetryTransmitter _telemetry;
		private readonly DiskHealthService _diskHealthService;
		private readonly Library.ProfilesDocument _profilesDocument;
		private readonly DeviceModelService _devicesService;
		private readonly IActionsQueue _actionsQueue;
		/// <summary>
		/// Holds the array built by the SelectedDevicesViewModels setter; it is null only until a
		/// selection is first assigned.
		/// </summary>
		private IEnumerable<DeviceItemViewModel> _selectedDevicesViewModels;
		private IEnumerable<DeviceModel> _selectedDevices;

		/// <summary>
		/// Rows for the listed devices; they are added and removed only inside OnUIThread
		/// callbacks.
		/// </summary>
		public BindableCollection<DeviceItemViewModel> DevicesViewModels { get; } =
			new BindableCollection<DeviceItemViewModel>();

		private string _selectAllButtonText = Resources.SelectAllButton;

		public DeviceBrowserViewModel(IEventAggregator eventAggregator, ITelemetryTransmitter telemetry,
			DiskHealthService diskHealthService, Library.ProfilesDocument profilesDocument,
			DeviceModelService devicesService, IActionsQueue actionsQueue)
		{
			_eventAggregator = eventAggregator;
			_telemetry = telemetry;
			_diskHealthService = diskHealthService;
			_profilesDocument = profilesDocument;
			_devicesService = devicesService;
			_actionsQueue = actionsQueue;
			// Handlers run on whichever thread publishes, so the arrival and removal handlers move
			// their work to the UI thread themselves.
			eventAggregator.SubscribeOnPublishedThread(this);
		}

		protected override async Task OnInitializedAsync(CancellationToken cancellationToken)
		{
			await base.OnInitializedAsync(cancellationToken);
			// Runs on a worker thread and is not awaited; each device is still added on the UI
			// thread through OnDeviceArrived.
			PopulateAsync();
			UpdateDetails();
		}

		private void PopulateAsync()
		{
			Task.Run(() =>
			{
				foreach (var device in _devicesService.Devices)
				{
					OnDeviceArrived(device);
				}
			});
		}

		public IEnumerable SelectedDevicesViewModels
		{
			get => _selectedDevicesViewModels;
			set
			{
				// A null value is stored as an empty array, so once assigned the selection is
				// never null; the derived selection and refreshes run only when Set reports a
				// change.
				if (Set(ref _selectedDevicesViewModels, value?.Cast<DeviceItemViewModel>().ToArray() ?? new DeviceItemViewModel[0], nameof(SelectedDevicesViewModels)))
				{
					SelectedDevices = _selectedDevicesViewModels.Select(vm => vm.Device).ToArray();
					UpdateDetails();
					UpdateSelectAll();
				}
			}
		}

		public IEnumerable SelectedDevices
		{
			get => _selectedDevices;
			private set
			{
				// Only the selection setter above assigns this, so the three menu texts are
				// re-raised whenever the selection changes.
				if (Set(ref _selectedDevices, value?.Cast<DeviceModel>().ToArray(), nameof(SelectedDevices)))
				{
					NotifyOfPropertyChange(nameof(CheckHealthMenuTextForSelection));
					NotifyOfPropertyChange(nameof(SanitizeMenuTextForSelection));
					NotifyOfPropertyChange(nameof(EjectMenuTextForSelection));
				}
			}
		}

		public Task HandleAsync(DeviceArrivedMessage message, CancellationToken cancellationToken)
		{
			OnDeviceArrived(message.Device);
			return Task.CompletedTask;
		}

		public Task HandleAsync(DeviceRemovedMessage message, CancellationToken cancellationToken)
		{
			OnDeviceRemoved(message.Device);
			return Task.CompletedTask;
		}

		/// <summary>
		/// An arrival whose disk device number matches an existing row replaces that row. The old
		/// row's selection is kept, and the old row is passed to the new one so the running action
		/// carries over.
		/// </summary>
		private void OnDeviceArrived(DeviceModel device)
		{
			OnUIThread(() =>
			{
				var toReplace = DevicesViewModels.FirstOrDefault(vm => vm.Device.Disk.DeviceNumber.Equals(device.Disk.DeviceNumber));
				bool wasSelected = false;
				if (toReplace != null)
				{
					wasSelected = SelectedDevicesViewModels?.Cast<DeviceItemViewModel>().Contains(toReplace) ?? false;
					DevicesViewModels.Remove(toReplace);
					// The old row leaves the selection before the new row is built, so
					// AddToSelection below appends the new row only when the old one had been
					// selected.
					RemoveFromSelection(toReplace);
				}

				var viewModel = new DeviceItemViewModel(_eventAggregator, _diskHealthService, this, device, toReplace);
				DevicesViewModels.Add(viewModel);
				if (wasSelected)
					AddToSelection(viewModel);

				UpdateSelectAll();
				UpdateDetails();
			});
		}

		/// <summary>
		/// Except drops the item and any duplicates before Concat appends it, so the item appears
		/// once, at the end; a null selection starts from empty.
		/// </summary>
		private void AddToSelection(DeviceItemViewModel item)
		{
			SelectedDevicesViewModels = (SelectedDevicesViewModels ?? new DeviceItemViewModel[0])
				.Cast<DeviceItemViewModel>()
				.Except(new[] { item })
				.Concat(new[] { item })
				.ToArray();
		}

		private void RemoveFromSelection(DeviceItemViewModel item)
		{
			SelectedDevicesViewModels = (SelectedDevicesViewModels ?? new DeviceItemViewModel[0])
				.Cast<DeviceItemViewModel>()
				.Except(new[] { item })
				.ToArray();
		}

		/// <summary>
		/// Removal matches by DeviceModel equality rather than by device number. A row whose action
		/// is still running stays listed until that action's promise finishes.
		/// </summary>
		private void OnDeviceRemoved(DeviceModel device)
		{
			OnUIThread(() =>
			{
				var toRemove = DevicesViewModels.Where(vm => vm.Device.Equals(device)).FirstOrDefault();
				if (toRemove != null)
				{
					if (toRemove.RunningAction != null)
					{
						toRemove.RunningAction.Promise.WhenFinished(() =>
						{
							DevicesViewModels.Remove(toRemove);
							RemoveFromSelection(toRemove);
							UpdateDetails();
							UpdateSelectAll();
						});
					}
					else
					{
						DevicesViewModels.Remove(toRemove);
						RemoveFromSelection(toRemove);
						UpdateDetails();
						UpdateSelectAll();
					}
				}
			});
		}

		/// <summary>
		/// Toggles the selection: when every row is selected it is cleared, otherwise all rows are
		/// selected, copied into a new array by the setter.
		/// </summary>
		public Task HandleAsync(SelectAllMessage message, CancellationToken cancellationToken)
		{
			if (AreAllSelected)
				SelectedDevicesViewModels = new DeviceItemViewModel[0];
			else
				SelectedDevicesViewModels = DevicesViewModels;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Reuses the active screen when it already matches the selection state, giving a details
		/// screen the new rows; otherwise it activates a new screen. Example: going from one
		/// selected row to none while details are shown switches to the no-selection screen.
		/// </summary>
		private void UpdateDetails()
		{
			OnUIThread(() =>
			{
				var hasSelection = SelectedDevicesViewModels?.Cast<DeviceItemViewModel>().Any() ?? false;
				var showingDetails = ActiveItem is DeviceDetailsViewModel;
				if (ActiveItem != null && hasSelection == showingDetails)
				{
					if (hasSelection)
						((DeviceDetailsViewModel)ActiveItem).DevicesViewModels = SelectedDevicesViewModels.Cast<DeviceItemViewModel>();
					return;
				}

				var viewModel = hasSelection
					? (Screen)new DeviceDetailsViewModel(_eventAggregator, _telemetry, _actionsQueue, _profilesDocument,
						SelectedDevicesViewModels.Cast<DeviceItemViewModel>())
					: new NoDevicesSelectedViewModel();
				ActivateItemAsync(viewModel);
			});
		}

		/// <summary>
		/// Exactly one device gives the singular title; any other count, including 0, fills the
		/// plural format, so 3 selected gives the plural text with 3.
		/// </summary>
		public string CheckHealthMenuTextForSelection =>
			SelectedDevices.Cast<DeviceModel>().Count() == 1
				? Resources.CheckHealthButtonTitleSingular
				: string.Format(Resources.CheckHealthButtonTitlePluralFormat, SelectedDevices.Cast<DeviceModel>().Count());

		public string SanitizeMenuTextForSelection =>
			SelectedDevices.Cast<DeviceModel>().Count() == 1
				? Resources.SanitizeButtonTitleSingular
				: string.Format(Resources.SanitizeButtonTitlePluralFormat, SelectedDevices.Cast<DeviceModel>().Count());

		public string EjectMenuTextForSelection =>
			SelectedDevices.Cast<DeviceModel>().Count() == 1
				? Resources.EjectButtonTitleSingular
				: string.Format(Resources.EjectButtonTitlePluralFormat, SelectedDevices.Cast<DeviceModel>().Count());

		/// <summary>
		/// Compares counts only. With zero rows and an empty, non-null selection this is true, so
		/// the label reads as deselect.
		/// </summary>
		private bool AreAllSelected => _selectedDevicesViewModels != null && _selectedDevicesViewModels.Count() == DevicesViewModels.Count();

		private void UpdateSelectAll()
		{
			SelectAllButtonText = AreAllSelected ? Resources.DeselectAllButton : Resources.SelectAllButton;
		}

		public string SelectAllButtonText
		{
			get => _selectAllButtonText;
			private set => Set(ref _selectAllButtonText, value, nameof(SelectAllButtonText));
		}
	}
}
