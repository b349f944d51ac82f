using System;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using MainApp.ViewModels;

namespace MainApp.Views
{
    /// <summary>
    /// Interaction logic for WavesView.xaml
    /// </summary>
    public partial class WavesView : UserControl
    {
        private WavesViewModel _viewModel;

        public WavesView()
        {
            IoC.Get<IEventAggregator>().SubscribeOnPublishedThread(this);
            InitializeComponent();

            DataContextChanged += WavesView_DataContextChanged;
        }

        private void WavesView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the DataContext is not a WavesViewModel; a null DataContext leaves
            // the view on its last state.
            if (_viewModel != null)
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            _viewModel = (WavesViewModel)DataContext;
            if (_viewModel == null)
                return;
            // Each DataContext change moves the handler from the previous view model to this one.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            ChangeElementStateAsync(_viewModel.State);
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(WavesViewModel.State))
            {
                var vm = (WavesViewModel)sender;
                ChangeElementStateAsync(vm.State);
            }
        }

        private void ChangeElementStateAsync(WavesState newState)
        {
            var stateName = newState.ToString();
            // Queued on the dispatcher so the state change runs on the UI thread whichever thread
            // raised PropertyChanged.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // The state name is the enum member's name, so each WavesState member needs a
                // VisualState of the same name in AppState.
                VisualStateManager.GoToElementState(waves, stateName, true);
            }));
        }
    }
}
