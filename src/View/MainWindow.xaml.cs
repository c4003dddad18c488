#pragma warning disable 1591

namespace ScrumBoard.View {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Controls.Ribbon;
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Controls.Ribbon.RibbonWindow {
        
        /// <summary>
        /// Null until the constructor sets CurrentTaskScaleStateIndex. TaskItemMouseEnter reads its
        /// StickerSize, so a state must be set before the popup can open.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CurrentTaskScaleStateProperty = System.Windows.DependencyProperty.Register("CurrentTaskScaleState", typeof(ScrumBoard.View.TaskScaleState), typeof(ScrumBoard.View.MainWindow), new System.Windows.FrameworkPropertyMetadata(null));

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so
        /// OnReminderEvent reaches the window only through RunInUIThread.
        /// </summary>
        private System.Timers.Timer _reminderTimer;

        /// <summary>
        /// Seconds counted by the reminder timer. ShowEditor sets it back to 0, so opening an
        /// editor restarts the wait.
        /// </summary>
        private int _reminderTimeout;

        private ScrumBoard.View.DragAdorner _dragAdorner;

        private ScrumBoard.View.WaitWindow _waitWindow;

        /// <summary>
        /// The type of the DataContext being dragged, set just before DoDragDrop. The data object
        /// stores the item under this type, so the drag-over and drop handlers fetch it with this
        /// type. It is not cleared when a drag ends.
        /// </summary>
        private System.Type _draggingType;

        private ScrumBoard.View.TaskScaleState[] _taskScaleStates;

        private int _currentTaskScaleStateIndex;

        public ScrumBoard.View.TaskScaleState CurrentTaskScaleState {
            get {
                return ((ScrumBoard.View.TaskScaleState)(this.GetValue(MainWindow.CurrentTaskScaleStateProperty)));
            }
            set {
                this.SetValue(MainWindow.CurrentTaskScaleStateProperty, value);
            }
        }
        
        public int CurrentTaskScaleStateIndex {
            get {
                return this._currentTaskScaleStateIndex;
            }
            // An index outside the table is ignored and leaves the index and state unchanged. The
            // zoom buttons rely on this to stop at both ends.
            set {
                if (((value >= 0) 
                            && (value < System.Linq.Enumerable.Count(this._taskScaleStates)))) {
                    this._currentTaskScaleStateIndex = value;
                    this.CurrentTaskScaleState = this._taskScaleStates[value];
                    // The view model keeps the index as TaskZoomLevel, which the constructor reads
                    // back as the start level.
                    ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
                    mainWindow.TaskZoomLevel = value;
                }
            }
        }
        
        public MainWindow() {
            this._dragAdorner = null;
            // Must run before the Resources lookups below, because the MainWindow view model is a
            // resource declared in the XAML.
            this.InitializeComponent();
            ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
            // The state is stored as an int and cast back to WindowState.
            this.WindowState = ((System.Windows.WindowState)(((int)(mainWindow.WindowState["State"]))));
            this.Width = mainWindow.WindowState["Width"];
            this.Height = mainWindow.WindowState["Height"];
            ScrumBoard.ViewModel.EventLogManager.Instance.WorkItemSaveError += new ScrumBoard.ViewModel.EventLogManager.WorkItemSaveErrorHandler(this.OnWorkItemSaveError);

            // Seven zoom levels, index 0 to 6. Every value rises or stays the same from one level
            // to the next.
            this._taskScaleStates = new TaskScaleState[] {
                        new TaskScaleState(107, 100, 12),
                        new TaskScaleState(118, 110, 13),
                        new TaskScaleState(128, 120, 14),
                        new TaskScaleState(139, 130, 14),
                        new TaskScaleState(150, 140, 15),
                        new TaskScaleState(160, 150, 15),
                        new TaskScaleState(170, 160, 16)};
            System.Linq.Enumerable.First(this._taskScaleStates).CanMin = false;
            System.Linq.Enumerable.Last(this._taskScaleStates).CanMax = false;
            // Must follow the table, because the setter indexes _taskScaleStates. A stored level
            // outside 0 to 6 is ignored.
            this.CurrentTaskScaleStateIndex = mainWindow.TaskZoomLevel;
            ScrumBoard.ViewModel.AsyncExecutor.OperationStartedGlobal += new Action(this.OnLongOperationStarted);
            ScrumBoard.ViewModel.AsyncExecutor.OperationStoppedGlobal += new Action(this.OnLongOperationStopped);
            this.UpdateTitle();
            // In demo mode no timer is made, so _reminderTimer stays null there.
            if (!ScrumBoard.ViewModel.LicenseManager.IsDemoMode) {
                this._reminderTimeout = 0;
                // Ticks every second. OnReminderEvent acts on the 62nd tick, because the counter
                // is compared before it is incremented.
                this._reminderTimer = new System.Timers.Timer(1000);
                this._reminderTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnReminderEvent);
                this._reminderTimer.Start();
            }
        }
        
