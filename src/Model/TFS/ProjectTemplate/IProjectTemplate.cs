/*
 * Declares the operations a process template supplies for work items: setup from a collection of
 * work item types, reading and changing a task's state, remaining work, description and priority,
 * and backlog queries. It also reports which hour fields and states the template offers.
 */
using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace ScrumBoard.Model.TFS.ProjectTemplate
{
    interface IProjectTemplate
    {
        void InitializeTemplate(WorkItemTypeCollection workItemTypes);

        void InitializeTask(WorkItem wi);

        void RemoveTask(WorkItem wi);

        Boolean IsTaskRemoved(WorkItem wi);

        void SetTaskState(WorkItem wi, TaskState state);

        TaskState GetTaskState(WorkItem wi);

        float GetTaskRemainingWork(WorkItem wi);

        bool IsTaskTransitionAllowed(WorkItem wi, TaskState target);

        string GetItemDescriptionHtml(WorkItem wi);

        int GetItemPriority(WorkItem wi);

        /// <summary>
        /// The bugs flag is passed through to the implementation, which decides how it shapes the
        /// query.
        /// </summary>
        WorkItemCollection GetProductBacklog(WorkItemStore store, string projectName, string iterationPath, bool bugs);

        WorkItemCollection GetIterationBacklog(WorkItemStore store, string projectName, string iterationPath, bool bugs);

        /// <summary>
        /// Pairs with OriginalHoursFieldName, just as HasCompletedHours pairs with
        /// CompletedHoursFieldName.
        /// </summary>
        bool HasOriginalHours { get; }

        bool HasCompletedHours { get; }

        bool HasBlockedState { get; }

        string OriginalHoursFieldName { get; }

        string CompletedHoursFieldName { get; }
    }
}
