/*
 * Defines the task states a board column can show and the work item contract the view models use:
 * editable fields with their allowed values, task linking and creation, iteration moves, saving
 * and removal.
 */
using System;
using System.Collections.Generic;

namespace ScrumBoard.Model
{
    /// <summary>
    /// TaskContainer builds one task group for each of these three values.
    /// </summary>
    public enum TaskState
    {
        NotStarted,
        InProgress,
        Completed
    }

    interface IWorkItemDescriptor
    {
        IIterationDescriptor Iteration { get; set; }
        
        int Id {get;}

        TaskState TaskState { get; set; }
        bool IsTaskRemoved { get; }
        bool CanRemoveTask { get; }

        bool IsTaskBlocked { get; set; }
        
        DateTime ChangedDate { get; }
        string Title { get; set; }
        string DescriptionHtml { get; }
        string AcceptanceCriteriaHtml { get; }

        int StackRank { get; }
        
        float RemainingWork   { get; set; }
        float CompletedWork   { get; set; }
        float OriginalEstimate { get; set; }
        
        string AssignedTo { get; set; }
        string State { get; set; }
        IEnumerable<string> States { get; }

        string Reason { get; set; }
        IEnumerable<string> Reasons { get; }

        IEnumerable<string> Users { get; }

        string Activity { get; set; }
        IEnumerable<string> Activities { get; }

        bool HasOriginalHours { get; }
        bool HasCompletedHours { get; }
        bool HasBlockedState { get; }

        bool IsTaskTransitionAllowed(TaskState target);
        IEnumerable<IWorkItemDescriptor> GetLinkedTasks();
        /// <summary>
        /// TaskContainer passes true to move only the active linked tasks and false to move all of
        /// them, together with the parent's new iteration.
        /// </summary>
        void SetLinkedTasksIteration(bool active, IIterationDescriptor iteration);
        IWorkItemDescriptor CreateNewTask();
        void AddChild(IWorkItemDescriptor child);
        /// <summary>
        /// Returns false on failure, and TaskContainer then raises EventLogManager's save-error
        /// notification.
        /// </summary>
        bool Save();

        void RemoveTask();
    }
}
