/*
 * Backs a details screen for the currently selected devices. Replacing the selection moves
 * DisplayName listeners to the new devices and recomputes the title and detail text, the icon
 * stack, the action button captions and whether a firmware update is offered. A selection of
 * exactly one device shows that device's name, its firmware line and its firmware-update check.
 * Empty or larger selections show counts instead. Event-aggregator messages about volumes, drive
 * letters, firmware updates and started actions trigger detail refreshes, and a firmware update
 * also rechecks update availability.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Messages;
using MainApp.Models;
using MainApp.Properties;
using Actions;

namespace MainApp.ViewModels
{
    internal class DeviceDetailsViewModel
        : Screen
        , IHandle<VolumeDetailsChangedMessage>
        , IHandle<DriveLetterChangedMessage>
        , IHandle<FirmwareUpdatedMessage>
        , IHandle<ActionStartedMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ITelemetryTransmitter _telemetry;
        private readonly IActionsQueue _actionsQueue;
        private readonly ProfilesDocument _profilesDocument;

        /// <summary>
        /// Backing fields for the bindable properties below; each is written through Set so
        /// bindings get change notifications.
        /// </summary>
        private bool _anyUnmountableMacDisks;
        private IEnumerable<DeviceItemViewModel> _devicesViewModels;
        private IEnumerable<DeviceModel> _devices;
        private Modules.ImageStackControl.ViewModels.ImageStackViewModel _images;
        private string _title;
        private string _detailText;
        private string _checkHealthButtonTitle;
        private string _checkHealthButtonDetails;
        private string _sanitizeButtonTitle;
        private string _sanitizeButtonDetails;
        private string _updateFirmwareButtonTitle;
        private string _updateFirmwareButtonDetails;
        private string _ejectButtonTitle;
        private string _ejectButtonDetails;
        private bool _isFirmwareUpdateAvailable;

        /// <summary>
        /// The dependencies are stored before DevicesViewModels is assigned, because that setter's
        /// chain calls UpdateFirmwareUpdate, which reads _profilesDocument.
        /// </summary>
        public DeviceDetailsViewModel(
            IEventAggregator eventAggregator,
            ITelemetryTransmitter telemetry,
            IActionsQueue actionsQueue,
            ProfilesDocument profilesDocument,
            IEnumerable<DeviceItemViewModel> devicesViewModels)
        {
            _eventAggregator = eventAggregator;
            _telemetry = telemetry;
            _actionsQueue = actionsQueue;
            _profilesDocument = profilesDocument;
            DevicesViewModels = devicesViewModels;
            UpdateFirmwareUpdate();

            // Subscribing last means messages are handled only once the selection state exists;
            // the aggregator then calls the handlers on the UI thread.
            eventAggregator.SubscribeOnUIThread(this);
        }

        protected override async Task OnInitializedAsync(CancellationToken cancellationToken)
        {
            await base.OnInitializedAsync(cancellationToken);
        }

        /// <summary>
        /// A firmware change alters both the firmware line in DetailText and whether a further
        /// update is listed for the new version.
        /// </summary>
        public Task HandleAsync(FirmwareUpdatedMessage message, CancellationToken cancellationToken)
        {
            UpdateDetails();
            UpdateFirmwareUpdate();

            return Task.CompletedTask;
        }

        public Task HandleAsync(ActionStartedMessage message, CancellationToken cancellationToken)
        {
            // Passes UpdateDetails to the started action's promise through WhenFinished, so the
            // refresh happens after the action rather than at its start; the handler returns at
            // once.
            message.RunningAction.Promise.WhenFinished(UpdateDetails);

            return Task.CompletedTask;
        }

        public async Task HandleAsync(VolumeDetailsChangedMessage message, CancellationToken cancellationToken)
        {
            // The refresh runs as a thread-pool task, and the handler completes when that task
            // does.
            await Task.Run(() =>
            {
                UpdateDetails();
            });
        }

        public async Task HandleAsync(DriveLetterChangedMessage message, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                UpdateDetails();
            });
        }

        public bool AnyUnmountableMacDisks
        {
            get { return _anyUnmountableMacDisks; }
            private set { Set(ref _anyUnmountableMacDisks, value); }
        }

        /// <summary>
        /// Runs only when the selection array actually changes and refreshes every derived property
        /// in one pass.
        /// </summary>
        private void OnDevicesViewModelsChanged()
        {
            foreach (DeviceItemViewModel item in DevicesViewModels)
            {
                // Removing before adding keeps a device that appears again from getting a second
                // handler.
                item.Device.PropertyChanged -= DeviceModel_PropertyChanged;
                item.Device.PropertyChanged += DeviceModel_PropertyChanged;
            }

            AnyUnmountableMacDisks = DevicesViewModels.Any(d => d.Device.IsUnmountableMacDisk);
            UpdateDetails();
            UpdateImages();
            UpdateButtonTitles();
            UpdateFirmwareUpdate();
        }

        private void UpdateFirmwareUpdate()
        {
            // The update check needs a single profile and firmware version, so any other count,
            // including zero, reports no update without querying the profiles.
            if (DevicesViewModels.Count() == 1)
            {
                var device = DevicesViewModels.First().Device;
                IsFirmwareUpdateAvailable = _profilesDocument.GetFirmwareUpdates(device.Profile, device.FirmwareVersion).Any();
            }
            else
            {
                IsFirmwareUpdateAvailable = false;
            }
        }

        /// <summary>
        /// Only DisplayName is watched because the single-device Title is that name.
        /// </summary>
        private void DeviceModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DeviceModel.DisplayName))
            {
                UpdateDetails();
            }
        }

        public IEnumerable<DeviceItemViewModel> DevicesViewModels
        {
            get { return _devicesViewModels; }
            internal set
            {
                // The devices of the previous selection stop refreshing this screen.
                foreach (DeviceItemViewModel item in _devicesViewModels ?? new DeviceItemViewModel[0])
                    item.Device.PropertyChanged -= DeviceModel_PropertyChanged;
                // ToArray snapshots the caller's sequence, so the repeated Count and First calls
                // elsewhere enumerate a fixed array; a null value throws here.
                if (Set(ref _devicesViewModels, value.ToArray()))
                {
                    // Devices is refreshed before the notifications so that handlers reacting to
                    // them see the matching device list.
                    Devices = _devicesViewModels.Select(vm => vm.Device).ToArray();
                    // IsSingleDeviceAndReadOnly has no backing field, so its notification is
                    // raised here whenever the selection changes.
                    NotifyOfPropertyChange(nameof(IsSingleDeviceAndReadOnly));
                    OnDevicesViewModelsChanged();
                }
            }
        }

        public System.Collections.IEnumerable Devices
        {
            get
            {
                return _devices;
            }
            private set
            {
                // Accepts any non-generic sequence, casts each item to DeviceModel and copies it;
                // a null value stays null.
                Set(ref _devices, value?.Cast<DeviceModel>().ToArray());
            }
        }

        public Modules.ImageStackControl.ViewModels.ImageStackViewModel Images
        {
            get { return _images; }
            private set { Set(ref _images, value); }
        }

        private void UpdateImages()
        {
            // A new stack is built from the selected items' icons in selection order, replacing
            // the previous one.
            Images = new Modules.ImageStackControl.ViewModels.ImageStackViewModel(DevicesViewModels.Select(device => device.Icon).ToList());
        }

        public string Title
        {
            get { return _title; }
            private set { Set(ref _title, value); }
        }

        public string DetailText
        {
            get { return _detailText; }
            private set { Set(ref _detailText, value); }
        }

        private void UpdateDetails()
        {
            // With one device, Title is its DisplayName and DetailText is the item's own
            // DetailText plus the formatted firmware line, joined by "\n".
            if (DevicesViewModels.Count() == 1)
            {
                Title = DevicesViewModels.First().Device.DisplayName;
                DetailText = string.Join("\n", DevicesViewModels.First().DetailText, string.Format(Resources.FirmwareFormat, DevicesViewModels.First().Device.FirmwareVersion));
            }
            else
            {
                // For three selected devices, the count 3 goes into SelectedDeviceCountFormat;
                // zero devices also take this branch, and DetailText is cleared.
                Title = string.Format(Resources.SelectedDeviceCountFormat, DevicesViewModels.Count());
                DetailText = null;
            }
        }

        public string CheckHealthButtonTitle
        {
            get { return _checkHealthButtonTitle; }
            private set { Set(ref _checkHealthButtonTitle, value); }
        }
        public string CheckHealthButtonDetails
        {
            get { return _checkHealthButtonDetails; }
            private set { Set(ref _checkHealthButtonDetails, value); }
        }
        public string SanitizeButtonTitle
        {
            get { return _sanitizeButtonTitle; }
            private set { Set(ref _sanitizeButtonTitle, value); }
        }
        public string SanitizeButtonDetails
        {
            get { return _sanitizeButtonDetails; }
            private set { Set(ref _sanitizeButtonDetails, value); }
        }
        public string UpdateFirmwareButtonTitle
        {
            get { return _updateFirmwareButtonTitle; }
            private set { Set(ref _updateFirmwareButtonTitle, value); }
        }
        public string UpdateFirmwareButtonDetails
        {
            get { return _updateFirmwareButtonDetails; }
            private set { Set(ref _updateFirmwareButtonDetails, value); }
        }
        public string EjectButtonTitle
        {
            get { return _ejectButtonTitle; }
            private set { Set(ref _ejectButtonTitle, value); }
        }
        public string EjectButtonDetails
        {
            get { return _ejectButtonDetails; }
            private set { Set(ref _ejectButtonDetails, value); }
        }

        private void UpdateButtonTitles()
        {
            // Each caption uses the singular text for exactly one device and the plural format
            // with the count otherwise; for two devices, 2 is formatted into the plural title.
            CheckHealthButtonTitle = DevicesViewModels.Count() == 1 ? Resources.CheckHealthButtonTitleSingular : string.Format(Resources.CheckHealthButtonTitlePluralFormat, DevicesViewModels.Count());
            CheckHealthButtonDetails = DevicesViewModels.Count() == 1 ? Resources.CheckHealthButtonDetailSingular : Resources.CheckHealthButtonDetailPlural;
            SanitizeButtonTitle = DevicesViewModels.Count() == 1 ? Resources.SanitizeButtonTitleSingular : string.Format(Resources.SanitizeButtonTitlePluralFormat, DevicesViewModels.Count());
            SanitizeButtonDetails = DevicesViewModels.Count() == 1 ? Resources.SanitizeButtonDetailSingular : Resources.SanitizeButtonDetailPlural;
            UpdateFirmwareButtonTitle = DevicesViewModels.Count() == 1 ? Resources.UpdateFirmwareButtonTitleSingular : string.Format(Resources.UpdateFirmwareButtonTitlePluralFormat, DevicesViewModels.Count());
            UpdateFirmwareButtonDetails = DevicesViewModels.Count() == 1 ? Resources.UpdateFirmwareButtonDetailSingular : Resources.UpdateFirmwareButtonDetailPlural;
            EjectButtonTitle = DevicesViewModels.Count() == 1 ? Resources.EjectButtonTitleSingular : string.Format(Resources.EjectButtonTitlePluralFormat, DevicesViewModels.Count());
        }

        public bool IsSingleDeviceAndReadOnly
        {
            get
            {
                // Read-only state is checked only for a single selected device; any other count
                // yields false.
                return DevicesViewModels.Count() == 1
                    && DevicesViewModels.First().Device.Disk.IsCurrentlyReadOnly;
            }
        }

        public bool IsFirmwareUpdateAvailable
        {
            get { return _isFirmwareUpdateAvailable; }
            private set { Set(ref _isFirmwareUpdateAvailable, value); }
        }

        public void LearnAboutMacDrive()
        {
            // The telemetry event is started without being awaited, so opening the link does not
            // wait for it.
            _telemetry.SendEventAsync("Learn about MacDrive");
            Process.Start("https://www.macdrive.example");
        }
    }
}
