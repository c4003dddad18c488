using System.Collections.Generic;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumBoard.Model.TFS.ProjectTemplate;

namespace ScrumBoard.Model.TFS
{
    /// <summary>
    /// Abstraction of the work item
    /// </summary>
    internal class WorkItemDescriptor : IWorkItemDescriptor
    {
        /// <summary>
        /// The underlying work item
        /// </summary>
        private readonly WorkItem _workItem;

        /// <summary>
        /// Access to the backend store
        /// </summary>
        private readonly ProjectCollection _collection;

        /// <summary>
        /// Customization of process template
        /// </summary>
        private readonly IProjectTemplate _projectTemplate;

        /// <summary>
        /// Current iteration of the work item
        /// </summary>
        private IIterationDescriptor _iteration;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkItemDescriptor"/> class.
        /// </summary>
        /// <param name="workItem">The work item.</param>
        /// <param name="collection">The collection.</param>
        public WorkItemDescriptor(WorkItem workItem, ProjectCollection collection)
        {
            _workItem = workItem;
            _collection = collection;
            // The iteration is resolved once, here. Later changes to the work item's IterationPath
            // are not seen unless they go through the Iteration setter.
            _iteration = collection.FindIteration(workItem.IterationPath);
            // This constructor takes the collection's template. The other constructor lets linked
            // and newly created tasks share the parent's template.
            _projectTemplate = collection.ProjectTemplate;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkItemDescriptor"/> class.
        /// </summary>
        /// <param name="workItem">The work item.</param>
        /// <param name="collection">The collection.</param>
        /// <param name="projectTemplate">The project template.</param>
        public WorkItemDescriptor(WorkItem workItem, ProjectCollection collection, IProjectTemplate projectTemplate)
        {
            _workItem = workItem;
            _collection = collection;
            _iteration = collection.FindIteration(workItem.IterationPath);
            _projectTemplate = projectTemplate;
        }

        /// <summary>
        /// Gets or sets the iteration of the work item.
        /// </summary>
        /// <value>The iteration.</value>
        public IIterationDescriptor Iteration 
        {
            get { return _iteration; }
            set 
            {
                _iteration = value;
                // Path and ID are both written to keep the work item consistent. A null value
                // throws on the dereference.
                _workItem.IterationPath = value.Path;
                _workItem.IterationId = value.Id;
            }
        }

        /// <summary>
        /// Gets the ID of the work item.
        /// </summary>
        public int Id
        {
            get { return _workItem.Id; }
        }

        /// <summary>
        /// Gets or sets the state of the task.
        /// </summary>
        /// <value>The state of the task.</value>
        public TaskState TaskState
        {
            get { return _projectTemplate.GetTaskState(_workItem); }
            set { _projectTemplate.SetTaskState(_workItem, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the task is removed.
        /// </summary>
        /// <value><c>true</c> if this task is removed; otherwise, <c>false</c>.</value>
        public bool IsTaskRemoved
        {
            get
            {
                // An item counts as removed when it is Closed with reason Cut, or when its state
                // is Removed. These literals must match the state names used by the process
                // template.
                return (_workItem.State == "Closed" && _workItem.Reason == "Cut") ||
                        _workItem.State == "Removed";
            }
        }

        /// <summary>
        /// Gets a value indicating whether this task can be removed.
        /// </summary>
        /// <value><c>true</c> if this task can removed; otherwise, <c>false</c>.</value>
        public bool CanRemoveTask
        {
            // Completed tasks cannot be removed. The state comes from the template's mapping.
            get { return (TaskState != TaskState.Completed); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this item is blocked.
        /// </summary>
        /// <value><c>true</c> if this instance is blocked; otherwise, <c>false</c>.</value>
        public bool IsTaskBlocked 
        {
            // Blocked is stored as the string "Yes". Any other value, including empty or null,
            // reads as not blocked. Clearing the flag writes an empty string, not "No".
            get { return (string)_workItem.Fields["Blocked"].Value == "Yes"; }
            set { _workItem.Fields["Blocked"].Value = value ? "Yes" : ""; }
        }

        /// <summary>
        /// Gets the changed date.
        /// </summary>
        /// <value>The changed date.</value>
        public System.DateTime ChangedDate
        {
            get { return _workItem.ChangedDate; }
        }

        /// <summary>
        /// Gets or sets the title of the information.
        /// </summary>
        /// <value>The information.</value>
        public string Title 
        {
            get { return _workItem.Title; }
            set { _workItem.Title = value; }
        }

        /// <summary>
        /// Gets the HTML description of the work item.
        /// </summary>
        /// <value>The description.</value>
        public string DescriptionHtml
        {
            get
            {
                // Bugs keep their description in Repro Steps. Convert.ToString turns a null field
                // value into an empty string.
                if (_workItem.Type.Name == "Bug")
                {
                    return System.Convert.ToString(_workItem.Fields["Repro Steps"].Value);
                }
                else
                {
                    return _projectTemplate.GetItemDescriptionHtml(_workItem);
                }
            }
        }

        /// <summary>
        /// Gets the acceptance criteria HTML.
        /// </summary>
        /// <value>The acceptance criteria HTML.</value>
        public string AcceptanceCriteriaHtml
        {
            get
            {
                // Some work item types lack this field, so an empty string is returned instead of
                // throwing on the field lookup.
                if (!_workItem.Fields.Contains("Acceptance Criteria"))
                {
                    return "";
                }
                return System.Convert.ToString(_workItem.Fields["Acceptance Criteria"].Value);
            }
        }

        /// <summary>
        /// Gets the stack rank.
        /// </summary>
        /// <value>The stack rank.</value>
        public int StackRank
        {
            get { return _projectTemplate.GetItemPriority(_workItem); }
        }

        /// <summary>
        /// Gets or sets the remaining work.
        /// </summary>
        /// <value>The remaining work.</value>
        public float RemainingWork 
        {
            get { return _projectTemplate.GetTaskRemainingWork(_workItem); }
            // The read goes through the template, but the write goes straight to the Remaining
            // Work field as a double.
            set { _workItem.Fields["Remaining Work"].Value = (double)value; }
        }

        /// <summary>
        /// Gets or sets the completed work.
        /// </summary>
        /// <value>The completed work.</value>
        public float CompletedWork
        {
            // The field name comes from the template. An unset (null) value reads as 0.
            get { return (float)((double?)_workItem.Fields[_projectTemplate.CompletedHoursFieldName].Value ?? 0.0f); }
            set { _workItem.Fields[_projectTemplate.CompletedHoursFieldName].Value = (double)value; }
        }

        /// <summary>
        /// Gets or sets the original estimate.
        /// </summary>
        /// <value>The original estimate.</value>
        public float OriginalEstimate
        {
            get { return (float)((double?)_workItem.Fields[_projectTemplate.OriginalHoursFieldName].Value ?? 0.0f); }
            set { _workItem.Fields[_projectTemplate.OriginalHoursFieldName].Value = (double)value; }
        }

        /// <summary>
        /// Gets or sets the name of the assigned user.
        /// </summary>
        /// <value>The name of the assigned user.</value>
        public string AssignedTo
        {
            // An unassigned item yields null.
            get { return (string)_workItem.Fields["Assigned To"].Value; }
            set { _workItem.Fields["Assigned To"].Value = value; }
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public string State 
        { 
            get { return _workItem.State; }
            set { _workItem.State = value; } 
        }

        /// <summary>
        /// Gets the available states.
        /// </summary>
        /// <value>The states.</value>
        public IEnumerable<string> States
        {
            get 
            {
                // Iterated lazily, so the allowed values are read each time the sequence is
                // enumerated.
                foreach (var state in _workItem.Fields["State"].AllowedValues)
                {
                    yield return (string)state;
                }
            }
        }

        /// <summary>
        /// Gets or sets the reason.
        /// </summary>
        /// <value>The reason.</value>
        public string Reason
        { 
            get { return _workItem.Reason; }
            set { _workItem.Reason = value; } 
        }

        /// <summary>
        /// Gets the available reasons.
        /// </summary>
        /// <value>The reasons.</value>
        public IEnumerable<string> Reasons
        {
            get
            {
                foreach (var reason in _workItem.Fields["Reason"].AllowedValues)
                {
                    yield return (string)reason;
                }
            }
        }

        /// <summary>
        /// Gets the users allowed to assign to.
        /// </summary>
        /// <value>The users.</value>
        public IEnumerable<string> Users
        {
            get
            {
                foreach (var user in _workItem.Fields["Assigned To"].AllowedValues)
                {
                    yield return (string)user;
                }
            }
        }

        /// <summary>
        /// Determines whether the specified target state is valid for the task item.
        /// </summary>
        /// <param name="target">The target state.</param>
        /// <returns>
        ///   <c>true</c> if the specified target state is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool IsTaskTransitionAllowed(TaskState target)
        {
            return _projectTemplate.IsTaskTransitionAllowed(_workItem, target);
        }

        /// <summary>
        /// Gets the linked tasks.
        /// </summary>
        /// <param name="active">if set to <c>true</c> then only gets the active linked taks.</param>
        private WorkItemCollection GetLinkedTasks(bool active)
        {
            // No links gives null, not an empty collection. Callers treat null as nothing to do.
            if (_workItem.WorkItemLinks.Count == 0)
            {
                return null;
            }

            WorkItemCollection tasks;
            try
            {
                System.Text.StringBuilder sb;
               
                // The active query leaves out tasks in Closed, Done or Removed state.
                if (active)
                {
                    // The first link's target opens the ID group. The remaining targets are
                    // appended as OR terms below. Every link is included whatever its type, and
                    // non-task targets are dropped by the Task type filter.
                    sb = new System.Text.StringBuilder(string.Format(
                    "Select [State], [Title], [Remaining Work] From WorkItems Where " +
                    "[Work Item Type] = 'Task' AND " +
                    "[Team Project] = @project AND " +
                    "[State] <> 'Closed' AND " +
                    "[State] <> 'Done' AND " +
                    "[State] <> 'Removed' AND " +
                    "( [ID] = {0} ", 
                     _workItem.WorkItemLinks[0].TargetId));
                }
                else
                {
                    sb = new System.Text.StringBuilder(
                   string.Format(
                    "Select [State], [Title], [Remaining Work] From WorkItems Where " +
                    "[Work Item Type] = 'Task' AND " +
                    "[Team Project] = @project AND " +
                    "( [ID] = {0} ",
                     _workItem.WorkItemLinks[0].TargetId));
                }

                // Starts at 1 because index 0 is already in the opening clause.
                for (int i = 1; i < _workItem.WorkItemLinks.Count; ++i)
                {
                    sb.Append(
                        string.Format(
                        "OR [ID] = '{0}' ", 
                        _workItem.WorkItemLinks[i].TargetId));
                }
                // Closes the ID group, so the OR terms stay inside the AND conditions.
                sb.Append(')');

                // @project is bound to the collection's active project.
                var context = new Dictionary<string, object> { { "project", _collection.ActiveProject } };
               tasks = _collection.Store.Query(sb.ToString(), context);
            }
            catch (System.Exception)
            {
                return null;
            }

            return tasks;
        }

        /// <summary>
        /// Gets the linked tasks.
        /// </summary>
        public IEnumerable<IWorkItemDescriptor> GetLinkedTasks()
        {
            var tasks = this.GetLinkedTasks(false);
            if (tasks == null)
            {
                // Null rather than empty when there are no links or the query failed.
                return null;
            }

            List<WorkItemDescriptor> descriptors = new List<WorkItemDescriptor>();
            foreach (WorkItem wi in tasks)
            {
                // Children get this item's template, not the one looked up from the collection.
                descriptors.Add(new WorkItemDescriptor(wi, _collection, _projectTemplate));
            }

            return descriptors;
        }

        /// <summary>
        /// Sets the iteration of the linked tasks.
        /// </summary>
        /// <param name="active">if set to <c>true</c> then only the active linked tasks will be set.</param>
        /// <param name="iteration">The new iteration.</param>
        public void SetLinkedTasksIteration(bool active, IIterationDescriptor iteration)
        {
            var tasks = GetLinkedTasks(active);
            if (tasks == null)
            {
                return;
            }

            List<WorkItem> modified = new List<WorkItem>();
            foreach (WorkItem wi in tasks)
            {
                // Path and ID both have to be changed in case of multiple team project setup
                if (wi.IterationPath == iteration.Path && wi.IterationId == iteration.Id)
                {
                    continue;
                }
                wi.IterationPath = iteration.Path;
                wi.IterationId = iteration.Id;
                modified.Add(wi);
            }

            // One batch save covers only the tasks whose path or ID actually changed. It is called
            // even when the list is empty.
            _collection.Store.BatchSave(modified.ToArray());
        }

        /// <summary>
        /// Gets or sets the activity.
        /// </summary>
        /// <value>The activity.</value>
        public string Activity
        {
            get { return (string)_workItem.Fields["Activity"].Value; }
            set { _workItem.Fields["Activity"].Value = value; }
        }

        /// <summary>
        /// Gets the activities.
        /// </summary>
        /// <value>The activities.</value>
        public IEnumerable<string> Activities 
        { 
            get
            {
                foreach (var activity in _workItem.Fields["Activity"].AllowedValues)
                {
                    yield return (string)activity;
                }
            }
        }

        /// <summary>
        /// Creates a new task.
        /// </summary>
        /// <returns>Newly created task</returns>
        public IWorkItemDescriptor CreateNewTask()
        {
            // The new task is not saved or linked here. It inherits project, area, iteration and
            // assignee from this item and starts with 0 remaining work.
            var workItemType = _workItem.Project.WorkItemTypes["Task"];
            var newWorkItem = new WorkItem(workItemType);
            newWorkItem.AreaId = _workItem.AreaId;
            newWorkItem.AreaPath = _workItem.AreaPath;
            newWorkItem.IterationId = _workItem.IterationId;
            newWorkItem.IterationPath = _workItem.IterationPath;

            newWorkItem.Fields["Remaining Work"].Value = 0.0;
            newWorkItem.Fields["Assigned To"].Value = _workItem.Fields["Assigned To"].Value;

            // Template initialization runs after the common fields are set, so it can override
            // them.
            _projectTemplate.InitializeTask(newWorkItem);

            return new WorkItemDescriptor(newWorkItem, _collection, _projectTemplate);
        }

        /// <summary>
        /// Adds the children.
        /// </summary>
        /// <param name="child">The children.</param>
        public void AddChild(IWorkItemDescriptor child)
        {
            WorkItemLinkTypeEnd linkChild = _collection.Store.WorkItemLinkTypes.LinkTypeEnds["Child"];
            WorkItemLink workItemLink = new WorkItemLink(linkChild, child.Id);
            // The link exists only on this unsaved item until Save is called on it.
            _workItem.WorkItemLinks.Add(workItemLink);
        }

        /// <summary>
        /// Saves the work item to datasotre.
        /// </summary>
        /// <returns>Saving result</returns>
        public bool Save()
        {
            // An invalid item is reset, discarding every unsaved change made through this
            // descriptor, and false is returned.
            if (_workItem.IsValid())
            {
                _workItem.Save();
                return true;
            }

            _workItem.Reset();
            return false;
        }

        /// <summary>
        /// Removes this task.
        /// </summary>
        public void RemoveTask()
        {
            _projectTemplate.RemoveTask(_workItem);
        }

        /// <summary>
        /// Gets original hours status of the work item.
        /// </summary>
        public bool HasOriginalHours
        {
            get { return _projectTemplate.HasOriginalHours; }
        }

        /// <summary>
        /// Gets completed hours status of the work item.
        /// </summary>
        public bool HasCompletedHours
        {
            get { return _projectTemplate.HasCompletedHours; }
        }

        /// <summary>
        /// Gets blocked status of the work item.
        /// </summary>
        public bool HasBlockedState
        {
            get { return _projectTemplate.HasBlockedState; }
        }
    }
}
