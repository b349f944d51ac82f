/*
 * Code-behind for an image stack item view; the constructor only loads the component tree defined
 * in markup.
 */
using System.Windows.Controls;

namespace MainApp.Modules.ImageStackControl.Views
{
    /// <summary>
    /// Interaction logic for ImageStackItemView.xaml
    /// </summary>
    public partial class ImageStackItemView : UserControl
    {
        public ImageStackItemView ()
        {
            InitializeComponent();
        }
    }
}
