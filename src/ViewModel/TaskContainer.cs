using System;
using System.Collections.Generic;
using System.Linq;

using ScrumBoard.Model;

namespace ScrumBoard.ViewModel
{
    /// <summary>
    /// Implements the functionality of the abstract work item. Provides access to the work item fields
    /// </summary>
    class TaskContainer : ViewModelBase
    {
        public delegate void FilterChangedEventHandler(MainWindow mw);
        public delegate void AppearanceChangedEventHandler(bool funnyStyle);
        public delegate void IterationChangedHandler(TaskContainer item);

        public event FilterChangedEventHandler FilterChanged;
        public event AppearanceChangedEventHandler AppearanceChanged;
        public event IterationChangedHandler IterationChanged;

        protected IWorkItemDescriptor _desc;

        /// <summary>
        /// Collection of tasks, not started
        /// </summary>
        private TaskGroupItem _notStartedTasks;
        public TaskGroupItem NotStartedTasks { get { return _notStartedTasks; } }
        /// <summary>
        /// Collection of tasks, in progress
        /// </summary>
        private TaskGroupItem _inProgressTasks;
        public TaskGroupItem InProgressTasks { get { return _inProgressTasks; } }
        /// <summary>
        /// Collection of tasks, completed
        /// </summary>
        private TaskGroupItem _completedTasks;
        public TaskGroupItem CompletedTasks { get { return _completedTasks; } }

        /// <summary>
        /// Whether the child tasks have been loaded
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// Which iteration this item belongs to
        /// </summary>
        public IterationNodeItem Iteration { get; private set; }
        /// <summary>
        /// A collection with all the iterations. Attached to each item and uses for one item at a time
        /// </summary>
        public IterationCollection TargetIterationPicker { get; set; }

        /// <summary>
        /// ID of the work item
        /// </summary>
        public int Id { get { return _desc.Id; } }

        /// <summary>
        /// Position in the ordered list
        /// </summary>
        public string StackRank
        { 
            get 
            {
                // A rank of int.MaxValue is shown as blank; StackRankValue still returns the raw
                // number.
                if (_desc.StackRank == int.MaxValue)
                    return "";
                return _desc.StackRank.ToString(); 
            } 
        }
        /// <summary>
        /// Position in the ordered list
        /// </summary>
        public int StackRankValue
        { 
            get 
            {
                return _desc.StackRank;
            } 
        }
        
        /// <summary>
        /// Work item's title
        /// </summary>
        public string Title { get { return _desc.Title; } }
        /// <summary>
        /// Work item's description
        /// </summary>
        public string Description { get { return _desc.DescriptionHtml; } }
        /// <summary>
        /// Work item's acceptance criteria
        /// </summary>
        public string AcceptanceCriteria { get { return _desc.AcceptanceCriteriaHtml; } }
        /// <summary>
        /// Work item's current state
        /// </summary>
        public string StatePreview { get; set; }
        /// <summary>
        /// Work item's current reason
        /// </summary>
        public string ReasonPreview { get; set; }

        public IEnumerable<string> States { get { return _desc.States; } }
        public IEnumerable<string> Reasons { get { return _desc.Reasons; } }

        /// <summary>
        /// This field is static, so the task movement choice is shared by every container and
        /// applies to all later saves.
        /// </summary>
        private static int _taskMovementOperation = (int)TasksOperation.MoveActive;
        public int TasksMovementOperation
        {
            get
            {
                return _taskMovementOperation;
            }
            set
            {
                _taskMovementOperation = value;
            }
        }

        /// <summary>
        /// The value is stored as an int; DoNotMove or any other unlisted value makes DoSave leave
        /// the tasks where they are.
        /// </summary>
        public enum TasksOperation {
            DoNotMove = 0,
            MoveAll,
            MoveActive
        }

        /// <summary>
        /// Child tasks are not loaded here; RequestTasks fills the three groups.
        /// </summary>
        public TaskContainer(IWorkItemDescriptor desc, IterationNodeItem iteration)
        {
            _desc = desc;
            _isLoaded = false;
            this.Iteration = iteration;
            this.TargetIterationPicker = null;

            // keep a backup of state and reason for proper reset
            this.StatePreview = _desc.State;
            this.ReasonPreview = _desc.Reason;

            // create three task lists with different filtering conditions
            _notStartedTasks = new TaskGroupItem(this, TaskState.NotStarted, "Not Started");
            _inProgressTasks = new TaskGroupItem(this, TaskState.InProgress, "In Progress");
            _completedTasks = new TaskGroupItem(this, TaskState.Completed, "Completed");
        }

