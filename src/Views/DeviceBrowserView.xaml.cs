/*
 * The view re-subscribes to PropertyChanged each time its DataContext changes. The user's
 * selection in DevicesViewModels is copied into the model as an array. When the model's
 * SelectedDevicesViewModels changes, the list's selected items are rebuilt from that array.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using MainApp.ViewModels;

namespace MainApp.Views
{
	/// <summary>
	/// Interaction logic for DeviceBrowserView.xaml. The list's selection and the model's
	/// SelectedDevicesViewModels are kept in step both ways.
	/// </summary>
	public partial class DeviceBrowserView : UserControl
	{
		private bool _isUpdatingSelection;

		public DeviceBrowserView()
		{
			InitializeComponent();

			DataContextChanged += (sender, e) =>
			{
				if (e.OldValue is INotifyPropertyChanged oldModel)
					oldModel.PropertyChanged -= Model_PropertyChanged;
				if (e.NewValue is INotifyPropertyChanged newModel)
					newModel.PropertyChanged += Model_PropertyChanged;
			};
		}

		private DeviceBrowserViewModel Model => (DeviceBrowserViewModel)DataContext;

		private void DevicesViewModels_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!_isUpdatingSelection)
				Model.SelectedDevicesViewModels = DevicesViewModels.SelectedItems.Cast<DeviceItemViewModel>().ToArray();
		}

		private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(DeviceBrowserViewModel.SelectedDevicesViewModels))
				return;

			// Without this flag, each Clear and Add below would raise SelectionChanged. That would
			// overwrite the model's array with a partial selection in the middle of the rebuild.
			_isUpdatingSelection = true;
			DevicesViewModels.SelectedItems.Clear();
			foreach (var item in Model.SelectedDevicesViewModels)
				DevicesViewModels.SelectedItems.Add(item);
			_isUpdatingSelection = false;
		}
	}
}
