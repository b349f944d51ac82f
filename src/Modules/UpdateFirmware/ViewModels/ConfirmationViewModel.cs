/*
 * First page of the firmware-update wizard. It asks the profiles document for the chain of updates
 * from the device's current firmware, then exposes the start and final versions and whether any
 * package in the chain is destructive. On activation it relabels Finish as the update button.
 * Pressing that button cancels the default finish and asks for extra confirmation when the chain
 * is destructive. It then navigates to a new progress page, or invokes Cancel if the user
 * declines.
 */
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Modules.UpdateFirmware.ViewModels;
using MainApp.Properties;
using IXDEFEN.Dialogs;
using IXDEFEN.RocketApp;
using IXDEFEN.Wizards;
using System.Linq;

namespace MainApp.Modules.UpdateFirmware.ViewModels
{
    class ConfirmationViewModel : IPage
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ProgressViewModel.Factory _progressViewFactory;
        private readonly WizardViewModel _wizard;

        public ConfirmationViewModel(IEventAggregator eventAggregator,
            ProfilesDocument profilesDocument,
            ProgressViewModel.Factory progressViewFactory,
            WizardViewModel wizard)
        {
            _eventAggregator = eventAggregator;
            _progressViewFactory = progressViewFactory;
            _wizard = wizard;

            // Reads Device from the wizard, so the wizard must have set Device before building
            // this page.
            var firmwarePackages = profilesDocument.GetFirmwareUpdates(_wizard.Device.Profile, _wizard.Device.FirmwareVersion);

            FromVersion = _wizard.Device.FirmwareVersion;
            // Last() throws when there are no updates, so this page needs at least one applicable
            // package. The last package's display version is the target.
            ToVersion = firmwarePackages.Last().DisplayVersion;
            // One destructive package anywhere in the chain is enough to require the sanitize
            // warning.
            IsDestructive = firmwarePackages.Any(f => f.IsDestructive);
        }

        public string Title => string.Format(Resources.UpdateFirmwareConfirmationTitleSingular, _wizard.OriginalDeviceDisplayName, FromVersion, ToVersion);
        public string FromVersion { get; }
        public string ToVersion { get; }
        public bool IsDestructive { get; }

        public void Initialize(IPageContext context)
        {
            // Button setup runs on each activation rather than once here.
            context.Activated += (sender, e) => OnPageActivated(context);            
        }

        public void OnPageActivated(IPageContext context)
        {
            context.Navigator.Elements.Finish.Text = Resources.UpdateFirmwareButton;
            context.Navigator.Elements.Finish.Invoking += (sender, e) =>
            {
                // Cancelling Invoking stops the navigator's own finish handling. This handler does
                // the navigation itself.
                e.Cancel = true;

                if (IsDestructive)
                {
                    var message = string.Format(Resources.UpdateAndSanitizeConfirmationContentSingularFormat, ToVersion);
                    var secondaryText = string.Format(Resources.SanitizeConfirmationContentSingularFormat, _wizard.OriginalDeviceDisplayName);
                    var button = Resources.UpdateAndSanitizeButton;
                    // Declining the warning invokes Cancel instead of returning to the page, and
                    // the progress page is never created.
                    if (!TaskDialog.Confirm(message, secondaryText, button, IXDEFEN.RocketUI.StatusType.Warning))
                    {
                        context.Navigator.Elements.Cancel.Invoke();
                        return;
                    }
                }

                // A new progress page is created per press, and its Initialize starts the
                // installation.
                context.Navigator.NavigateTo(_progressViewFactory.CreateViewModel(_wizard));
            };
        }
    }
}
