/*
 * Final page of the firmware-update wizard, titled and described with the device name recorded
 * when the wizard was created. It hides Finish and relabels Cancel as Close.
 */
using Caliburn.Micro;
using MainApp.Properties;
using IXDEFEN.Dialogs;
using IXDEFEN.Wizards;

namespace MainApp.Modules.UpdateFirmware.ViewModels
{
    class SuccessViewModel : Screen, IPage
    {
        private readonly WizardViewModel _wizard;

        public SuccessViewModel(WizardViewModel wizard)
        {
            _wizard = wizard;
        }

        /// <summary>
        /// Uses the original name rather than Device, whose reference may have been replaced during
        /// the update.
        /// </summary>
        public string Title => string.Format(Resources.UpdateFirmwareSuccessTitleSingular, _wizard.OriginalDeviceDisplayName);
        public string Message => string.Format(Resources.UpdateFirmwareSuccessDetailSingular, _wizard.OriginalDeviceDisplayName);

        public void Initialize(IPageContext context)
        {
            context.Navigator.Elements.Finish.State = NavigationElementState.Hidden;
            context.Navigator.Elements.Cancel.Text = DialogButtons.Close().Text;
        }
    }
}
