/*
 * Gives an image its place in a stack from its index: each step adds -13 to the angle, -10 to the
 * offset and 0.33 to the mask.
 */
using System.Windows.Media;

namespace MainApp.Modules.ImageStackControl.ViewModels
{
    class ImageStackItemViewModel
    {
        public ImageStackItemViewModel(ImageSource image, int index)
        {
            Image = image;
            // Example: index 2 gives Angle -26, Offset -20 and Mask 0.66.
            Angle = index * -13;
            Offset = index * -10;
            Mask = index * 0.33;
        }

        public ImageSource Image { get; }
        public double Angle { get; }
        public double Offset { get; }
        public double Mask { get; }
    }
}
