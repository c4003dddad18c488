// Stand-in for the TFS client and server: the work item store, projects, types and iterations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// The work items of one collection, as its server holds them.
    /// </summary>
    public sealed class WorkItemStore
    {
        private readonly CollectionSetup _collection;

        internal WorkItemStore(CollectionSetup collection)
        {
            _collection = collection;
        }

        public NamedCollection<Project> Projects
        {
            get { return new NamedCollection<Project>(_collection.Projects, p => p.Name); }
        }

        /// <summary>
        /// Every field of the collection's types, each allowing what any type allows.
        /// </summary>
        public NamedCollection<FieldDefinition> FieldDefinitions
        {
            get
            {
                var fields = _collection.Projects.SelectMany(p => p.WorkItemTypes).SelectMany(t => t.FieldDefinitions)
                    .GroupBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(g => new FieldDefinition(g.Key, g.SelectMany(f => f.AllowedValues).Distinct()));
                return new NamedCollection<FieldDefinition>(fields.ToList(), f => f.Name);
            }
        }

        public WorkItemLinkTypeCollection WorkItemLinkTypes
        {
            get { return WorkItemLinkTypeCollection.Instance; }
        }

        /// <summary>
        /// Runs a WIQL query; each item found is a fresh copy of what was last saved.
        /// </summary>
        public WorkItemCollection Query(string wiql, IDictionary context)
        {
            NamedCollection<FieldDefinition> fields = FieldDefinitions;
            Func<IDictionary<string, object>, bool> where = Wiql.Parse(wiql, context, fields.Contains);
            lock (_collection)
            {
                return new WorkItemCollection(_collection.Items.Values.Where(i => where(i.Values)).Select(i => new WorkItem(i)).ToList());
            }
        }

        /// <summary>
        /// Saves each item in turn through its own Save and returns nothing. A TFS store's
        /// BatchSave instead returns an array of BatchSaveError for the items it could not save.
        /// </summary>
        public void BatchSave(WorkItem[] workItems)
        {
            foreach (WorkItem item in workItems)
            {
                item.Save();
            }
        }
    }

    public sealed class Project
    {
        internal readonly CollectionSetup Collection;
        internal readonly List<WorkItemType> Types = new List<WorkItemType>();
        internal readonly List<Node> Iterations = new List<Node>();

        internal Project(CollectionSetup collection, int id, string name)
        {
            Collection = collection;
            Id = id;
            Name = name;
            WorkItemTypes = new WorkItemTypeCollection(Types);
            IterationRootNodes = Iterations.AsReadOnly();
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public WorkItemTypeCollection WorkItemTypes { get; private set; }
        public ReadOnlyCollection<Node> IterationRootNodes { get; private set; }

        /// <summary>
        /// The iteration node at a full path, or null; the root (the project's own path) has none.
        /// </summary>
        internal Node FindIteration(string path)
        {
            return Find(Iterations, path);
        }

        private static Node Find(IEnumerable<Node> nodes, string path)
        {
            foreach (Node node in nodes)
            {
                Node found = string.Equals(node.Path, path, StringComparison.OrdinalIgnoreCase) ? node : Find(node.Children, path);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// An iteration; its path starts with the project name, as work items' Iteration Path does.
    /// </summary>
    public sealed class Node
    {
        internal readonly List<Node> Children = new List<Node>();

        internal Node(int id, string name, string path)
        {
            Id = id;
            Name = name;
            Path = path;
            ChildNodes = Children.AsReadOnly();
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public string Path { get; private set; }
        public ReadOnlyCollection<Node> ChildNodes { get; private set; }
    }

    public sealed class WorkItemType
    {
        // Fields every type has.
        private static readonly string[] SystemFields =
        {
            "ID", "Title", "Description", "State", "Reason", "Work Item Type", "Team Project",
            "Iteration Path", "Iteration ID", "Area Path", "Area ID", "Changed Date"
        };

        private readonly List<FieldDefinition> _fields = new List<FieldDefinition>();

        internal WorkItemType(Project project, string name)
        {
            Project = project;
            Name = name;
            FieldDefinitions = new NamedCollection<FieldDefinition>(_fields, f => f.Name);
            foreach (string field in SystemFields)
            {
                Define(field, new string[0]);
            }
        }

        public string Name { get; private set; }
        public Project Project { get; private set; }
        public NamedCollection<FieldDefinition> FieldDefinitions { get; private set; }

        /// <summary>
        /// Adds a field, or replaces the allowed values of one it has.
        /// </summary>
        internal void Define(string name, IEnumerable<string> allowedValues)
        {
            _fields.RemoveAll(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            _fields.Add(new FieldDefinition(name, allowedValues));
        }
    }

    /// <summary>
    /// A field; no allowed values means any value is allowed.
    /// </summary>
    public sealed class FieldDefinition
    {
        internal FieldDefinition(string name, IEnumerable<string> allowedValues)
        {
            Name = name;
            AllowedValues = allowedValues.ToList().AsReadOnly();
        }

        public string Name { get; private set; }
        public ReadOnlyCollection<string> AllowedValues { get; private set; }
    }

    public sealed class WorkItemLinkTypeEnd
    {
        internal static readonly WorkItemLinkTypeEnd Child = new WorkItemLinkTypeEnd("Child");

        private WorkItemLinkTypeEnd(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public sealed class WorkItemLinkTypeCollection
    {
        internal static readonly WorkItemLinkTypeCollection Instance = new WorkItemLinkTypeCollection();

        private WorkItemLinkTypeCollection()
        {
            // Only the Child end is listed here. A TFS server's link type ends also include
            // others, such as Parent and Related.
            LinkTypeEnds = new NamedCollection<WorkItemLinkTypeEnd>(new[] { WorkItemLinkTypeEnd.Child }, e => e.Name);
        }

        public NamedCollection<WorkItemLinkTypeEnd> LinkTypeEnds { get; private set; }
    }

    /// <summary>
    /// A read-only list whose items are also found by name, ignoring case.
    /// </summary>
    public class NamedCollection<T> : ReadOnlyCollection<T> where T : class
    {
        private readonly Func<T, string> _name;

        internal NamedCollection(IList<T> items, Func<T, string> name) : base(items)
        {
            _name = name;
        }

        public bool Contains(string name)
        {
            return this.Any(i => string.Equals(_name(i), name, StringComparison.OrdinalIgnoreCase));
        }

        public T this[string name]
        {
            get
            {
                T item = this.FirstOrDefault(i => string.Equals(_name(i), name, StringComparison.OrdinalIgnoreCase));
                if (item == null)
                {
                    // An unknown name throws KeyNotFoundException here. A TFS
                    // FieldDefinitionCollection throws FieldDefinitionNotExistException instead.
                    throw new KeyNotFoundException("'" + name + "' does not exist.");
                }
                return item;
            }
        }
    }

    public sealed class WorkItemTypeCollection : NamedCollection<WorkItemType>
    {
        internal WorkItemTypeCollection(IList<WorkItemType> items) : base(items, t => t.Name) { }
    }

    public sealed class WorkItemCollection : ReadOnlyCollection<WorkItem>
    {
        internal WorkItemCollection(IList<WorkItem> items) : base(items) { }
    }
}
