using System.Windows.Controls;

namespace MainApp.Views
{
    /// <summary>
    /// Interaction logic for DeviceItemView.xaml
    /// </summary>
    public partial class DeviceItemView : UserControl
    {
        public DeviceItemView()
        {
            // Builds the XAML tree; StatusContent exists only after this call.
            InitializeComponent();
        }
    }
}
