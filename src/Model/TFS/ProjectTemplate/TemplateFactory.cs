using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace ScrumBoard.Model.TFS.ProjectTemplate
{
    /// <summary>
    /// Factory class for project templates
    /// </summary>
    internal static class TemplateFactory
    {
        /// <summary>
        /// Recognizes the template by using the provided work item types.
        /// </summary>
        /// <param name="workItemTypes">The work item types.</param>
        /// <returns>If recognized, the project template; otherwise null</returns>
        public static IProjectTemplate RecognizeTemplate(WorkItemTypeCollection workItemTypes)
        {
            // "User Story" is tested first, so a collection holding both work item types is
            // treated as MSFforAgile. If neither type is present the result is null, and callers
            // must handle that.
            IProjectTemplate template = null;
            if (workItemTypes.Contains("User Story"))
            {
                template = new MSFforAgile();
            }
            else if (workItemTypes.Contains("Product Backlog Item"))
            {
                template = new VSScrum();
            }

            if (template != null)
            {
                // Only a recognized template is initialized, using the same type collection that
                // was used to detect it.
                template.InitializeTemplate(workItemTypes);
            }

            return template;
        }
    }
}
