/*
 * Code-behind for the options window; its constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using IXDEFEN.RocketUI.Windows;

namespace MainApp.Views
{
    /// <summary>
    /// Interaction logic for OptionsWindowView.xaml
    /// </summary>
    public partial class OptionsWindowView : CustomWindow
    {
        public OptionsWindowView()
        {
            InitializeComponent();
        }
    }
}
