// Stand-in for the TFS client and server: what an administrator sets up on a server. This is not
// part of the client API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace TeamFoundation.StandIn
{
    /// <summary>
    /// A server in this process, found by its address.
    /// </summary>
    public sealed class ServerSetup
    {
        private static readonly Dictionary<string, ServerSetup> Servers = new Dictionary<string, ServerSetup>(StringComparer.OrdinalIgnoreCase);

        private readonly List<NetworkCredential> _accounts = new List<NetworkCredential>();
        internal readonly List<CollectionSetup> Collections = new List<CollectionSetup>();

        private ServerSetup() { }

        /// <summary>
        /// Whether the signed-in Windows user is let in when no credential is given.
        /// </summary>
        public bool AcceptsWindowsUser { get; set; }

        /// <summary>
        /// Starts an empty server at the address, in place of any server there.
        /// </summary>
        public static ServerSetup Register(Uri address)
        {
            var server = new ServerSetup();
            lock (Servers)
            {
                Servers[Key(address)] = server;
            }
            return server;
        }

        internal static ServerSetup Find(Uri address)
        {
            ServerSetup server;
            lock (Servers)
            {
                return Servers.TryGetValue(Key(address), out server) ? server : null;
            }
        }

        // With or without the closing slash, an address names the same server.
        private static string Key(Uri address)
        {
            return address.GetLeftPart(UriPartial.Path).TrimEnd('/');
        }

        public void AddAccount(string userName, string password, string domain)
        {
            _accounts.Add(new NetworkCredential(userName, password, domain));
        }

        /// <summary>
        /// Same user and domain (ignoring case) and the same password.
        /// </summary>
        internal bool Accepts(NetworkCredential credential)
        {
            return credential != null && _accounts.Any(a =>
                string.Equals(a.UserName, credential.UserName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(a.Domain ?? "", credential.Domain ?? "", StringComparison.OrdinalIgnoreCase) &&
                a.Password == credential.Password);
        }

        public CollectionSetup AddCollection(string name)
        {
            var collection = new CollectionSetup(name);
            Collections.Add(collection);
            return collection;
        }
    }

    /// <summary>
    /// A project collection: its projects and the work items they share.
    /// </summary>
    public sealed class CollectionSetup
    {
        internal readonly Guid Id = Guid.NewGuid();
        internal readonly string Name;
        internal readonly List<Project> Projects = new List<Project>();
        internal readonly Dictionary<int, StoredItem> Items = new Dictionary<int, StoredItem>();
        private int _lastItemId;
        private int _lastNodeId;

        internal CollectionSetup(string name)
        {
            Name = name;
        }

        internal int NextItemId()
        {
            return ++_lastItemId;
        }

        internal int NextNodeId()
        {
            return ++_lastNodeId;
        }

        public ProjectSetup AddProject(string name)
        {
            var project = new Project(this, NextNodeId(), name);
            Projects.Add(project);
            return new ProjectSetup(project);
        }

        /// <summary>
        /// Makes the second item a child of the first.
        /// </summary>
        public void AddLink(int parentId, int childId)
        {
            lock (this)
            {
                if (!Items.ContainsKey(childId))
                {
                    throw new ArgumentException("No work item " + childId + ".");
                }
                Items[parentId].Links.Add(new WorkItemLink(WorkItemLinkTypeEnd.Child, childId));
            }
        }
    }

    public sealed class ProjectSetup
    {
        private readonly Project _project;

        internal ProjectSetup(Project project)
        {
            _project = project;
        }

        /// <summary>
        /// Adds a type with the fields every type has; Field adds more.
        /// </summary>
        public TypeSetup AddType(string name)
        {
            var type = new WorkItemType(_project, name);
            _project.Types.Add(type);
            return new TypeSetup(type);
        }

        /// <summary>
        /// Adds the iteration at a path below the project, such as @"Release 1\Sprint 1", with
        /// any missing parents, and returns its id.
        /// </summary>
        public int AddIteration(string path)
        {
            List<Node> level = _project.Iterations;
            string fullPath = _project.Name;
            Node node = null;
            foreach (string name in path.Split('\\'))
            {
                fullPath += "\\" + name;
                node = level.FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
                if (node == null)
                {
                    node = new Node(_project.Collection.NextNodeId(), name, fullPath);
                    level.Add(node);
                }
                level = node.Children;
            }
            return node.Id;
        }

        /// <summary>
        /// Saves a new work item in an iteration below the project (null: the project itself)
        /// with the given field values, as a client would.
        /// </summary>
        public WorkItem AddWorkItem(string type, string title, string iteration, IDictionary<string, object> fields)
        {
            var item = new WorkItem(_project.WorkItemTypes[type]);
            item.Title = title;
            if (iteration != null)
            {
                item.IterationPath = _project.Name + "\\" + iteration;
                Node node = _project.FindIteration(item.IterationPath);
                item.IterationId = node == null ? 0 : node.Id;
            }
            if (fields != null)
            {
                foreach (var field in fields)
                {
                    item.Fields[field.Key].Value = field.Value;
                }
            }
            item.Save();
            return item;
        }
    }

    public sealed class TypeSetup
    {
        private readonly WorkItemType _type;

        internal TypeSetup(WorkItemType type)
        {
            _type = type;
        }

        /// <summary>
        /// Adds a field with the values it allows (none: any value), or sets those of a field
        /// the type has, such as State.
        /// </summary>
        public TypeSetup Field(string name, params string[] allowedValues)
        {
            _type.Define(name, allowedValues);
            return this;
        }
    }

    /// <summary>
    /// A work item as the server holds it: its last saved values, links and revisions.
    /// </summary>
    internal sealed class StoredItem
    {
        internal readonly WorkItemType Type;
        internal readonly Dictionary<string, object> Values;
        internal readonly List<WorkItemLink> Links = new List<WorkItemLink>();
        internal readonly List<Revision> Revisions = new List<Revision>();

        internal StoredItem(WorkItemType type, Dictionary<string, object> values)
        {
            Type = type;
            Values = values;
        }
    }
}
