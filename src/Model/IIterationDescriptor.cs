/*
 * One iteration node with optional start and end dates, a settable calculated start date, an
 * identity and path, and child nodes that form a tree.
 */
using System;
using System.Collections.Generic;

namespace ScrumBoard.Model
{
    interface IIterationDescriptor
    {
        DateTime? StartDate  { get;  set; }
        DateTime? EndDate    { get;  set; }
        DateTime CalculatedStartDate { get; set; }

        IEnumerable<IIterationDescriptor> Children { get; }

        int Id { get; }
        string Name { get; }
        string Path { get; }
    }
}