        private void UpdateTitle()
        {
            System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            this.Title = (("Scrum Board for Team Project v" + version.ToString(2)) 
                        + (" build " + version.Build));
            if (!ScrumBoard.ViewModel.LicenseManager.IsRegistered) {
                this.Title = (this.Title + " - NOT REGISTERED");
            }
        }
        
        private void OnReminderEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            // Runs on the timer thread. The reminder first shows after about 62 seconds. Once the
            // program is registered, the timer is stopped and never restarted.
            if ((this._reminderTimeout++ > 60)) {
                this._reminderTimer.Stop();
                if (!ScrumBoard.ViewModel.LicenseManager.IsRegistered) {
                    // Blocks this timer thread until the modal reminder is closed, so the counter
                    // restarts only after the dialog is gone.
                    this.RunInUIThread(delegate {
                                new RegistrationReminder() {
                                            Owner = this}.ShowDialog();
                                this.UpdateTitle();
                            });
                    this._reminderTimeout = 0;
                    this._reminderTimer.Start();
                }
            }
        }
        
        private void OnWorkItemSaveError()
        {
            System.Windows.MessageBox.Show("Cannot save Work Item. Wrong field value.", "Save Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }
        
        private bool? ShowEditor(ScrumBoard.ViewModel.TaskItem task)
        {
            // A drop opens the editor while DoDragDrop is still running, so the drag image is
            // taken down first. This is why the mouse-move handlers check for null after the drag.
            if ((this._dragAdorner != null)) {
                this._dragAdorner.Remove();
                this._dragAdorner = null;
            }

            this._reminderTimeout = 0;
            TaskEditor newWindow = new TaskEditor(task);
            newWindow.Owner = this;
            // ShowDialog gives null, true or false, and callers act only on true.
            return newWindow.ShowDialog();
        }
        
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            ScrumBoard.ViewModel.UpdateManager updater = new ScrumBoard.ViewModel.UpdateManager();
            updater.CheckForUpdate(false);
        }
        
        /// <summary>
        /// Queues the action on the UI dispatcher and blocks the calling thread, polling every 200
        /// ms, until the action has run to completion. The timer thread uses this.
        /// </summary>
        private void RunInUIThread(System.Action action)
        {
            System.Windows.Threading.DispatcherOperation operation = this.Dispatcher.BeginInvoke(action);
            while ((operation.Status != System.Windows.Threading.DispatcherOperationStatus.Completed)) {
                operation.Wait(System.TimeSpan.FromMilliseconds(200));
            }
        }
        
        private void OnLongOperationStarted()
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            this.IsHitTestVisible = false;
            this._waitWindow = new WaitWindow();
            // The owner keeps the wait window above the main window.
            this._waitWindow.Owner = this;
            this._waitWindow.Show();
        }
        
        private void OnLongOperationStopped()
        {
            // Expects a matching start: it closes the wait window that OnLongOperationStarted
            // opened.
            this._waitWindow.Close();
            this._waitWindow = null;
            System.Windows.Input.Mouse.OverrideCursor = null;
            this.IsHitTestVisible = true;
        }
        
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Drops keys during a long operation, which IsHitTestVisible alone does not stop.
            if (!this.IsHitTestVisible) {
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
        
        private void TaskItemMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.FrameworkElement element = sender as System.Windows.FrameworkElement;
            if (((element != null) 
                        && (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed))) {
                this._dragAdorner = new DragAdorner(this.taskBoardCanvas, element, e.GetPosition(element), false);
                this._dragAdorner.Add();
                // Set before DoDragDrop because the drag-over and drop handlers read it while the
                // drag runs.
                this._draggingType = element.DataContext.GetType();
                ScrumBoard.ViewModel.TaskItem task = element.DataContext as ScrumBoard.ViewModel.TaskItem;
                // Returns only when the drag ends, which includes the closing of any editor opened
                // by the drop.
                System.Windows.DragDrop.DoDragDrop(element, task, System.Windows.DragDropEffects.Move);
                if ((this._dragAdorner != null)) {
                    this._dragAdorner.Remove();
                    this._dragAdorner = null;
                }
            }
        }
        
        private void SetProgressButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ScrumBoard.ViewModel.TaskItem task = ((ScrumBoard.ViewModel.TaskItem)(((System.Windows.FrameworkElement)(sender)).DataContext));
            // Forced close: the pointer is over the popup at this moment, which would otherwise
            // keep it open.
            this.CloseTaskPopupMenu(true);
            if (task.IsInProgress) {
                // The editor opens only for an in-progress task, with the action set before it
                // opens. Other tasks are left alone.
                task.ExpectedAction = ScrumBoard.ViewModel.TaskItem.TaskAction.Progress;
                if (this.ShowEditor(task) == true) {
                    task.ApplyChanges();
                }
            }
        }
        
        private void RemoveTaskButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ScrumBoard.ViewModel.TaskItem task = ((ScrumBoard.ViewModel.TaskItem)(((System.Windows.FrameworkElement)(sender)).DataContext));
            // Forced close, for the same reason as in SetProgressButtonClick.
            this.CloseTaskPopupMenu(true);
            // The confirmation box is shown only for a task that can be removed.
            if (task.CanBeRemoved
                && (System.Windows.MessageBox.Show("Do you want to remove Task "
                                +(task.Id + "?"), "Remove Task", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes))
            {
                task.ExpectedAction = ScrumBoard.ViewModel.TaskItem.TaskAction.Remove;
                task.ApplyChanges();
            }
        }
        
        private void TaskItemMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // One shared popup serves every sticker. Its DataContext becomes the hovered task, and
            // its buttons read the task from their own DataContext.
            System.Windows.Controls.Primitives.Popup popupMenu = ((System.Windows.Controls.Primitives.Popup)(this.Resources["TaskPopupMenu"]));
            popupMenu.DataContext = ((System.Windows.FrameworkElement)(sender)).DataContext;
            popupMenu.PlacementTarget = ((System.Windows.UIElement)(sender));
            // Puts the popup at the sticker's right edge, half a unit in. With a StickerSize of
            // 100 and a popup width of 40, the offset is 59.5.
            popupMenu.HorizontalOffset =
                this.CurrentTaskScaleState.StickerSize
                - popupMenu.Width
                - 1.0/2;
            popupMenu.VerticalOffset = 1.0/2;
            popupMenu.IsOpen = true;
        }
        
        private void TaskItemMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.CloseTaskPopupMenu(false);
        }
        
        private void CloseTaskPopupMenu(bool force)
        {
            System.Windows.Controls.Primitives.Popup popupMenu = ((System.Windows.Controls.Primitives.Popup)(this.Resources["TaskPopupMenu"]));
            // Unless forced, the popup stays open while the pointer is over the popup itself, so
            // its buttons can be reached after leaving the sticker.
            if ((force || !popupMenu.IsMouseOver)) {
                popupMenu.DataContext = null;
                popupMenu.IsOpen = false;
            }
        }
        
        private void TaskGroupItemDragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Refused by default. The move effect is given only when the group accepts the task.
            e.Effects = System.Windows.DragDropEffects.None;
            e.Handled = true;
            System.Windows.FrameworkElement element = sender as System.Windows.FrameworkElement;
            if ((element != null)) {
                ScrumBoard.ViewModel.TaskGroupItem taskGroup = element.DataContext as ScrumBoard.ViewModel.TaskGroupItem;
                // A drag from outside the program before any own drag has no type to ask for.
                ScrumBoard.ViewModel.TaskItem task = ((this._draggingType != null) ? (e.Data.GetData(this._draggingType) as ScrumBoard.ViewModel.TaskItem) : null);
                if (((task != null) 
                            && (taskGroup != null))) {
                    this._dragAdorner.UpdatePosition(e.GetPosition(this.taskBoardCanvas));
                    if (taskGroup.CanAcceptTask(task)) {
                        e.Effects = System.Windows.DragDropEffects.Move;
                    }
                }
            }
        }
        
        private void TaskGroupItemDrop(object sender, System.Windows.DragEventArgs e)
        {
            System.Windows.FrameworkElement element = sender as System.Windows.FrameworkElement;
            if ((element != null)) {
                ScrumBoard.ViewModel.TaskGroupItem taskGroup = element.DataContext as ScrumBoard.ViewModel.TaskGroupItem;
                ScrumBoard.ViewModel.TaskItem task = (e.Data.GetData(this._draggingType) as ScrumBoard.ViewModel.TaskItem);
                if (((task != null) 
                            && (taskGroup != null))) {
                    e.Handled = true;
                    // The task changes group only if the editor is confirmed. A cancel leaves it
                    // in place.
                    if (this.ShowEditor(task) == true) {
                        taskGroup.AcceptTask(task);
                    }
                }
            }
        }
        
        private void IterationTreeViewSelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
            System.Windows.Controls.TreeView treeView = sender as System.Windows.Controls.TreeView;
            if (((mainWindow != null) 
                        && (treeView != null))) {
                // A selection that is not an IterationNodeItem sets the active item to null.
                mainWindow.Iterations.ActiveItem = (treeView.SelectedItem as ScrumBoard.ViewModel.IterationNodeItem);
            }
        }
        
        private void AddTaskButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
            // New tasks always start in the not-started group of the selected backlog item and are
            // added only after the editor is confirmed.
            ScrumBoard.ViewModel.TaskGroupItem taskGroup = mainWindow.IterationBacklog.SelectedItem.NotStartedTasks;
            ScrumBoard.ViewModel.TaskItem task = taskGroup.CreateNewTask();
            if (this.ShowEditor(task) == true) {
                taskGroup.AcceptTask(task);
            }
        }
        
        private void ConnectButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
            ConnectToProject newWindow = new ConnectToProject();
            if (newWindow.ShowDialog() == true) {
                mainWindow.UpdateProjects();
            }
        }
        
        private void ExitButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }
        
        private void RefreshButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
            mainWindow.IterationBacklog.Refresh();
        }
        
        private void RefreshTasksButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
            mainWindow.IterationBacklog.SelectedItem.RequestTasks(true);
        }
        
        private void ChartButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
            new BurndownChart(mainWindow.Iterations.ActiveItem) {
                        Owner = this}.ShowDialog();
        }
        
        private void DescriptionButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
            ScrumBoard.ViewModel.TaskContainer task = ((mainWindow.ProductBacklog.SelectedItem != null) 
                        ? mainWindow.ProductBacklog.SelectedItem : mainWindow.IterationBacklog.SelectedItem);
            DescriptionWindow descriptionEditor = new DescriptionWindow(task);
            descriptionEditor.Owner = this;
            descriptionEditor.ShowDialog();
        }
        
        private void HelpButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // A relative path, looked up in the current working directory, which may differ from
            // the program folder.
            if ((System.IO.File.Exists("ScrumBoard.chm") == true)) {
                // UseShellExecute opens the file with its associated program. On .NET Core and
                // later it defaults to false.
                System.Diagnostics.Process.Start(new ProcessStartInfo("ScrumBoard.chm") { UseShellExecute = true });
            }

            else {
                System.Windows.MessageBox.Show("Application cannot locate the help file!", "Error!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }
        
        private void CheckUpdateButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ScrumBoard.ViewModel.UpdateManager updater = new ScrumBoard.ViewModel.UpdateManager();
            updater.CheckForUpdate(true);
        }
        
        private void ProductPageButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shell execution opens the address in the default handler.
            System.Diagnostics.Process.Start(new ProcessStartInfo("http://www.product-site.example") { UseShellExecute = true });
        }
        
        private void ContributeButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo("mailto:support@product-site.example") { UseShellExecute = true });
        }
        
        private void ZoomInButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // No bound check here, because the setter ignores an index past the last level.
            this.CurrentTaskScaleStateIndex = (this.CurrentTaskScaleStateIndex + 1);
        }
        
        private void ZoomOutButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The setter ignores -1, so zooming out stops at the first level.
            this.CurrentTaskScaleStateIndex = (this.CurrentTaskScaleStateIndex - 1);
        }
        
        private void WindowClosed(object sender, System.EventArgs e)
        {
            ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
            // A minimized window is kept as a normal one, so the next start shows it.
            mainWindow.WindowState["State"] = (int)((this.WindowState == System.Windows.WindowState.Minimized) ? System.Windows.WindowState.Normal : this.WindowState);
            mainWindow.WindowState["Width"] = this.Width;
            mainWindow.WindowState["Height"] = this.Height;
            // Saved on every close, so the next start restores the state, width and height.
            mainWindow.SaveConfig();
        }
        
        private void UserStoryMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
            System.Windows.FrameworkElement element = sender as System.Windows.FrameworkElement;
            if ((((element != null) 
                        && (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)) 
                        && mainWindow.IsPBActive)) {
                // Drawn on mainCanvas, and BacklogItemDragOver positions it against the same
                // canvas.
                this._dragAdorner = new DragAdorner(this.mainCanvas, element, e.GetPosition(element), true);
                this._dragAdorner.Add();
                // Set before DoDragDrop so that the backlog drag-over and drop handlers can fetch
                // the item.
                this._draggingType = element.DataContext.GetType();
                ScrumBoard.ViewModel.TaskContainer task = element.DataContext as ScrumBoard.ViewModel.TaskContainer;
                System.Windows.DragDrop.DoDragDrop(element, task, System.Windows.DragDropEffects.Move);
                if ((this._dragAdorner != null)) {
                    this._dragAdorner.Remove();
                    this._dragAdorner = null;
                }
            }
        }
        
        private void BacklogItemDragOver(object sender, System.Windows.DragEventArgs e)
        {
            e.Effects = System.Windows.DragDropEffects.None;
            e.Handled = true;
            System.Windows.Controls.ListBox list = sender as System.Windows.Controls.ListBox;
            if ((list != null)) {
                ScrumBoard.ViewModel.TaskContainer task = ((this._draggingType != null) ? (e.Data.GetData(this._draggingType) as ScrumBoard.ViewModel.TaskContainer) : null);
                if ((task != null)) {
                    this._dragAdorner.UpdatePosition(e.GetPosition(this.mainCanvas));
                    ScrumBoard.ViewModel.Backlog backlog = list.DataContext as ScrumBoard.ViewModel.Backlog;
                    if (backlog.CanAcceptItem(task)) {
                        e.Effects = System.Windows.DragDropEffects.Move;
                    }
                }
            }
        }
        
        private void BacklogItemDrop(object sender, System.Windows.DragEventArgs e)
        {
            System.Windows.Controls.ListBox list = sender as System.Windows.Controls.ListBox;
            if ((list != null)) {
                ScrumBoard.ViewModel.TaskContainer task = (e.Data.GetData(this._draggingType) as ScrumBoard.ViewModel.TaskContainer);
                ScrumBoard.ViewModel.Backlog backlog = list.DataContext as ScrumBoard.ViewModel.Backlog;
                ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
                // Points the item's iteration picker at the target backlog's iteration before the
                // editor opens.
                task.TargetIterationPicker = mainWindow.IterationPicker;
                task.TargetIterationPicker.ActiveItem = backlog.Iteration;
                // The drop is still inside DoDragDrop, so the drag image is removed before the
                // modal editor opens.
                if ((this._dragAdorner != null))
                {
                    this._dragAdorner.Remove();
                    this._dragAdorner = null;
                }
                e.Handled = true;
                if (new UserStoryEditor(task) { Owner = this }.ShowDialog() == true)
                {
                    // Moved only when the editor is saved. A cancel makes the editor reset the
                    // item's changes.
                    backlog.AcceptItem(task);
                }
            }
        }
        
        private void HolidayComboBoxDropDownClosed(object sender, System.EventArgs e)
        {
            ScrumBoard.ViewModel.MainWindow mainWindow = ((ScrumBoard.ViewModel.MainWindow)(this.Resources["MainWindow"]));
            System.Windows.Controls.ComboBox comboBox = ((System.Windows.Controls.ComboBox)(sender));
            // After the list closes, the box shows the view model's HolidayStatus rather than the
            // item just picked.
            comboBox.Text = mainWindow.HolidayStatus;
        }
    }
}

#pragma warning restore 1591
