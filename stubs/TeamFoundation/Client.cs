// Stand-in for the TFS client and server: connecting to a server, signing in and its catalog.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.Client
{
    /// <summary>
    /// Gives the credentials to sign in with; failedCredentials is the one the server just refused.
    /// </summary>
    public interface ICredentialsProvider
    {
        ICredentials GetCredentials(Uri uri, ICredentials failedCredentials);

        void NotifyCredentialsAuthenticated(Uri uri);
    }

    /// <summary>
    /// A connection to the server registered at an address.
    /// </summary>
    public sealed class TfsConfigurationServer
    {
        private readonly Uri _uri;
        private readonly ICredentialsProvider _provider;
        private ServerSetup _server;

        public TfsConfigurationServer(Uri uri, ICredentialsProvider credentialsProvider)
        {
            _uri = uri;
            _provider = credentialsProvider;
        }

        public string Name
        {
            get { return _uri.Host; }
        }

        /// <summary>
        /// Signs in once: each credential the provider gives is checked against the server's
        /// accounts; no credential means the signed-in Windows user.
        /// </summary>
        public void EnsureAuthenticated()
        {
            if (_server != null)
            {
                return;
            }
            ServerSetup server = ServerSetup.Find(_uri);
            if (server == null)
            {
                throw new WebException("Unable to connect to this Team Foundation Server: " + _uri + ". No server answers at this address.");
            }
            ICredentials failed = null;
            // The provider is asked at most three times.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                ICredentials credentials = _provider.GetCredentials(_uri, failed);
                bool accepted = credentials == null
                    ? server.AcceptsWindowsUser
                    : server.Accepts(credentials.GetCredential(_uri, "Basic"));
                if (accepted)
                {
                    _provider.NotifyCredentialsAuthenticated(_uri);
                    _server = server;
                    return;
                }
                if (credentials == null)
                {
                    break;
                }
                failed = credentials;
            }
            throw new UnauthorizedAccessException("You are not authorized to access " + _uri + " (401 Unauthorized).");
        }

        /// <summary>
        /// The root of the catalog: one node per collection, each with its team projects.
        /// </summary>
        public CatalogNode CatalogNode
        {
            get
            {
                EnsureAuthenticated();
                return new CatalogNode(Guid.Empty, "", null, _server.Collections.Select(c =>
                    new CatalogNode(CatalogResourceTypes.ProjectCollection, c.Name,
                        new Dictionary<string, string> { { "InstanceId", c.Id.ToString() } },
                        c.Projects.Select(p => new CatalogNode(CatalogResourceTypes.TeamProject, p.Name, null, null)))));
            }
        }

        public TfsTeamProjectCollection GetTeamProjectCollection(Guid collectionId)
        {
            EnsureAuthenticated();
            CollectionSetup collection = _server.Collections.FirstOrDefault(c => c.Id == collectionId);
            if (collection == null)
            {
                throw new ArgumentException("No project collection has the id " + collectionId + ".");
            }
            return new TfsTeamProjectCollection(collection);
        }
    }

    /// <summary>
    /// A project collection; its only service is the work item store.
    /// </summary>
    public sealed class TfsTeamProjectCollection
    {
        private readonly WorkItemStore _store;

        internal TfsTeamProjectCollection(CollectionSetup collection)
        {
            Name = collection.Name;
            _store = new WorkItemStore(collection);
        }

        public string Name { get; private set; }

        /// <summary>
        /// The WorkItemStore, or null for any other service.
        /// </summary>
        public T GetService<T>()
        {
            return _store is T service ? service : default(T);
        }
    }
}

namespace Microsoft.TeamFoundation.Framework.Common
{
    public static class CatalogResourceTypes
    {
        public static readonly Guid ProjectCollection = new Guid("8d03ec02-803e-452b-a1c1-a93de94ca0bb");
        public static readonly Guid TeamProject = new Guid("c2dff978-1bc7-4f2c-b0c1-186f4fb7d567");
    }

    public enum CatalogQueryOptions
    {
        None
    }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    public sealed class CatalogResource
    {
        internal CatalogResource(Guid type, string displayName, IDictionary<string, string> properties)
        {
            ResourceTypeIdentifier = type;
            DisplayName = displayName;
            Properties = properties ?? new Dictionary<string, string>();
        }

        public Guid ResourceTypeIdentifier { get; private set; }
        public string DisplayName { get; private set; }
        public IDictionary<string, string> Properties { get; private set; }
    }

    public sealed class CatalogNode
    {
        private readonly List<CatalogNode> _children;

        internal CatalogNode(Guid type, string displayName, IDictionary<string, string> properties, IEnumerable<CatalogNode> children)
        {
            Resource = new CatalogResource(type, displayName, properties);
            _children = children == null ? new List<CatalogNode>() : children.ToList();
        }

        public CatalogResource Resource { get; private set; }

        /// <summary>
        /// The children of the given resource types; with recurse, their descendants too.
        /// </summary>
        public ReadOnlyCollection<CatalogNode> QueryChildren(IEnumerable<Guid> resourceTypes, bool recurse, CatalogQueryOptions queryOptions)
        {
            var found = new List<CatalogNode>();
            foreach (CatalogNode child in _children)
            {
                if (resourceTypes.Contains(child.Resource.ResourceTypeIdentifier))
                {
                    found.Add(child);
                }
                if (recurse)
                {
                    found.AddRange(child.QueryChildren(resourceTypes, true, queryOptions));
                }
            }
            return found.AsReadOnly();
        }
    }
}

namespace Microsoft.TeamFoundation.Server
{
    // Only declared: the program never reads the group security service.
    public interface IGroupSecurityService2
    {
        Identity ReadIdentity(SearchFactor factor, string factorValue, QueryMembership queryMembership);

        Identity[] ReadIdentities(SearchFactor factor, string[] factorValues, QueryMembership queryMembership);
    }

    public sealed class Identity
    {
        public string DisplayName { get; set; }
        public string[] Members { get; set; }
    }

    public enum SearchFactor
    {
        Sid,
        AccountName
    }

    public enum QueryMembership
    {
        None,
        Expanded
    }
}
