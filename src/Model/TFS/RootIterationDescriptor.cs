/*
 * Iteration descriptor standing for a team project's root: its identity and path come from the
 * project, it has no child iterations, and its dates, length and remaining hours keep their
 * defaults unless set.
 */
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace ScrumBoard.Model.TFS
{
    class RootIterationDescriptor : IIterationDescriptor
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime CalculatedStartDate
        {
            get;
            set;
        }
        public float MaxRemainingHours { get; set; }
        public int LengthDays { get; private set; }
        public IEnumerable<IIterationDescriptor> Children { get; private set; }
        public int Id { get; private set; }
        public string Name { get; private set; }
        public string Path { get; private set; }

        public RootIterationDescriptor(Project project)
        {
            Id = project.Id;
            Name = project.Name;
            // Path is just the project name, so a project named Alpha gives the root path Alpha.
            Path = project.Name;
            Children = new List<IIterationDescriptor>();
        }
    }
}
