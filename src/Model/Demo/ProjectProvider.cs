/*
 * Demo project provider: after a one-second delay it replaces the caller's list with a single
 * collection named Demo and returns null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace ScrumBoard.Model.Demo
{
    class ProjectProvider: IProjectProvider
    {
        public string RequestProjects(Uri url, NetworkCredential user, List<IProjectCollection> collections)
        {
            collections.Clear();
            Thread.Sleep(1000);
            collections.Add(new ProjectCollection("Demo"));
            return null;
        }
    }
}
