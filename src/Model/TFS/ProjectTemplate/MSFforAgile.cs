using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace ScrumBoard.Model.TFS.ProjectTemplate
{
    /// <summary>
    /// Points to a local implementation of methods that access the TFS work item (and 
    /// other aspects of the local model) via an agile approved TFS API.
    /// </summary>
    class MSFforAgile : IProjectTemplate
    {
        /// <summary>
        /// Initialize Project Collection with MSF for Agile template policies and other techincal
        /// requirements.
        /// </summary>
        /// <param name="workItemTypes"></param>
        public void InitializeTemplate(WorkItemTypeCollection workItemTypes)
        {
        }

        /// <summary>
        /// Initialize a newly created task item
        /// </summary>
        /// <param name="wi"></param>
        public void InitializeTask(WorkItem wi)
        {
            // New tasks start with zero estimate and completed work, so GetTaskState reads them as
            // NotStarted until hours are logged.
            wi.State = "Active";
            wi.Reason = "New";
            wi.Fields["Original Estimate"].Value = 0.0;
            wi.Fields["Completed Work"].Value = 0.0;
        }

        /// <summary>
        /// Remove the task.
        /// </summary>
        /// <param name="wi"></param>
        public void RemoveTask(WorkItem wi)
        {
            // Closed with reason Cut: GetTaskState reads this as Completed, and only the reason
            // tells IsTaskRemoved that the task was cut.
            wi.Fields["Remaining Work"].Value = 0.0;
            wi.State = "Closed";
            wi.Reason = "Cut";
        }

        /// <summary>
        /// Return true if the task item is removed.
        /// </summary>
        /// <param name="wi"></param>
        /// <returns></returns>
        public bool IsTaskRemoved(WorkItem wi)
        {
            // Both must match; a Closed task with any other reason is completed, not removed.
            return (wi.State == "Closed" && wi.Reason == "Cut");
        }

        /// <summary>
        /// Set the state of the task item.
        /// </summary>
        /// <param name="wi"></param>
        /// <param name="state"></param>
        public void SetTaskState(WorkItem wi, TaskState state)
        {
            TaskState current = GetTaskState(wi);

            // NotStarted to InProgress has no branch. No field is written, and the task reads
            // InProgress only once Completed Work is nonzero.
            if ((current == TaskState.InProgress && state == TaskState.Completed) ||
                (current == TaskState.NotStarted && state == TaskState.Completed))
            {
                wi.Fields["Remaining Work"].Value = 0.0;
                wi.State = "Closed";
                wi.Reason = "Completed";
            }

            else if (current == TaskState.Completed && state == TaskState.InProgress)
            {
                // The Reactivated reason is what makes GetTaskState return InProgress even with
                // zero completed work.
                wi.State = "Active";
                wi.Reason = "Reactivated";
            }
        }

        /// <summary>
        /// Get the state of the item.
        /// </summary>
        /// <param name="wi"></param>
        /// <returns></returns>
        public TaskState GetTaskState(WorkItem wi)
        {
            if (wi.State == "Closed")
            {
                return TaskState.Completed;
            }

            // Tested before the hours check, so a reactivated task with no logged work still reads
            // InProgress.
            if (wi.State == "Active" && wi.Reason == "Reactivated")
            {
                return TaskState.InProgress;
            }

            object completed = wi.Fields["Completed Work"].Value;

            // The field must hold a boxed double. Example: 1.5 gives InProgress, while 0 or null
            // gives NotStarted.
            if (completed != null && (double)completed != 0)
            {
                return TaskState.InProgress;
            }

            return TaskState.NotStarted;
        }

        /// <summary>
        /// Get task remaining work
        /// </summary>
        /// <param name="wi"></param>
        /// <returns></returns>
        public float GetTaskRemainingWork(WorkItem wi)
        {
            object v = wi.Fields["Remaining Work"].Value;

            // Falls back to the original estimate while remaining work is unset. Example:
            // Remaining Work null and Original Estimate 8 give 8f; if both are null the result
            // is 0.
            if (v == null)
            {
                v = wi.Fields["Original Estimate"].Value;
            }

            return (float)((double)(v == null ? 0.0 : v));
        }

        /// <summary>
        /// Determine if the requested task state transition is supported by the current process template
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool IsTaskTransitionAllowed(WorkItem wi, TaskState target)
        {
            TaskState current = GetTaskState(wi);

            // Unlike VSScrum, NotStarted may go straight to Completed, and InProgress cannot
            // return to NotStarted.
            if ((current == TaskState.NotStarted && target == TaskState.InProgress) ||
                (current == TaskState.NotStarted && target == TaskState.Completed) ||
                (current == TaskState.InProgress && target == TaskState.Completed) ||
                (current == TaskState.Completed && target == TaskState.InProgress))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the Description field of the work item
        /// </summary>
        /// <param name="wi"></param>
        /// <returns></returns>
        public string GetItemDescriptionHtml(WorkItem wi)
        {
            // Plain text is HTML-encoded and wrapped in a pre block so its line breaks are kept,
            // while word-wrap lets long lines break.
            return "<pre style='word-wrap:break-word;font-family:sans-serif';>" + System.Net.WebUtility.HtmlEncode(wi.Description) + "</pre>";
        }

        /// <summary>
        /// Get the priority of the backlog item
        /// </summary>
        /// <param name="wi"></param>
        /// <returns></returns>
        public int GetItemPriority(WorkItem wi)
        {
            object priority = wi.Fields["Stack Rank"].Value;
            int    rank;

            // A missing or non-integer Stack Rank becomes int.MaxValue, which sorts last in
            // ascending order.
            if ((priority != null) && int.TryParse(priority.ToString(), out rank))
            {
                return rank;
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Get the items in the product backlog (all iterations but the current one).
        /// </summary>
        /// <param name="store"></param>
        /// <param name="projectName"></param>
        /// <param name="bugs"></param>
        /// <returns></returns>
        public WorkItemCollection GetProductBacklog(WorkItemStore store, string projectName, string iterationPath, bool bugs)
        {
            string typePB             = bugs ? "'Bug'" : "'User Story'";

            // Product backlog here means every open item outside the given iteration, including
            // other iterations and the root. Closed and Resolved items are left out.
            StringBuilder wiqlWIs = new StringBuilder(string.Format("Select [Title] From WorkItems Where ( ( [Work Item Type] = {0}) AND [Team Project] = @project AND [Iteration Path] <> @iteration AND [State] <> 'Closed' AND [State] <> 'Resolved' )",
                                                                     typePB)); // where we are sure that item type is field

            Dictionary<string, object> context = new Dictionary<string, object>();
            context.Add("project", projectName);
            context.Add("iteration", iterationPath);

            try
            {
                // A failed query returns null rather than throwing.
                return store.Query(wiqlWIs.ToString(), context);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the items in the backlog of the given iteration.
        /// </summary>
        /// <param name="store"></param>
        /// <param name="projectName"></param>
        /// <param name="bugs"></param>
        /// <returns></returns>
        public WorkItemCollection GetIterationBacklog(WorkItemStore store, string projectName, string iterationPath, bool bugs)
        {
            string typePB = bugs ? "'Bug'" : "'User Story'";

            // This is an exact path match, so items in child iterations are not included.
            StringBuilder wiqlWIs = new StringBuilder(string.Format("Select [Title] From WorkItems Where ( ( [Work Item Type] = {0}) AND [Team Project] = @project AND [Iteration Path] = @iteration AND [State] <> 'Closed' AND [State] <> 'Resolved' )",
                                                                     typePB)); // where we are sure that item type is field

            Dictionary<string, object> context = new Dictionary<string, object>();
            context.Add("project", projectName);
            context.Add("iteration", iterationPath);

            try
            {
                return store.Query(wiqlWIs.ToString(), context);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True if the process template has an 'Original Estimate' of work
        /// </summary>
        public bool HasOriginalHours
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True if the process template has a 'Completed Work' field
        /// </summary>
        public bool HasCompletedHours
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True if the process template has a blocked task state. 
        /// </summary>
        public bool HasBlockedState
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The name of the field used to hold 'Original Estimate'
        /// </summary>
        public string OriginalHoursFieldName
        {
            // These names are fixed, unlike VSScrum, which probes the task type's fields.
            get
            {
                return "Original Estimate";
            }
        }

        /// <summary>
        /// The name of the field used to hold 'Completed Work'
        /// </summary>
        public string CompletedHoursFieldName
        {
            get
            {
                return "Completed Work";
            }
        }
    }
}
