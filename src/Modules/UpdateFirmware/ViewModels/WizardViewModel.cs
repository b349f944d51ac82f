/*
 * Holds the state of one firmware-update wizard: the target device model, its display name
 * captured at creation, and a window view model whose first page is the confirmation page. Pages
 * receive this object and read Device from it. The progress page calls UpdateDeviceReference after
 * each package, so Device follows the disk number to a newer model from the device service. The
 * nested Factory supplies the shared services, so a wizard is created from a device alone.
 */
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Models;
using MainApp.Properties;
using MainApp.Services;
using IXDEFEN.RocketApp;
using IXDEFEN.Wizards;
using IXDEFEN.Wizards.ViewModels;
using System.Linq;
using static MainApp.Modules.UpdateFirmware.ViewModels.ProgressViewModel;

namespace MainApp.Modules.UpdateFirmware.ViewModels
{
    class WizardViewModel
    {
        private readonly DeviceModelService _deviceModelService;

        public WizardViewModel(IEventAggregator eventAggregator,
            DeviceModelService deviceModelService,
            ProfilesDocument profilesDocument,
            ProgressViewModel.Factory progressViewFactory,
            DeviceModel device)
        {
            _deviceModelService = deviceModelService;

            Device = device;
            // Captured once, so page titles keep the name shown before the update even after
            // Device is replaced.
            OriginalDeviceDisplayName = device.DisplayName;

            // The confirmation page reads Device in its constructor, so Device must be assigned
            // before this line.
            var confirmationViewModel = new ConfirmationViewModel(eventAggregator, profilesDocument, progressViewFactory, this);

            WindowViewModel = new WizardWindowViewModel();
            WindowViewModel.Pages.Add(confirmationViewModel);
        }

        public WizardWindowViewModel WindowViewModel { get; }
        public DeviceModel Device { get; private set; }
        public string OriginalDeviceDisplayName { get; }

        /// <summary>
        /// Matches on disk number and takes the first hit. When no device has that number the old
        /// reference is kept, so Device never becomes null here.
        /// </summary>
        internal void UpdateDeviceReference()
        {
            var device = _deviceModelService.Devices
                .Where(d => d.DiskNumber == Device.DiskNumber)
                .FirstOrDefault();

            Device = device ?? Device;
        }

        [PerRequest]
        public class Factory
        {
            private readonly IEventAggregator _eventAggregator;
            private readonly DeviceModelService _deviceModelService;
            private readonly ProfilesDocument _profilesDocument;
            private readonly ProgressViewModel.Factory _progressViewFactory;

            public Factory(IEventAggregator eventAggregator,
                DeviceModelService deviceModelService,
                ProfilesDocument profilesDocument,
                ProgressViewModel.Factory progressViewFactory)
            {
                _eventAggregator = eventAggregator;
                _deviceModelService = deviceModelService;
                _profilesDocument = profilesDocument;
                _progressViewFactory = progressViewFactory;
            }

            /// <summary>
            /// Each call builds a new wizard with its own window view model and confirmation page.
            /// </summary>
            public WizardViewModel CreateViewModel(DeviceModel device)
            {
                return new WizardViewModel(
                    _eventAggregator,
                    _deviceModelService,
                    _profilesDocument,
                    _progressViewFactory,
                    device);
            }
        }
    }
}