        /// <summary>
        /// Returns null when the descriptor gives no linked tasks; the groups and the loaded flag
        /// then stay unchanged.
        /// </summary>
        private IEnumerable<TaskItem> DoGetTasks()
        {
            IEnumerable<IWorkItemDescriptor> childrenTasks = this._desc.GetLinkedTasks();
            List<TaskItem> items = new List<TaskItem>();
            if (childrenTasks != null)
            {
                foreach (IWorkItemDescriptor child in childrenTasks)
                {
                    items.Add(new TaskItem(child));
                }
                return items;
            }
            return null;
        }

        /// <summary>
        /// All three groups receive the same list. Only a non-null result marks the item as loaded,
        /// so an empty fetch is tried again on the next RequestTasks.
        /// </summary>
        private void OnGetTasks(IEnumerable<TaskItem> items)
        {
            if (items != null)
            {
                _notStartedTasks.SetTasks(items);
                _inProgressTasks.SetTasks(items);
                _completedTasks.SetTasks(items);
                _isLoaded = true;
            }
        }

        /// <summary>
        /// Creates a new empty task with parent info
        /// </summary>
        /// <returns>The newly created task</returns>
        public TaskItem CreateNewTask()
        {
            IWorkItemDescriptor childDesc = this._desc.CreateNewTask();
            TaskItem newTask = new TaskItem(childDesc);
            // we want to attach this task only after it was created and saved
            newTask.ExpectedAction = TaskItem.TaskAction.Create;
            newTask.TaskCreatedSaved += new TaskItem.StateChangedHandler(OnTaskCreatedSaved);
            return newTask;
        }

        /// <summary>
        /// Request child task items from tfs
        /// </summary>
        /// <param name="force">If true, request task items even if they were requested before</param>
        public void RequestTasks(bool force)
        {
            // Without force, tasks are fetched only until the first successful load.
            if (force || !_isLoaded)
            {
                AsyncExecute(DoGetTasks, OnGetTasks);
            }
        }

        private bool DoSave()
        {
            // Preview values reach the work item only here; until then ResetChanges can restore
            // them.
            this._desc.State = this.StatePreview;
            this._desc.Reason = this.ReasonPreview;
            this._desc.Iteration = Iteration.Descriptor;
            // When the item fails to save, its child tasks keep their iteration.
            if (!this._desc.Save())
            {
                return false;
            }
            // MoveAll passes false and MoveActive passes true as the active flag. In both cases
            // the tasks go to the iteration just saved on the item.
            if (TasksMovementOperation == (int)TasksOperation.MoveAll)
            {
                this._desc.SetLinkedTasksIteration(false, _desc.Iteration);
            }
            else if (TasksMovementOperation == (int)TasksOperation.MoveActive)
            {
                this._desc.SetLinkedTasksIteration(true, _desc.Iteration);
            }

            return true;
        }

        /// <summary>
        /// A failed save is reported through the shared EventLogManager; a successful save needs no
        /// further action.
        /// </summary>
        private void OnSaved(bool saveResult)
        {
            if (!saveResult)
            {
                EventLogManager.Instance.NotifyWorkItemSaveError();
                return;
            }
        }

        /// <summary>
        /// Needs TargetIterationPicker to be set, and clears it, so each edit needs a new picker.
        /// Iteration and the IterationChanged listeners are updated before the save runs.
        /// </summary>
        public void ApplyChanges()
        {
            this.Iteration = this.TargetIterationPicker.ActiveItem;
            this.TargetIterationPicker = null;

            if (IterationChanged != null)
                IterationChanged(this);

            AsyncExecute(DoSave, OnSaved);
        }

        /// <summary>
        /// Iteration is not touched here because it changes only in ApplyChanges.
        /// </summary>
        public void ResetChanges()
        {
            this.StatePreview = this._desc.State;
            this.ReasonPreview = this._desc.Reason;
            this.TargetIterationPicker = null;
        }

        public void NotifyFilterChanged(MainWindow mw)
        {
            if (FilterChanged != null)
            {
                FilterChanged(mw);
            }
        }

        public void NotifyAppearanceChanged(bool funnyStyle)
        {
            if (AppearanceChanged != null)
            {
                AppearanceChanged(funnyStyle);
            }
        }

        /// <summary>
        /// Runs once the new task has been saved, so the parent links to a stored item and then
        /// saves itself. A failed save is reported through OnSaved, as the item's own saves are.
        /// </summary>
        private void OnTaskCreatedSaved(TaskItem task)
        {
            this._desc.AddChild(task.Descriptor);
            OnSaved(this._desc.Save());
        }
    }
}
