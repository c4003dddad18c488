// Stand-in for the TFS client and server: a work item, its fields, links and revisions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// A client copy of a work item. Changes stay in the copy until Save; Reset drops them.
    /// </summary>
    public sealed class WorkItem
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _changed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> _draft;
        private StoredItem _stored;

        /// <summary>
        /// A new, unsaved item in the root iteration and area of the type's project.
        /// </summary>
        public WorkItem(WorkItemType type) : this(type, null)
        {
        }

        internal WorkItem(StoredItem stored) : this(stored.Type, stored)
        {
        }

        private WorkItem(WorkItemType type, StoredItem stored)
        {
            Type = type;
            _stored = stored;
            _draft = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "Work Item Type", type.Name }, { "Team Project", type.Project.Name },
                { "Iteration Path", type.Project.Name }, { "Iteration ID", type.Project.Id },
                { "Area Path", type.Project.Name }, { "Area ID", type.Project.Id }
            };
            Fields = new FieldCollection(type, _values, _changed);
            // A plain Collection here, unlike the library, whose WorkItemLinks is a
            // WorkItemLinkCollection.
            WorkItemLinks = new Collection<WorkItemLink>();
            Reset();
        }

        public WorkItemType Type { get; private set; }
        public FieldCollection Fields { get; private set; }
        public Collection<WorkItemLink> WorkItemLinks { get; private set; }

        public Project Project
        {
            get { return Type.Project; }
        }

        public ReadOnlyCollection<Revision> Revisions
        {
            get { return (_stored == null ? new List<Revision>() : _stored.Revisions).AsReadOnly(); }
        }

        public int Id
        {
            get { return (int?)Get("ID") ?? 0; }
        }

        public DateTime ChangedDate
        {
            get { return (DateTime?)Get("Changed Date") ?? default(DateTime); }
        }

        public string Title
        {
            get { return (string)Get("Title"); }
            set { Fields["Title"].Value = value; }
        }

        public string Description
        {
            get { return (string)Get("Description"); }
            set { Fields["Description"].Value = value; }
        }

        public string State
        {
            get { return (string)Get("State"); }
            set { Fields["State"].Value = value; }
        }

        public string Reason
        {
            get { return (string)Get("Reason"); }
            set { Fields["Reason"].Value = value; }
        }

        public string IterationPath
        {
            get { return (string)Get("Iteration Path"); }
            set { Fields["Iteration Path"].Value = value; }
        }

        public int IterationId
        {
            get { return (int?)Get("Iteration ID") ?? 0; }
            set { Fields["Iteration ID"].Value = value; }
        }

        public string AreaPath
        {
            get { return (string)Get("Area Path"); }
            set { Fields["Area Path"].Value = value; }
        }

        public int AreaId
        {
            get { return (int?)Get("Area ID") ?? 0; }
            set { Fields["Area ID"].Value = value; }
        }

        private object Get(string name)
        {
            object value;
            return _values.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// False for an empty title, a value its field does not allow, an iteration the project
        /// lacks or a link to an item that was never saved.
        /// </summary>
        public bool IsValid()
        {
            bool iterationKnown = string.Equals(IterationPath, Project.Name, StringComparison.OrdinalIgnoreCase)
                || Project.FindIteration(IterationPath) != null;
            lock (Project.Collection)
            {
                return !string.IsNullOrWhiteSpace(Title) && iterationKnown
                    && Type.FieldDefinitions.All(f => Fields[f.Name].IsAllowed)
                    && WorkItemLinks.All(l => Project.Collection.Items.ContainsKey(l.TargetId));
            }
        }

        /// <summary>
        /// Stores the changed fields and new links (a new item gets the next free id) and adds a
        /// revision. Changed Date becomes now unless the caller set it.
        /// </summary>
        public void Save()
        {
            if (!IsValid())
            {
                // An invalid item gives InvalidOperationException in this stub, unlike the
                // library, which throws ValidationException from Save.
                throw new InvalidOperationException("The work item is not valid and cannot be saved.");
            }
            CollectionSetup collection = Project.Collection;
            lock (collection)
            {
                if (_stored == null)
                {
                    _values["ID"] = collection.NextItemId();
                    _stored = new StoredItem(Type, new Dictionary<string, object>(_values, StringComparer.OrdinalIgnoreCase));
                    collection.Items.Add(Id, _stored);
                }
                else
                {
                    foreach (string name in _changed)
                    {
                        _stored.Values[name] = _values[name];
                    }
                }
                if (!_changed.Contains("Changed Date"))
                {
                    _stored.Values["Changed Date"] = DateTime.Now;
                }
                foreach (WorkItemLink link in WorkItemLinks)
                {
                    if (!_stored.Links.Any(l => l.LinkTypeEnd == link.LinkTypeEnd && l.TargetId == link.TargetId))
                    {
                        _stored.Links.Add(link);
                    }
                }
                // Only ID, Changed Date and the edited fields are written by a save here, unlike a
                // real server, which also sets fields such as Rev, Changed By and Created Date.
                _stored.Revisions.Add(new Revision(Type, new Dictionary<string, object>(_stored.Values, StringComparer.OrdinalIgnoreCase)));
                Reset();
            }
        }

        /// <summary>
        /// Goes back to the values and links of the last save (or of creation).
        /// </summary>
        public void Reset()
        {
            _values.Clear();
            _changed.Clear();
            WorkItemLinks.Clear();
            foreach (var field in _stored == null ? _draft : _stored.Values)
            {
                _values[field.Key] = field.Value;
            }
            if (_stored != null)
            {
                foreach (WorkItemLink link in _stored.Links)
                {
                    WorkItemLinks.Add(link);
                }
            }
        }
    }

    /// <summary>
    /// The fields of a work item's type over its values; those of a revision cannot be set.
    /// </summary>
    public sealed class FieldCollection
    {
        private readonly WorkItemType _type;
        internal readonly Dictionary<string, object> Values;
        internal readonly HashSet<string> Changed;

        internal FieldCollection(WorkItemType type, Dictionary<string, object> values, HashSet<string> changed)
        {
            _type = type;
            Values = values;
            Changed = changed;
        }

        public bool Contains(string name)
        {
            return _type.FieldDefinitions.Contains(name);
        }

        /// <summary>
        /// Throws for a field the type does not have.
        /// </summary>
        public Field this[string name]
        {
            get { return new Field(this, _type.FieldDefinitions[name]); }
        }
    }

    public sealed class Field
    {
        private readonly FieldCollection _owner;

        internal Field(FieldCollection owner, FieldDefinition definition)
        {
            _owner = owner;
            FieldDefinition = definition;
        }

        public FieldDefinition FieldDefinition { get; private set; }

        public string Name
        {
            get { return FieldDefinition.Name; }
        }

        public ReadOnlyCollection<string> AllowedValues
        {
            get { return FieldDefinition.AllowedValues; }
        }

        public object Value
        {
            get
            {
                object value;
                return _owner.Values.TryGetValue(Name, out value) ? value : null;
            }
            set
            {
                if (_owner.Changed == null)
                {
                    throw new InvalidOperationException("A revision cannot be changed.");
                }
                _owner.Values[Name] = value;
                _owner.Changed.Add(Name);
            }
        }

        /// <summary>
        /// An empty value is always allowed.
        /// </summary>
        internal bool IsAllowed
        {
            get
            {
                string text = Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
                return string.IsNullOrEmpty(text) || AllowedValues.Count == 0 || AllowedValues.Contains(text);
            }
        }
    }

    /// <summary>
    /// The field values of one save.
    /// </summary>
    public sealed class Revision
    {
        internal Revision(WorkItemType type, Dictionary<string, object> values)
        {
            Fields = new FieldCollection(type, values, null);
        }

        public FieldCollection Fields { get; private set; }
    }

    public sealed class WorkItemLink
    {
        public WorkItemLink(WorkItemLinkTypeEnd linkTypeEnd, int targetId)
        {
            LinkTypeEnd = linkTypeEnd;
            TargetId = targetId;
        }

        public WorkItemLinkTypeEnd LinkTypeEnd { get; private set; }
        public int TargetId { get; private set; }
    }
}
