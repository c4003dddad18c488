/*
 * One board column that holds the tasks in a single state. It keeps every task of that state in
 * _tasks and shows in Tasks only those that pass the user, activity and removed-task filters. It
 * rebuilds Tasks when the container reports a filter change. It subscribes to each held task's
 * StateChanged, so a task whose state changes elsewhere leaves the column. AcceptTask brings a
 * task in by giving it this column's state. ShortInfo sums the remaining work of the visible
 * tasks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ScrumBoard.Model;

namespace ScrumBoard.ViewModel
{
	internal class TaskGroupItem : ViewModelBase
	{
		private TaskState _state;
		private TaskContainer _container;
		private List<TaskItem> _tasks; // contains all tasks
		private UserItem _userFilter;
		private ActivityItem _activityFilter;
		private string _shortInfo;
        private bool _showRemoved;
        
        public string Title { get; private set; }
        public ObservableCollection<TaskItem> Tasks { get; private set; }
        public TaskState State { get { return _state; } }
        public bool IsNotStarted { get { return _state == TaskState.NotStarted; } }
        public string ShortInfo { get { return _shortInfo; } private set { _shortInfo = value; NotifyPropertyChanged("ShortInfo"); } }

		public TaskGroupItem(TaskContainer container, TaskState state, string title)
		{
			_container = container;
			_container.FilterChanged += OnFilterChanged;
			_container.AppearanceChanged += OnAppearanceChanged;
			_state = state;
			_userFilter = UserItem.EmptyItem;
			_activityFilter = ActivityItem.EmptyItem;
			_tasks = new List<TaskItem>();
			Tasks = new ObservableCollection<TaskItem>();
			Title = title;
		   
		}

        public void SetTasks(IEnumerable<TaskItem> items)
        {
            // The tasks of the previous load no longer report to this column.
            foreach (TaskItem task in _tasks) task.StateChanged -= OnTaskStateChanged;
            _tasks.Clear();
            Tasks.Clear();
            foreach (TaskItem task in items)
            {
                // Tasks in other states are skipped entirely and get no handler from this column.
                if (task.State == _state)
                {
                    task.StateChanged += OnTaskStateChanged;
                   _tasks.Add(task);
                   if (FilterItem(task)) Tasks.Add(task);
                }
            }
            UpdateShortInfo();
        }

        public bool CanAcceptTask(TaskItem task)
        {
            return task.CanBeAccepted(this);
        }

        public void AcceptTask(TaskItem task)
        {
            // State is set before subscribing, so if the assignment raises StateChanged this
            // column does not react to its own change, while the previous column's handler drops
            // the task.
            task.State = _state;
            task.StateChanged += OnTaskStateChanged;
            _tasks.Add(task);
            if (FilterItem(task)) Tasks.Add(task);
            task.ApplyChanges();
            UpdateShortInfo();
        }

        public TaskItem CreateNewTask()
        {
            return _container.CreateNewTask();
        }

        private void OnTaskStateChanged(TaskItem task)
        {
            if (task.State != _state)
            {
                task.StateChanged -= OnTaskStateChanged;
                _tasks.Remove(task);
                Tasks.Remove(task);
            }
            // Runs even when the task stays, so the total is recomputed on every notification.
            UpdateShortInfo();
        }

        private void FilterItems()
        {
            var filtered = _tasks.Where(t => FilterItem(t));
            Tasks.Clear();
            foreach (TaskItem task in filtered) Tasks.Add(task);
            UpdateShortInfo();
        }

        private bool FilterItem(TaskItem item)
        {
            return _userFilter.Compare(item.UserIcon) && _activityFilter.Compare(item.ActivityIcon) && 
                (_showRemoved || !item.IsRemoved);
        }

		private void OnFilterChanged(MainWindow mw)
		{
			// A null filter from the window leaves the current one in place; the removed-tasks
			// flag is always copied.
			if (mw.UserFilter != null && mw.UserFilter != _userFilter) _userFilter = mw.UserFilter;
			if (mw.ActivityFilter != null && mw.ActivityFilter != _activityFilter) _activityFilter = mw.ActivityFilter;
            _showRemoved = mw.IsShowRemovedTasks;
			FilterItems();
		}

        private void OnAppearanceChanged(bool funnyStyle)
        {
            // Hidden tasks too, so they match once a filter shows them again.
            foreach (TaskItem task in _tasks)
                task.SetFunnyAppearance(funnyStyle);
        }

        private void UpdateShortInfo()
        {
            // Only visible tasks count: shown tasks with 3 and 5 remaining give Remaining Work: 8.
            // The Completed column has no summary.
            ShortInfo = _state != TaskState.Completed ? 
                "Remaining Work: " + Tasks.Sum(t => t.RemainingWorkPreview) : null;
        }
	}
}
