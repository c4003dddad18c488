/*
 * Wraps one work-item descriptor as a task card on the board. It keeps two copies of the editable
 * fields: committed values shown on the card, and Preview values that editors change. ApplyChanges
 * writes the Preview values that differ into the descriptor and saves it. After a successful save,
 * OnSaved copies the Preview values into the committed ones, while ResetChanges copies the
 * committed values back over the Preview ones. ExpectedAction records the pending operation;
 * CanBeAccepted sets it for state transitions, and it decides whether a save also changes state or
 * removes the task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ScrumBoard.Model;
using ScrumBoard.View;

namespace ScrumBoard.ViewModel
{
    class TaskItem : ViewModelBase
    {
        public delegate void StateChangedHandler(TaskItem task);
        /// <summary>
        /// Raised from the State setter before the property-change notification, so handlers
        /// already see the new state.
        /// </summary>
        public event StateChangedHandler StateChanged;
        /// <summary>
        /// Raised only after a successful save while ExpectedAction is Create.
        /// </summary>
        public event StateChangedHandler TaskCreatedSaved;
        /// <summary>
        /// One generator is shared by all instances and used only to pick each card's tilt.
        /// </summary>
        private static Random _angleGenerator = new Random();
        public enum TaskAction
        {
            Undefined,
            Create,
            Progress,
            Transition,
            Remove
        }

        #region Construction
        /// <summary>
        /// Both the committed and Preview copies start from the descriptor. Hours the descriptor
        /// does not support start at 0, and an unsupported blocked state starts as false.
        /// </summary>
        public TaskItem(IWorkItemDescriptor desc)
        {
            _desc = desc;
            _state = desc.TaskState;

            _title = _titlePreview = desc.Title;
            _remainingWork = _remainingWorkPreview = desc.RemainingWork;
            _assignedTo = _assignedToPreview = desc.AssignedTo;
            _activity = _activityPreview = desc.Activity;
            _originalEstimate = _originalEstimatePreview = desc.HasOriginalHours ? desc.OriginalEstimate : 0.0f;
            _completedWork = _completedWorkPreview = desc.HasCompletedHours ? desc.CompletedWork : 0.0f;
            _isBlocked = _isBlockedPreview = desc.HasBlockedState ? desc.IsTaskBlocked : false;

            // NextDouble gives a value in [0, 1), so the tilt falls in [-3.5, 3.5); a draw of 0.5
            // gives 0.
            _rotationAngle = (_angleGenerator.NextDouble() * 7.0) - 3.5;
            // Reads the setting once, when the card is built. SetFunnyAppearance changes it
            // afterwards.
            _isRotationEnabled = Configuration.Instance.IsFunnyAppearanceEnabled;

            UserIcon = UserItem.SingleOrEmpty(_assignedTo);
            ActivityIcon = ActivityItem.SingleOrEmpty(_activity);

            ExpectedAction = TaskAction.Undefined;
        }
        #endregion

        #region Public properties
        public IWorkItemDescriptor Descriptor { get { return _desc; } }
        public TaskAction ExpectedAction { get; set; }

        public TaskState State
        {
            get { return _state; }
            set
            {
                _state = value;
                if (StateChanged != null)
                {
                    StateChanged(this);
                }
                NotifyPropertyChanged("State");
            }
        }

        public bool IsInProgress { get { return _state == TaskState.InProgress; } }
        /// <summary>
        /// True only while a pending transition targets the Completed state.
        /// </summary>
        public bool IsAboutToClose { get { return ExpectedAction == TaskAction.Transition && TransitionTarget == TaskState.Completed; } }

        public bool CanBeRemoved { get { return _desc.CanRemoveTask; } }
        /// <summary>
        /// Assigned only by CanBeAccepted, and keeps its last value after ExpectedAction is
        /// cleared.
        /// </summary>
        public TaskState TransitionTarget { get; private set; }
        public int Id { get { return _desc.Id; } }

        /// <summary>
        /// Title of the original task
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value; 
                NotifyPropertyChanged("Title"); 
            }
        }

        /// <summary>
        /// Remaining hours of the original task
        /// </summary>
        public float RemainingWork
        {
            get { return _remainingWork; }
            set
            {
                _remainingWork = value; 
                NotifyPropertyChanged("RemainingWork"); 
            }
        }

        public float OriginalEstimate
        {
            get { return _originalEstimate; }
            set
            {
                _originalEstimate = value;
                NotifyPropertyChanged("OriginalEstimate");
            }
        }

        public float CompletedWork
        {
            get { return _completedWork; }
            set
            {
                _completedWork = value;
                NotifyPropertyChanged("CompletedWork");
            }
        }

        public bool IsBlocked
        {
            get { return _isBlocked; }
            set
            {
                _isBlocked = value;
                NotifyPropertyChanged("IsBlocked");
            }
        }

        public string Activity
        {
            get { return _activity; }
            set
            {
                _activity = value;
                ActivityIcon = ActivityItem.SingleOrEmpty(_activity);
                // Also announces ActivityIcon, since the icon is rebuilt from the new activity.
                NotifyPropertyChanged("Activity", "ActivityIcon"); 
            }
        }

        public IEnumerable<string> Activities
        {
            get { return _desc.Activities; }
        }

        public string AssignedTo
        {
            get { return _assignedTo; }
            set
            {
                _assignedTo = value;
                UserIcon = UserItem.SingleOrEmpty(_assignedTo);
                NotifyPropertyChanged("AssignedTo", "UserIcon"); 
            }
        }

        public IEnumerable<string> Users
        {
            get { return _desc.Users; }
        }

        public bool HasOriginalHours { get { return _desc.HasOriginalHours; } }
        public bool HasCompletedHours { get { return _desc.HasCompletedHours; } }
        public bool HasBlockedState { get { return _desc.HasBlockedState; } }

        /// <summary>
        /// Title of the copy of task
        /// </summary>
        public string TitlePreview
        {
            get { return _titlePreview; }
            set
            {
                _titlePreview = value; 
                NotifyPropertyChanged("TitlePreview"); 
            }
        }

        /// <summary>
        /// Remaining hours of the copy of task
        /// </summary>
        public float RemainingWorkPreview
        {
            get { return _remainingWorkPreview; }
            set
            {
                _remainingWorkPreview = value; 
                NotifyPropertyChanged("RemainingWorkPreview"); 
            }
        }

        public float OriginalEstimatePreview
        {
            get { return _originalEstimatePreview; }
            set
            {
                _originalEstimatePreview = value;
                NotifyPropertyChanged("OriginalEstimatePreview");
            }
        }

        public float CompletedWorkPreview
        {
            get { return _completedWorkPreview; }
            set
            {
                _completedWorkPreview = value;
                NotifyPropertyChanged("CompletedWorkPreview");
            }
        }

        public bool IsBlockedPreview
        {
            get { return _isBlockedPreview; }
            set
            {
                _isBlockedPreview = value;
                NotifyPropertyChanged("IsBlockedPreview");
            }
        }

        public string AssignedToPreview
        {
            get { return _assignedToPreview; }
            set
            {
                _assignedToPreview = value;
            }
        }

        public string ActivityPreview
        {
            get { return _activityPreview; }
            set
            {
                _activityPreview = value;
            }
        }

        public bool IsAbandoned
        {
            // A task counts as stale when it has no pending action, is in progress, is not
            // blocked, and WeekManager counts more than 2 working days since its last change. For
            // example, 3 working days gives true.
            get { return ExpectedAction == TaskAction.Undefined && _state == TaskState.InProgress && !_isBlocked && WeekManager.Instance.GetWorkingDays(_desc.ChangedDate) > 2; }
        }

        public string ShortInfo
        {
            get
            {
                // Gives, for example, "3 days stale" when the task is abandoned, and null
                // otherwise.
                return IsAbandoned ? WeekManager.Instance.GetWorkingDays(_desc.ChangedDate) + " days stale" : null;
            }
        }

        public bool IsRemoved
        {
            get
            {
                return _desc.IsTaskRemoved;
            }
        }

        public UserItem UserIcon { get; private set; }
        public ActivityItem ActivityIcon { get; private set; }

        public double RotationAngle
        {
            get
            {
                // The angle is kept while rotation is off, so turning it back on restores the same
                // tilt.
                return _isRotationEnabled ? _rotationAngle : 0.0;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Only RotationAngle is re-announced, because its getter is the only one that reads this
        /// flag.
        /// </summary>
        public void SetFunnyAppearance(bool enabled)
        {
            _isRotationEnabled = enabled;
            NotifyPropertyChanged("RotationAngle");
        }

        /// <summary>
        /// Receives the result of DoApplyChanges. On failure it logs the error and clears the
        /// pending action, leaving the committed values and the descriptor's earlier state as they
        /// were, while the Preview values keep the edits.
        /// </summary>
        private void OnSaved(bool saveResult)
        {
            if (!saveResult)
            {
                EventLogManager.Instance.NotifyWorkItemSaveError();
                ExpectedAction = TaskAction.Undefined;
                return;
            }
            if (ExpectedAction == TaskAction.Create)
            {
                // Id reads straight from the descriptor, so it is re-announced once a newly
                // created task has been saved.
                NotifyPropertyChanged("Id");
                if (TaskCreatedSaved != null)
                {
                    TaskCreatedSaved(this);
                }
            }

            // Goes through the property setters so that every binding, including the user and
            // activity icons, is refreshed.
            Title = TitlePreview;
            RemainingWork = RemainingWorkPreview;
            OriginalEstimate = OriginalEstimatePreview;
            CompletedWork = CompletedWorkPreview;
            IsBlocked = IsBlockedPreview;
            AssignedTo = AssignedToPreview;
            Activity = ActivityPreview;

            ExpectedAction = TaskAction.Undefined;
            // These properties depend on ExpectedAction and the descriptor, which the save has
            // just changed.
            NotifyPropertyChanged("IsAbandoned", "ShortInfo", "IsRemoved");
        }

        /// <summary>
        /// Each Preview value is compared with its committed copy, and only differing fields are
        /// written. Fields the descriptor does not support are skipped. A pending transition or
        /// removal is applied after the field edits, and Save is called once at the end; its result
        /// is returned.
        /// </summary>
        private bool DoApplyChanges()
        {
            if (TitlePreview != Title)
            {
                _desc.Title = TitlePreview;
            }
            if (RemainingWorkPreview != RemainingWork)
            {
                _desc.RemainingWork = RemainingWorkPreview;
            }
            if (_desc.HasOriginalHours && OriginalEstimatePreview != OriginalEstimate)
            {
                _desc.OriginalEstimate = OriginalEstimatePreview;
            }
            if (_desc.HasCompletedHours && CompletedWorkPreview != CompletedWork)
            {
                _desc.CompletedWork = CompletedWorkPreview;
            }
            // The blocked flag is compared with the descriptor's own value rather than the
            // committed copy.
            if (_desc.HasBlockedState && IsBlockedPreview != _desc.IsTaskBlocked)
            {
                _desc.IsTaskBlocked = IsBlockedPreview;
            }
            if (AssignedToPreview != AssignedTo)
            {
                _desc.AssignedTo = AssignedToPreview;
            }
            if (ActivityPreview != Activity)
            {
                _desc.Activity = ActivityPreview;
            }
            if (ExpectedAction == TaskAction.Transition)
            {
                // Writes the current State, so State must already hold the target before
                // ApplyChanges is called.
                _desc.TaskState = State;
            }
            else if (ExpectedAction == TaskAction.Remove)
            {
                _desc.RemoveTask();
            }

            return _desc.Save();
        }

        public void ApplyChanges()
        {
            // Runs DoApplyChanges through AsyncExecute and passes its bool result to OnSaved.
            this.AsyncExecute<bool>(DoApplyChanges, OnSaved);
        }

        /// <summary>
        /// Drops the pending action and every unsaved edit by copying the committed values back
        /// into the Preview copies.
        /// </summary>
        public void ResetChanges()
        {
            ExpectedAction = TaskAction.Undefined;

            TitlePreview = Title;
            OriginalEstimatePreview = OriginalEstimate;
            RemainingWorkPreview = RemainingWork;
            CompletedWorkPreview = CompletedWork;
            AssignedToPreview = AssignedTo;
            ActivityPreview = Activity;
            IsBlockedPreview = IsBlocked;
        }

        /// <summary>
        /// Asks the descriptor whether a move into the group's state is allowed. If so, it records
        /// a Transition toward that state; otherwise it clears ExpectedAction. State itself is left
        /// unchanged either way.
        /// </summary>
        public bool CanBeAccepted(TaskGroupItem taskGroup)
        {
            if (_desc.IsTaskTransitionAllowed(taskGroup.State))
            {
                ExpectedAction = TaskAction.Transition;
                TransitionTarget = taskGroup.State;
                return true;
            }

            ExpectedAction = TaskAction.Undefined;

            return false;
        }
        #endregion

        #region Private properties

        private IWorkItemDescriptor _desc;
        private string _title;
        private string _titlePreview;
        private float _remainingWork;
        private float _remainingWorkPreview;
        private float _originalEstimate;
        private float _originalEstimatePreview;
        private float _completedWork;
        private float _completedWorkPreview;
        private string _assignedToPreview;
        private string _assignedTo;
        private string _activityPreview;
        private string _activity;
        private bool _isBlockedPreview;
        private bool _isBlocked;

        private TaskState _state;
        private bool _isRotationEnabled;
        private double _rotationAngle;
        #endregion
    }
}
