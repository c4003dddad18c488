/*
 * Is the main window view model on top of the Configuration singleton. Its settings properties
 * write through to Configuration, and it owns the iteration collections, both backlogs and the
 * user and activity filter lists. UpdateProjects refills these from the active collection. When an
 * iteration is chosen, it is recorded in configuration, its backlog is loaded, the filters are
 * reset and the task board is shown again. Filter and display toggles tell the iteration backlog
 * to reapply its filters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using ScrumBoard.Model;
using ScrumBoard.Model.TFS;

namespace ScrumBoard.ViewModel
{
	class MainWindow : ViewModelBase
	{
		public Dictionary<string, double> WindowState
		{
			get { return Configuration.Instance.WindowState; }
		}

		public int TaskZoomLevel
		{
			get { return Configuration.Instance.TaskZoomLevel; }
			set { Configuration.Instance.TaskZoomLevel = value; }
		}

		private bool _isPBActive;
		public string ActiveProject
		{
			get
			{
				return Configuration.Instance.ActiveCollection.ActiveProject;
			}
			set
			{
				// A null value is ignored, so the current project and its iterations stay as they
				// are.
				if (value == null)
					return;

				Configuration.Instance.ActiveCollection.ActiveProject = value;
				Iterations.Update();
			}
		}

		public IterationCollection Iterations { get; private set; }
		/// <summary>
		/// A clone of Iterations taken in the constructor, before any project is loaded.
		/// </summary>
		public IterationCollection IterationPicker { get; private set; }
		public ObservableCollection<string> Projects { get; private set; }
		public Backlog IterationBacklog { get; private set; }
		public Backlog ProductBacklog { get; private set; }
		public ObservableCollection<UserItem> Users { get; private set; }
		public ObservableCollection<ActivityItem> Activities { get; private set; }
		public ObservableCollection<WeekDay> Holidays { get; private set; }

		public string HolidayStatus
		{
			get { return WeekManager.Instance.HolidayString; }
		}

		private string _server;
		public string CurrentServer
		{
			get { return _server; }
			set { _server = value; NotifyPropertyChanged("CurrentServer"); }
		}

		private UserItem _userFilter;
		private ActivityItem _activityFilter;

		public UserItem UserFilter
		{
			get { return _userFilter; }
			set 
			{ 
				_userFilter = value;
				NotifyPropertyChanged("UserFilter");

				IterationBacklog.NotifyFilterChanged(this);
			}
		}

		public ActivityItem ActivityFilter
		{
			get { return _activityFilter; }
			set
			{
				_activityFilter = value;
				NotifyPropertyChanged("ActivityFilter");

				IterationBacklog.NotifyFilterChanged(this);
			}
		}

		public bool IsPBActive
		{
			get { return _isPBActive; }
			set
			{
				// Keeps this flag and the iteration backlog's flag the same. Turning it on loads
				// product backlog items under the root iteration. Turning it off clears the
				// product backlog selection and reloads the tasks of the selected iteration
				// backlog item.
				_isPBActive = IterationBacklog.IsPBActive = value;
				NotifyPropertyChanged("IsPBActive", "IsTaskBoardVisible");

				if (_isPBActive)
					ProductBacklog.RequestItems(Iterations.RootIteration);
				else
				{
					ProductBacklog.SelectedItem = null;
					if(IterationBacklog.IsItemSelected)
						IterationBacklog.SelectedItem.RequestTasks(false);
				}
			}
		}

		public bool IsTaskBoardVisible
		{
			get { return !_isPBActive; }
		}

		public bool IsShowBugs
		{
			get { return Configuration.Instance.IsShowBugs; }
			set 
			{
				Configuration.Instance.IsShowBugs = value;
				NotifyPropertyChanged("IsShowBugs");
				// Bug visibility changes which items the backlog holds, so the selection is
				// dropped and the backlog is reloaded instead of only refiltered.
				IterationBacklog.SelectedItem = null;
				IterationBacklog.Refresh();
			}
		}

		public bool IsShowRemovedTasks
		{
			get { return Configuration.Instance.IsShowRemovedTasks; }
			set
			{
				Configuration.Instance.IsShowRemovedTasks = value;
				NotifyPropertyChanged("IsShowRemovedTasks");
				IterationBacklog.NotifyFilterChanged(this);
			}
		}

		public bool IsFunnyAppearanceEnabled
		{
			get { return Configuration.Instance.IsFunnyAppearanceEnabled; }
			set 
			{
				Configuration.Instance.IsFunnyAppearanceEnabled = value;
				// Raises no property change here and only passes the new value to the backlog.
				IterationBacklog.NotifyAppearanceChanged(value);
			}
		}

		public MainWindow()
		{
			_isPBActive = false;
			Projects = new ObservableCollection<string>();
			IterationBacklog = new IterationBacklog();
			IterationBacklog.BacklogRefreshed += new Action(OnBacklogRefreshed);
			ProductBacklog = new ProductBacklog();
			Iterations = new IterationCollection();
			Iterations.ActiveIterationChanged += new IterationCollection.ActiveIterationChangedEventHandler(OnActiveIterationChanged);
			IterationPicker = Iterations.Clone();
			Users = new ObservableCollection<UserItem>();
			Activities = new ObservableCollection<ActivityItem>();
			Holidays = new ObservableCollection<WeekDay>();

			foreach (var day in WeekManager.Instance.Days)
				Holidays.Add(day);

			// Does nothing while no collection is active, so a window built before connecting
			// starts with empty lists.
			UpdateProjects();
		}

		public void UpdateProjects()
		{
			if (Configuration.Instance.ActiveCollection != null)
			{
				// When there are no selected projects, only CurrentServer is updated and the
				// existing lists stay as they are.
				var projects = Configuration.Instance.ActiveCollection.SelectedProjects;
				CurrentServer = Configuration.Instance.ActiveCollection.Server;
				if (projects != null)
				{
					Iterations.Clear();
					ProductBacklog.Clear();
					IterationBacklog.Clear();
					Projects.Clear();

					foreach (var project in projects)
						Projects.Add(project);

					UserItem.UpdateUserList();
					Users.Clear();
					Users.Add(UserItem.EmptyItem);
					foreach (var user in UserItem.Items)
						Users.Add(user);

					// Set through the field, so there is no property notification and no backlog
					// refilter at this point.
					_userFilter = UserItem.EmptyItem;

					Activities.Clear();
					Activities.Add(ActivityItem.EmptyItem);
					foreach (var activity in ActivityItem.Items)
						Activities.Add(activity);

					_activityFilter = ActivityItem.EmptyItem;
				}
			}
		}

		private void OnActiveIterationChanged(IterationNodeItem iteration)
		{
			// The active collection and the stored iteration path for the active project are
			// updated before items are requested. Resetting each filter then triggers a refilter,
			// and IsPBActive false brings back the task board.
			Configuration.Instance.ActiveCollection.ActiveIteration = iteration.Descriptor;
			Configuration.Instance.ActiveProjectIteration = iteration.Descriptor.Path;
			IterationBacklog.RequestItems(iteration);

			UserFilter = UserItem.EmptyItem;
			ActivityFilter = ActivityItem.EmptyItem;
			IsPBActive = false;
		}

		private void OnBacklogRefreshed()
		{
			// Reapplies the current user, activity and removed-task filters after every backlog
			// refresh.
			IterationBacklog.NotifyFilterChanged(this);
		}

		public void SaveConfig()
		{
			Configuration.Instance.Save();
		}
	}
}
