using System;
using System.Collections.Generic;

namespace ScrumBoard.Model.Demo
{
    /// <summary>
    /// Provides descriptive information for a Demo iteration.
    /// </summary>
    class IterationDescriptor : IIterationDescriptor
    {
        /// <summary>
        /// Shared across all instances: ids start at 1 and follow creation order for the life of
        /// the process.
        /// </summary>
        static int _id = 1;

        private DateTime? _startDate;
        private DateTime? _endDate;

        /// <summary>
        /// Create an iteration descriptor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="path"></param>
        public IterationDescriptor(string name, string path)
        {
            Name = name;
            Path = path;
            Id = _id++;

            Children = new List<IIterationDescriptor>();
        }

        /// <summary>
        /// StartDate and EndDate may be null; only CalculatedStartDate requires a start date.
        /// </summary>
        public DateTime? StartDate
        {
            get
            {
                return _startDate;
            }

            set
            {
                _startDate = value;
            }
        }

        /// <summary>
        /// End date of this iteration 
        /// </summary>
        public DateTime? EndDate
        {
            get
            {
                return _endDate;
            }

            set
            {
                _endDate = value;
            }
        }

        /// <summary>
        /// The start date of this iteration.
        /// </summary>
        public DateTime CalculatedStartDate
        {
            get
            {
                // Throws InvalidOperationException when StartDate has not been set.
                return (DateTime)_startDate;
            }

            set
            {
            }
        }

        /// <summary>
        /// The child iterations of this iteration.
        /// </summary>
        public IEnumerable<IIterationDescriptor> Children { get; private set; }

        /// <summary>
        /// The identity of the iteration
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// The name of the iteration
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The path of the iteration
        /// </summary>
        public string Path { get; private set; }
    }
}
