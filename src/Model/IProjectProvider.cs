/*
 * Declares a request for the project collections reachable at a server URL with the given network
 * credentials.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace ScrumBoard.Model
{
    interface IProjectProvider
    {
        string RequestProjects(Uri url, NetworkCredential user, List<IProjectCollection> collections);
    }
}
