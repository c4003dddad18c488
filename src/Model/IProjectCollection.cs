/*
 * Exposes one project collection on a server: its projects, users, activities and iteration tree,
 * the active project, iteration and project selection, and queries for the product backlog, the
 * iteration backlog and the active iteration's burndown.
 */
using System.Collections.Generic;


namespace ScrumBoard.Model
{
    interface IProjectCollection
    {
        string Name { get; }
        string ActiveProject { get; set; }

        string Server { get; }
        IEnumerable<string> Projects { get; }
        IEnumerable<IIterationDescriptor> Iterations { get; }
        IIterationDescriptor RootIteration { get; }
        
        IEnumerable<string> SelectedProjects { get; set; }

        IEnumerable<string> Users { get; }
        IEnumerable<string> Activities { get; }

        IIterationDescriptor ActiveIteration { get; set; }

        IIterationDescriptor FindIteration(string path);
        IEnumerable<IWorkItemDescriptor> GetProductBacklog();
        IEnumerable<IWorkItemDescriptor> GetIterationBacklog();
        
        float[] GetActiveIterationBurndown();
    }
}
