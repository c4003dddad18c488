/*
 * Code-behind for a window with no logic of its own; the constructor only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ScrumBoard.View
{
    /// <summary>
    /// Interaction logic for WaitWindow.xaml
    /// </summary>
    public partial class WaitWindow : Window
    {
        public WaitWindow()
        {
            this.InitializeComponent();
        }
    }
}
