/*
 * Keeps at most the first three images, tags each with its original position, then reverses them,
 * so A, B, C, D becomes C(2), B(1), A(0).
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Caliburn.Micro;

namespace MainApp.Modules.ImageStackControl.ViewModels
{
    internal class ImageStackViewModel : Screen
    {
        public ImageStackViewModel(IEnumerable<ImageSource> images)
        {
            ImageItems = images
                .Take(3)
                .Select((image, index) => new ImageStackItemViewModel(image, index))
                .Reverse().ToList();
        }

        public IEnumerable<ImageStackItemViewModel> ImageItems { get; }
    }
}
