using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ScrumBoard.Model.Demo
{
    /// <summary>
    /// Describes a demo WorkItem
    /// </summary>
    [DataContract]
    class WorkItemDescriptor : IWorkItemDescriptor
    {
        /// <summary>
        /// Cached iteration. It is not serialized, so after loading it is rebuilt from
        /// IterationPath on first read.
        /// </summary>
        private IIterationDescriptor _iteration;

        /// <summary>
        /// Create a new WorkItemDescriptor
        /// </summary>
        /// <param name="template"></param>
        /// <param name="id"></param>
        /// <param name="parentId"></param>
        public WorkItemDescriptor(ProcessTemplateType template, int id, int parentId)
        {
            // Every item made through this constructor is a Task; nothing in this class sets any
            // other ItemType.
            ItemType = WorkItemType.Task;
            Template = template;
            Id = id;
            ParentId = parentId;
            _iteration = null;
        }

        /// <summary>
        /// Not a DataMember. After deserialization it must be assigned before Iteration,
        /// GetLinkedTasks, SetLinkedTasksIteration, CreateNewTask, AddChild or Save are used, since
        /// each of them dereferences it.
        /// </summary>
        public ProjectCollection Collection { get; set; }

        /// <summary>
        /// Currently active ProcessTemplate.
        /// </summary>
        [DataMember(Order = 0)]
        public ProcessTemplateType Template { get; private set; }

        /// <summary>
        /// WorkItemType of this item 
        /// </summary>
        [DataMember(Order = 1)]
        public WorkItemType ItemType { get; private set; }

        /// <summary>
        /// Project name of this item. 
        /// </summary>
        [DataMember(Order = 2)]
        public string Project { get; private set; }

        /// <summary>
        /// The local path of the item's iteration
        /// </summary>
        [DataMember(Order = 3)]
        public string IterationPath { get; set; }

        /// <summary>
        /// IterationItem this item resides in
        /// </summary>
        public IIterationDescriptor Iteration
        {
            get
            {
                // Looked up once and then cached. A null lookup result is not cached, so the
                // lookup repeats on the next read. Assigning IterationPath directly does not clear
                // the cache.
                if (_iteration == null)
                {
                    _iteration = Collection.FindIteration(IterationPath);
                }
                return _iteration;
            }
            set
            {
                // Keeps IterationPath in step so the serialized path matches. The value must not
                // be null because its Path is read.
                _iteration = value;
                IterationPath = value.Path;
            }
        }

        /// <summary>
        /// The id of the item
        /// </summary>
        [DataMember(Order = 4)]
        public int Id { get; private set; }

        /// <summary>
        /// Gets or sets the task state (converts TFS states to local names)
        /// </summary>
        public TaskState TaskState
        {
            get
            {
                // The Agile item has no in-progress state, so progress is inferred from logged
                // hours. Example: State "Active" with CompletedWork 2 gives InProgress; with 0 it
                // gives NotStarted.
                if (Template == ProcessTemplateType.Agile)
                {
                    if (State == "Closed") return TaskState.Completed;
                    if (CompletedWork != 0) return TaskState.InProgress;
                    return TaskState.NotStarted;
                }

                if (Template == ProcessTemplateType.Scrum)
                {
                    // Removed counts as Completed, so removed tasks sit with finished ones.
                    // IsTaskTransitionAllowed keeps them from being moved back.
                    if (State == "Done" || State == "Removed") return TaskState.Completed;
                    if (State == "In Progress") return TaskState.InProgress;
                    return TaskState.NotStarted;
                }

                // Any other template reads every task as NotStarted.
                return TaskState.NotStarted;
            }

            // In order to ensure that MSF Agile behaves logically the system needs to appear to 
            // have a state transition which is not actually reflected on TFS.  Hence the move to 
            // completed will move through in-progress, but then set a state which is considered
            // completed.

            set
            {
                // The move is chosen from the derived current state. Any pair not listed below
                // leaves State, Reason and RemainingWork unchanged.
                TaskState current = TaskState;

                if (Template == ProcessTemplateType.Agile)
                {
                    // Agile writes nothing for NotStarted to InProgress. The task reads InProgress
                    // only once CompletedWork is nonzero.
                    if ((current == TaskState.InProgress && value == TaskState.Completed) ||
                        (current == TaskState.NotStarted && value == TaskState.Completed))
                    {
                        // A completed task keeps no remaining work.
                        RemainingWork = 0;
                        State = "Closed";
                        Reason = "Completed";
                    }

                    else if (current == TaskState.Completed && value == TaskState.InProgress)
                    {
                        State = "Active";
                        Reason = "Reactivated";
                    }
                }

                else if (Template == ProcessTemplateType.Scrum)
                {
                    // Scrum moves use the same state and reason pairs as VSScrum.SetTaskState.
                    if (current == TaskState.NotStarted && value == TaskState.InProgress)
                    {
                        State = "In Progress";
                        Reason = "Work started";
                    }

                    else if (current == TaskState.InProgress && value == TaskState.Completed)
                    {
                        RemainingWork = 0;
                        State = "Done";
                        Reason = "Work finished";
                    }

                    else if (current == TaskState.InProgress && value == TaskState.NotStarted)
                    {
                        State = "To Do";
                        Reason = "Work stopped";
                    }

                    else if (current == TaskState.Completed && value == TaskState.InProgress)
                    {
                        State = "In Progress";
                        Reason = "Additional work found";
                    }
                }

            }

        }

        /// <summary>
        /// The id of the primary (parent) item
        /// </summary>
        [DataMember(Order = 5)]
        public int ParentId { get; private set; }

        /// <summary>
        /// True if the task has been removed.
        /// </summary>
        public bool IsTaskRemoved
        {
            get
            {
                // This test is not gated by Template. Either the Agile pair written by RemoveTask
                // ("Closed" with "Cut") or the Scrum state "Removed" counts as removed.
                return ((State == "Closed" && Reason == "Cut") || State == "Removed");
            }
        }

        /// <summary>
        /// True if the task can be removed (delete button visible). 
        /// </summary>
        public bool CanRemoveTask
        {
            get
            {
                // Removed Scrum tasks read as Completed, so they cannot be removed a second time.
                return (TaskState != TaskState.Completed);
            }
        }

        /// <summary>
        /// True if the task is blocked.
        /// </summary>
        public bool IsTaskBlocked { get; set; }

        /// <summary>
        /// True if the item is a bug.
        /// </summary>
        public bool IsBug { get { return false; } }

        /// <summary>
        /// Date on which particular fields were changed
        /// </summary>
        public DateTime ChangedDate
        {
            get
            {
                // Always today's date, whatever edits the item has had.
                return DateTime.Today;
            }
        }

        /// <summary>
        /// The title of the item (i.e. the story or task requirement).
        /// </summary>
        [DataMember(Order = 6)]
        public string Title { get; set; }

        /// <summary>
        /// Get the Description field of the item as specially formatted Html.  Floating elements (such as images)
        /// are displayed to the right of the product backlog item.
        /// </summary>
        [DataMember(Order = 7)]
        public string DescriptionHtml { get; private set; }

        /// <summary>
        /// Get the Acceptance Criteria field of the item as specially formatted Html. Floating elements (such as images)
        /// are displayed to the right of the product backlog item.
        /// </summary>
        [DataMember(Order = 8)]
        public string AcceptanceCriteriaHtml { get; private set; }

        /// <summary>
        /// StepsToReproduce (bugs only)
        /// </summary>
        public string StepsToReproduce { get; private set; }

        /// <summary>
        /// The stack ranking/priority of the item.  This value can be used for sorting multiple items.
        /// </summary>
        [DataMember(Order = 9)]
        public int StackRank { get; private set; }

        /// <summary>
        /// The remaining work associated with an item.  This field is only meaningful for stories (or bugs)
        /// and tasks.
        /// </summary>
        [DataMember(Order = 10)]
        public float RemainingWork { get; set; }

        /// <summary>
        /// The completed work associated with an item.  This field is only meaningful for stories (or bugs)
        /// and tasks.
        /// </summary>
        [DataMember(Order = 11)]
        public float CompletedWork { get; set; }

        /// <summary>
        /// The original estimated work associated with an item.  This field is only meaninful for stories (or bugs)
        /// and tasks.
        /// </summary>
        [DataMember(Order = 12)]
        public float OriginalEstimate { get; set; }

        /// <summary>
        /// The name of the person the item is assigned to.
        /// </summary>
        [DataMember(Order = 13)]
        public string AssignedTo { get; set; }

        /// <summary>
        /// The state of the work item.  This stores the TFS state and not the TaskState.
        /// </summary>
        [DataMember(Order = 14)]
        public string State { get; set; }

        /// <summary>
        /// List of States this item (or any of its tasks) can be assigned at any given time.
        /// </summary>
        public IEnumerable<string> States
        {
            get
            {
                // This is an iterator. It is rebuilt on every enumeration and is empty for a
                // template other than Agile or Scrum.
                if (Template == ProcessTemplateType.Agile)
                {
                    yield return "Active";
                    yield return "Closed";
                    yield return "Resolved";
                }
                else if (Template == ProcessTemplateType.Scrum)
                {
                    yield return "Approved";
                    yield return "New";
                    yield return "Removed";
                }
            }
        }

        /// <summary>
        /// Reason why this item is currently in this state.
        /// </summary>
        [DataMember(Order = 15)]
        public string Reason { get; set; }

        /// <summary>
        /// List of possible reasons for being in the current state.
        /// </summary>
        public IEnumerable<string> Reasons
        {
            get
            {
                if (Template == ProcessTemplateType.Agile)
                {
                    yield return "Abandoned";
                    yield return "Acceptance tests fail";
                    yield return "Acceptance tests pass";
                    yield return "Closed in error";
                    yield return "Code complete and unit tests pass";
                    yield return "New";
                    yield return "Out of scope";
                    yield return "Reintroduced in Scope";
                    yield return "Rejected";
                }
                else if (Template == ProcessTemplateType.Scrum)
                {
                    yield return "Additional work found";
                    yield return "Approved by the Product Owner";
                    yield return "Commitment made by the team";
                    yield return "New backlog item";
                    yield return "Reconsidering backlog item";
                    yield return "Removed from the backlog";
                    yield return "Work finished";
                    yield return "Work stopped";
                }
            }
        }

        /// <summary>
        /// List of users/people on the project.
        /// </summary>
        public IEnumerable<string> Users { get { return DemoConstants.Users; } }

        /// <summary>
        /// The activity of the described item (N/I).
        /// </summary>
        [DataMember(Order = 16)]
        public string Activity { get; set; }

        /// <summary>
        /// List of possible activities of the described item.
        /// </summary>
        public IEnumerable<string> Activities { get { return DemoConstants.Activities; } }

        /// <summary>
        /// Determine if the requested task state transition is supported by the current process template
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool IsTaskTransitionAllowed(TaskState target)
        {
            // Decided from the derived current state, the same way the TaskState setter decides.
            TaskState current = TaskState;

            if (Template == ProcessTemplateType.Agile)
            {
                if ((current == TaskState.NotStarted && target == TaskState.InProgress) ||
                    (current == TaskState.NotStarted && target == TaskState.Completed) ||
                    (current == TaskState.InProgress && target == TaskState.Completed) ||
                    (current == TaskState.Completed && target == TaskState.InProgress))
                {
                    return true;
                }

                return false;
            }

            if (Template == ProcessTemplateType.Scrum)
            {
                // Checked first because a removed task reads as Completed, and Completed to
                // InProgress is otherwise allowed.
                if (IsTaskRemoved)
                {
                    return false;
                }


                if ((current == TaskState.NotStarted && target == TaskState.InProgress) ||
                    (current == TaskState.InProgress && target == TaskState.Completed) ||
                    (current == TaskState.InProgress && target == TaskState.NotStarted) ||
                    (current == TaskState.Completed && target == TaskState.InProgress))
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Get any linked tasks associated with the described (PBI, bug) item.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IWorkItemDescriptor> GetLinkedTasks()
        {
            return Collection.GetTasks(Id, false);
        }

        /// <summary>
        /// Re-assign any linked tasks to a new iteration (as a result of drag/drop).
        /// </summary>
        /// <param name="active"></param>
        /// <param name="iteration"></param>
        public void SetLinkedTasksIteration(bool active, IIterationDescriptor iteration)
        {
            // For demo tasks the Iteration setter also updates IterationPath.
            IEnumerable<IWorkItemDescriptor> tasks = Collection.GetTasks(Id, active);

            foreach (IWorkItemDescriptor task in tasks)
            {
                task.Iteration = iteration;
            }
        }

        /// <summary>
        /// Create a new task for the described (PBI, bug) item.  The item is not written to TFS
        /// until it is saved.
        /// </summary>
        /// <returns></returns>
        public IWorkItemDescriptor CreateNewTask()
        {
            // Id 0 marks an unsaved item, and Save draws a real id. The parent is this item.
            WorkItemDescriptor item = new WorkItemDescriptor(Template, 0, Id);

            item.Collection  = Collection;
            // The new task inherits this item's iteration and assignee. Reading Iteration here
            // needs Collection to be set.
            item.Iteration   = Iteration;
            item.RemainingWork = 0;
            item.AssignedTo  = AssignedTo;

            // Initial states match MSFforAgile.InitializeTask and VSScrum.InitializeTask. With
            // CompletedWork 0, an Agile task reads NotStarted.
            if (Template == ProcessTemplateType.Agile)
            {
                item.State           = "Active";
                item.Reason          = "New";
                item.OriginalEstimate = 0;
                item.CompletedWork    = 0;
            }

            else if (Template == ProcessTemplateType.Scrum)
            {
                item.State = "To Do";
                item.Reason = "New task";
            }

            return item;
        }

        /// <summary>
        /// Called to add a child item to the item.
        /// </summary>
        /// <param name="child"></param>
        public void AddChild(IWorkItemDescriptor child)
        {
            // The child must be a demo WorkItemDescriptor; any other implementation throws
            // InvalidCastException.
            Collection.AddWorkItem((WorkItemDescriptor)child);
        }

        /// <summary>
        /// Write any modifications made to the work item to TFS.
        /// </summary>
        public bool Save()
        {
            // Blocks the calling thread for one second on every save.
            Thread.Sleep(1000);

            // Only an unsaved item takes a new id, so repeated saves keep the first one.
            if (Id == 0)
            {
                Id = Collection.NextWorkItemId;
            }

            return true;
        }

        /// <summary>
        /// Remove the task.
        /// </summary>
        public void RemoveTask()
        {
            // Both templates zero remaining work. The State and Reason pairs below are what
            // IsTaskRemoved tests.
            RemainingWork = 0;

            if (Template == ProcessTemplateType.Agile)
            {
                State   = "Closed";
                Reason  = "Cut";
            }

            else if (Template == ProcessTemplateType.Scrum)
            {
                State  = "Removed";
                Reason = "Removed from the backlog";
            }           
        }

        /// <summary>
        /// True if the process template has an 'Original Estimate' of work
        /// </summary>
        public bool HasOriginalHours
        {
            get
            {
                return Template == ProcessTemplateType.Agile;
            }
        }

        /// <summary>
        /// True if the process template has a 'Completed Work' hours
        /// </summary>
        public bool HasCompletedHours
        {
            get
            {
                return Template == ProcessTemplateType.Agile;
            }
        }

        /// <summary>
        /// True if the process template supports a Blocked state
        /// </summary>
        public bool HasBlockedState
        {
            get
            {
                return Template == ProcessTemplateType.Scrum;
            }
        }

        /// <summary>
        /// The kind of a demo work item.
        /// </summary>
        public enum WorkItemType
        {
            /// <summary>
            /// DataContractSerializer writes enum values by member name, so renaming a member
            /// breaks previously saved demo data.
            /// </summary>
            UserStory = 0,
            Task = 1
        }
    }
}
