using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System;

namespace ScrumBoard.Model.TFS
{
    /// <summary>
    /// Gibt jeweils den Benutzer zurück, der gerade aktiv ist. Verhindert, dass bei einem Credential Problem
    /// ewig nachgefragt wird.
    /// </summary>
    class TfsCredential: ICredentials
    {
        /// <summary>
        /// The same credential is returned for every URI and authentication type.
        /// </summary>
        private NetworkCredential _credential;

        public TfsCredential(NetworkCredential credential)
        {
            _credential = credential;
        }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return _credential;
        }
    }

    /// <summary>
    /// Stellt die Credentials des aktuellen Benutzers zur Verfügung. Hier gibt es einiges an Problemen bei TFS 2010,
    /// da beim ersten Access das Passwort immer abgefragt wird, und das auch immer für Windows User. Damit das nicht so oft
    /// passiert wird ein mögliches LogIn Attempt festgehalten, damit das System das dann nicht noch mehrmals versucht
    /// </summary>
    class TfsCredentialsProvider: ICredentialsProvider
    {
        TfsCredential _credential;

        public TfsCredentialsProvider(NetworkCredential credential)
        {
            // credential must not be null. For the default user name _credential stays null, so
            // GetCredentials returns null and a prompt follows.
            if (credential.UserName != InternalConfig.DefaultUserName)
            {
                _credential = new TfsCredential(credential);
            }
        }

        public ICredentials GetCredentials(Uri uri, ICredentials failedCredentials)
        {
            // A rejected stored credential is never offered again. This prevents a retry loop with
            // the same failing user.
            if (failedCredentials is TfsCredential)
            {
                // Credential not valid for retrieving the projects. Returning null to force an user prompt
                return null;
            }
            else
            {
                // Return the stored credential; it is null for the default user name,
                // which also leads to a user prompt
                return _credential;
            }
        }

        public void NotifyCredentialsAuthenticated(Uri uri)
        {
        }
    }

    /// <summary>
    /// Stellt über das Model die Projektverwaltung zur Verfügung, hinsichtlich der Tfs Implementierung
    /// </summary>
    class ProjectProvider: IProjectProvider
    {
        public string RequestProjects(Uri url, NetworkCredential user, List<IProjectCollection> collections)
        {
            // Cleared first, so on any error the list is left empty.
            collections.Clear();
            TfsConfigurationServer configSvr = null;
            ReadOnlyCollection<CatalogNode> collectionNodes = null;
            try
            {
                configSvr = new TfsConfigurationServer(url, new TfsCredentialsProvider(user));
                configSvr.EnsureAuthenticated();
                // false means non-recursive: only the direct project collection children are
                // queried.
                collectionNodes = configSvr.CatalogNode.QueryChildren(
                                                            new Guid[] { CatalogResourceTypes.ProjectCollection }, false,
                                                            CatalogQueryOptions.None);

                // eine TeamProject ist ein CatalogNode, hat aber nur noch ein Child (http://msdn.microsoft.com/en-us/library/dd997021.aspx)
                // alle genau eines vom gleichen Typ
            }
            catch (Exception ex)
            {
                // The exception message is the error result. A null return means success.
                return ex.Message;
            }
            // Runs outside the try, so exceptions from building a ProjectCollection propagate to
            // the caller.
            foreach (CatalogNode collectionNode in collectionNodes)
            {
                collections.Add(new ProjectCollection(configSvr, collectionNode));
            }

            return null;
        }
    }
}
