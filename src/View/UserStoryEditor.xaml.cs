using System.Windows;
using ScrumBoard.ViewModel;

namespace ScrumBoard.View
{
    /// <summary>
    /// Interaction logic for UserStoryEditor.xaml
    /// </summary>
    public partial class UserStoryEditor : Window
    {
        /// <summary>
        /// This backlog item data binds with this control.
        /// </summary>
        private readonly TaskContainer _task;

        /// <summary>
        /// Creates the window
        /// </summary>
        /// <param name="task">Backlog item to data bind</param>
        internal UserStoryEditor(TaskContainer task)
        {
            this.DataContext = _task = task;
            InitializeComponent();
        }

        /// <summary>
        /// Handles the Click event of the SaveButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void SaveButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Closed"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnClosed(System.EventArgs e)
        {
            if (this.DialogResult != true)
            {
                _task.ResetChanges();
            }
            base.OnClosed(e);
        }
    }
}
