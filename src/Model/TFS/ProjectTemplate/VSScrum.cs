using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace ScrumBoard.Model.TFS.ProjectTemplate
{
    /// <summary>
    /// Points to a local implementation of methods that access the TFS work item (and 
    /// other aspects of the local model) via an agile 'Visual Studio' scrum API.
    /// </summary>
    class VSScrum : IProjectTemplate
    {
        /// <summary>
        /// Initialize Project Collection with VSScrum template policies and other techincal
        /// requirements.
        /// </summary>
        /// <param name="workItemTypes"></param>
        public void InitializeTemplate(WorkItemTypeCollection workItemTypes)
        {
            // The preferred field name is probed first, then the alternate. The first one found is
            // used for reading and writing original hours.
            if (workItemTypes["Task"].FieldDefinitions.Contains("Original Estimate"))
            {
                HasOriginalHours = true;
                OriginalHoursFieldName = "Original Estimate";
            }

            // Correct for VS2010 Beta2
            else if (workItemTypes["Task"].FieldDefinitions.Contains("TandIOriginalEstimate"))
            {
                HasOriginalHours = true;
                OriginalHoursFieldName = "TandIOriginalEstimate";
            }

            else
            {
                // OriginalHoursFieldName is left unset, so callers must check HasOriginalHours
                // before using the name.
                HasOriginalHours = false;
            }


            if (workItemTypes["Task"].FieldDefinitions.Contains("Completed Work"))
            {
                HasCompletedHours = true;
                CompletedHoursFieldName = "Completed Work";
            }

            // Correct for VS2010 Beta2
            else if (workItemTypes["Task"].FieldDefinitions.Contains("TandICompleted"))
            {
                HasCompletedHours = true;
                CompletedHoursFieldName = "TandICompleted";
            }

            else
            {
                // As above, CompletedHoursFieldName is only meaningful when HasCompletedHours is
                // true.
                HasCompletedHours = false;
            }
        }

        /// <summary>
        /// Initialize a newly created task item
        /// </summary>
        /// <param name="wi"></param>
        public void InitializeTask(WorkItem wi)
        {
            // Same starting state and reason as the demo Scrum task.
            wi.State = "To Do";
            wi.Reason = "New task";
        }

        /// <summary>
        /// Remove the task.
        /// </summary>
        /// <param name="wi"></param>
        public void RemoveTask(WorkItem wi)
        {
            // Written as a double to match the cast in GetTaskRemainingWork.
            wi.Fields["Remaining Work"].Value = 0.0;
            wi.State = "Removed";
            wi.Reason = "Removed from the backlog";
        }

        /// <summary>
        /// Return true if the task item is removed.
        /// </summary>
        /// <param name="wi"></param>
        /// <returns></returns>
        public bool IsTaskRemoved(WorkItem wi)
        {
            // Only the state matters here; MSFforAgile also needs a reason.
            return (wi.State == "Removed");
        }

        /// <summary>
        /// Set the state of the task item.
        /// </summary>
        /// <param name="wi"></param>
        /// <param name="state"></param>
        public void SetTaskState(WorkItem wi, TaskState state)
        {
            // The move is picked from the derived current state, and pairs not listed leave the
            // item unchanged. The pairs are the ones IsTaskTransitionAllowed accepts.
            TaskState current = GetTaskState(wi);

            if ((current == TaskState.NotStarted) && (state == TaskState.InProgress))
            {
                wi.State = "In Progress";
                wi.Reason = "Work started";
            }

            else if ((current == TaskState.InProgress) && (state == TaskState.Completed))
            {
                wi.Fields["Remaining Work"].Value = 0.0;
                wi.State = "Done";
                wi.Reason = "Work finished";
            }

            else if ((current == TaskState.InProgress) && (state == TaskState.NotStarted))
            {
                wi.State = "To Do";
                wi.Reason = "Work stopped";
            }

            else if ((current == TaskState.Completed) && (state == TaskState.InProgress))
            {
                wi.State = "In Progress";
                wi.Reason = "Additional work found";
            }

        }

        /// <summary>
        /// Get the state of the item.
        /// </summary>
        /// <param name="wi"></param>
        /// <returns></returns>
        public TaskState GetTaskState(WorkItem wi)
        {
            // Removed reads as Completed, so removed tasks appear with finished ones.
            if (wi.State == "Done" || wi.State == "Removed")
            {
                return TaskState.Completed;
            }

            if (wi.State == "In Progress")
            {
                return TaskState.InProgress;
            }

            // Any other state, such as "To Do", reads as NotStarted.
            return TaskState.NotStarted;
        }

        /// <summary>
        /// Get task remaining work
        /// </summary>
        /// <param name="wi"></param>
        /// <returns></returns>
        public float GetTaskRemainingWork(WorkItem wi)
        {
            object value = wi.Fields["Remaining Work"].Value;
            // The field must hold a boxed double, and null reads as 0. Example: 3.5 gives 3.5f,
            // while a boxed int would throw InvalidCastException.
            return (float)((double)(value == null ? 0.0 : value));
        }

        /// <summary>
        /// Determine if the requested task state transition is supported by the current process template
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool IsTaskTransitionAllowed(WorkItem wi, TaskState target)
        {
            // Checked first because Removed reads as Completed, and Completed to InProgress would
            // otherwise be allowed.
            if (IsTaskRemoved(wi))
            {
                return false;
            }

            TaskState current = GetTaskState(wi);

            if ((current == TaskState.NotStarted && target == TaskState.InProgress) ||
                (current == TaskState.InProgress && target == TaskState.Completed) ||
                (current == TaskState.InProgress && target == TaskState.NotStarted) ||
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
            // An empty field gives an empty text.
            return Convert.ToString(wi.Fields["Description HTML"].Value);
        }

        /// <summary>
        /// Get the priority of the backlog item
        /// </summary>
        /// <param name="wi"></param>
        /// <returns></returns>
        public int GetItemPriority(WorkItem wi)
        {
            object priority = wi.Fields["Backlog Priority"].Value;
            int    rank;

            // A missing or non-integer priority becomes int.MaxValue, so ascending sorts put
            // unranked items last. Example: "12" gives 12, while "1.5" gives 2147483647.
            if ((priority != null) && int.TryParse(priority.ToString(), out rank))
            {
                return rank;
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Get the items in the product backlog (the project's root iteration).
        /// </summary>
        /// <param name="store"></param>
        /// <param name="projectName"></param>
        /// <param name="bugs"></param>
        /// <returns></returns>
        public WorkItemCollection GetProductBacklog(WorkItemStore store, string projectName, string iterationPath, bool bugs)
        {
            // Only these fixed literals are formatted into the WIQL text. Project and iteration go
            // in as @ parameters through the context.
            string typePB             = bugs ? "'Bug'" : "'Product Backlog Item'";

            // The project name is compared as the iteration path, so only items on the project's
            // root iteration are returned. Done and Removed items are left out.
            StringBuilder wiqlWIs = new StringBuilder(string.Format("Select [Title] From WorkItems Where ( ( [Work Item Type] = {0}) AND [Team Project] = @project AND [Iteration Path] = @project AND [State] <> 'Done' AND [State] <> 'Removed' )",
                                                                     typePB)); // where we are sure that item type is field

            Dictionary<string, object> context = new Dictionary<string, object>();
            context.Add("project", projectName);

            try
            {
                // A failed query returns null rather than throwing, so callers must handle null.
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
            string typePB = bugs ? "'Bug'" : "'Product Backlog Item'";

            // This is an exact path match, so items in child iterations are not included.
            StringBuilder wiqlWIs = new StringBuilder(string.Format("Select [Title] From WorkItems Where ( ( [Work Item Type] = {0}) AND [Team Project] = @project AND [Iteration Path] = @iteration AND [State] <> 'Done' AND [State] <> 'Removed' )",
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
            get;
            private set;
        }

        /// <summary>
        /// True if the process template has a 'Completed Work' hours
        /// </summary>
        public bool HasCompletedHours
        {
            get;
            private set;
        }

        /// <summary>
        /// True if the process template supports a Blocked state
        /// </summary>
        public bool HasBlockedState 
        {
            get
            {
                // Always true for this template.
                return true;
            }
        }

        /// <summary>
        /// The name of the field used for the 'Original Estimate'
        /// </summary>
        public string OriginalHoursFieldName
        {
            get;
            private set;
        }

        /// <summary>
        /// The name of the field used for the 'Completed Work'
        /// </summary>
        public string CompletedHoursFieldName
        {
            get;
            private set;
        }
    }
}
