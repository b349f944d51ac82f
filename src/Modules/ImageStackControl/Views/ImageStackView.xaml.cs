using System.Windows.Controls;

namespace MainApp.Modules.ImageStackControl.Views
{
    /// <summary>
    /// Interaction logic for ImageStackView.xaml
    /// </summary>
    public partial class ImageStackView : UserControl
    {
        public ImageStackView ()
        {
            InitializeComponent();
        }
    }
}
