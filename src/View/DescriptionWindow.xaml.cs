/*
 * Shows a window whose XAML bindings read from the task container passed to its constructor.
 */
using System.Windows;
using System.Windows.Controls;
using ScrumBoard.ViewModel;

namespace ScrumBoard.View
{
    /// <summary>
    /// Interaction logic for DescriptionWindow.xaml
    /// </summary>
    public partial class DescriptionWindow
    {
        internal DescriptionWindow(TaskContainer taskContainer)
        {
            // Set before InitializeComponent, so bindings resolve against the task container as
            // soon as the XAML loads.
            DataContext = taskContainer;
            InitializeComponent();
        }
    }
}
