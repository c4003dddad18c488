using System.Windows;
using ScrumBoard.ViewModel;

namespace ScrumBoard.View
{
    /// <summary>
    /// Interaction logic for TaskEditor.xaml
    /// </summary>
    public partial class TaskEditor : Window
    {
        /// <summary>
        /// This task item data binds with this control.
        /// </summary>
        private readonly TaskItem _task;

        /// <summary>
        /// Creates the window
        /// </summary>
        /// <param name="task">Task item to data bind</param>
        internal TaskEditor(TaskItem task)
        {
            // DataContext is set before InitializeComponent so bindings resolve on creation.
            this.DataContext = _task = task;
            InitializeComponent();
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            switch (_task.ExpectedAction)
            {
                case TaskItem.TaskAction.Create:
                    this.Title = "Create New Task";
                    this.taskTitle.IsReadOnly = false;
                    this.taskTitle.Focus();
                    this.originalEstimate.IsEnabled = _task.HasOriginalHours;
                    this.spentTime.IsEnabled = false;
                    this.completedWork.IsEnabled = false;
                    break;

                case TaskItem.TaskAction.Progress:
                    this.Title = "Set Progress of Task " + _task.Id.ToString();
                    break;

                case TaskItem.TaskAction.Transition:
                    this.Title = "Change State of Task " + _task.Id.ToString();
                    if (_task.IsAboutToClose)
                    {
                        this.Title = "Close Task " + _task.Id.ToString();
                        // Closing books all remaining work as spent. With 3 h completed and 5 h
                        // remaining, the spent field shows 5, completed becomes 8 and remaining
                        // becomes 0. The remaining field is locked.
                        _task.RemainingWorkPreview = 0;
                        this.spentTime.Text = _task.RemainingWork.ToString();
                        if (_task.HasCompletedHours)
                        {
                            _task.CompletedWorkPreview = _task.CompletedWork + _task.RemainingWork;
                        }
                        this.remainingWork.IsEnabled = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles the TextChanged event of the RemainingWorkTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void OriginalEstimateTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var textBox = sender as System.Windows.Controls.TextBox;

            float hour;
            // Text changes raised before the window is loaded are ignored. Unparsable input leaves
            // the previews as they are.
            if (this.IsLoaded && float.TryParse(textBox.Text, out hour))
            {
                _task.OriginalEstimatePreview = hour;
                // A new estimate resets remaining work to the same value.
                _task.RemainingWorkPreview = hour;
            }
        }

        /// <summary>
        /// Handles the TextChanged event of the SpentTimeTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void SpentTimeTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var textBox = sender as System.Windows.Controls.TextBox;

            float hour;
            if (this.IsLoaded && float.TryParse(textBox.Text, out hour))
            {
                // Subtracts from the saved remaining work, not from the preview, so retyping does
                // not accumulate. The result is clamped at 0: 4 h remaining with 6 h spent gives
                // 0.
                var newRemainingWork = _task.RemainingWork - hour;
                if (!_task.IsAboutToClose)
                {
                    _task.RemainingWorkPreview = newRemainingWork > 0 ? newRemainingWork : 0;
                }
                if (_task.HasCompletedHours)
                {
                    // Completed is always the saved completed work plus the hours typed, never the
                    // previous preview plus those hours.
                    _task.CompletedWorkPreview = _task.CompletedWork + hour;
                }
            }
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
            // Any close other than Save, such as cancel or the window's close box, discards the
            // preview changes.
            if (this.DialogResult != true)
            {
                _task.ResetChanges();
            }
            base.OnClosed(e);
        }
    }
}
