/*
 * Error page of the firmware-update wizard that shows the exception's message under a title built
 * from the device's original name. When it is built as retryable, Finish becomes Retry and goes to
 * a new progress page with backward navigation. Otherwise Finish is hidden and Cancel is
 * relabelled Close.
 */
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Properties;
using IXDEFEN.Dialogs;
using IXDEFEN.Wizards;
using System;

namespace MainApp.Modules.UpdateFirmware.ViewModels
{
    class ErrorViewModel : Screen, IPage
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ProgressViewModel.Factory _progressViewFactory;
        private readonly WizardViewModel _wizard;
        private readonly Exception _exception;
        /// <summary>
        /// ProgressViewModel's failure path passes false here, so that path gets Close rather than
        /// Retry.
        /// </summary>
        private readonly bool _retryable;

        public ErrorViewModel(IEventAggregator eventAggregator,
            ProgressViewModel.Factory progressViewFactory,
            WizardViewModel wizard,
            Exception exception,
            bool retryable)
        {
            _eventAggregator = eventAggregator;
            _progressViewFactory = progressViewFactory;
            _wizard = wizard;
            _exception = exception;
            _retryable = retryable;
        }

        public string Title => string.Format(Resources.UpdateFirmwareErrorTitleSingular, _wizard.OriginalDeviceDisplayName);
        /// <summary>
        /// Reads the exception's Message on each access with no fallback text.
        /// </summary>
        public string Message => _exception.Message;

        public void Initialize(IPageContext context)
        {
            context.Activated += (sender, e) => OnPageActivated(context);
        }

        private void OnPageActivated(IPageContext context)
        {
            if (_retryable)
            {
                context.Navigator.Elements.Finish.Text = DialogButtons.Retry().Text;
                // Each retry builds a fresh ProgressViewModel, whose Initialize starts the
                // installation again from the device's current firmware version.
                context.Navigator.Elements.Finish.Invoked += (sender, e) => context.Navigator.NavigateTo(_progressViewFactory.CreateViewModel(_wizard), NavigateOptions.Backward);
            }
            else
            {
                // With Finish hidden, the relabelled Cancel button is the page's remaining action.
                context.Navigator.Elements.Finish.State = NavigationElementState.Hidden;
                context.Navigator.Elements.Cancel.Text = DialogButtons.Close().Text;
            }
        }
    }
}
