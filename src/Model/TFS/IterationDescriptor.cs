/*
 * Wraps a TFS work item tracking Node as an iteration descriptor and builds the whole child tree
 * eagerly by recursing over ChildNodes in the constructor. Id, Name and Path are read live from
 * the node, while the three dates are plain values that other code fills in.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System;
using System.Collections.Generic;

namespace ScrumBoard.Model.TFS
{
	class IterationDescriptor : IIterationDescriptor
	{
		private Node _node;
		private DateTime? _startDate, _endDate;

		public DateTime? StartDate
		{
			get { return _startDate; }
			set { _startDate = value; }
		}

		public DateTime? EndDate
		{
			get { return _endDate; }
			set { _endDate = value; }
		}

		/// <summary>
		/// Stays DateTime.MinValue until something assigns it.
		/// </summary>
		public DateTime CalculatedStartDate
		{
			get;
			set;
		}

		public IEnumerable<IIterationDescriptor> Children { get; private set; }

		public int Id
		{
			get { return _node.Id; }
		}

		public string Name
		{
			get { return _node.Name; }
		}

		public string Path
		{
			get { return _node.Path; }
		}

		public IterationDescriptor(Node node)
		{
			_node = node;
			var children = new List<IIterationDescriptor>();
			foreach (Node child in _node.ChildNodes)
				children.Add(new IterationDescriptor(child));
			Children = children;
		}
	}
}
