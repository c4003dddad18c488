/*
 * Keeps the dialog's list of server URLs in step with Configuration.Instance.Servers, shows each
 * one as its AbsoluteUri string and saves the configuration after each add or remove.
 */
using System;
using System.Linq;
using ScrumBoard.Model;
using System.Collections.ObjectModel;

namespace ScrumBoard.ViewModel
{
    class ServerList
    {
        public ObservableCollection<string> Servers { get; private set; }

        public ServerList()
        {
            Servers =  new ObservableCollection<string>(
                Configuration.Instance.Servers.Select(url => url.AbsoluteUri));
        }

        public  void AddServer(string url)
        {
            // url must parse as an absolute URI, otherwise new Uri throws before anything is added.
            Uri uri = new Uri(url);
            Servers.Add(uri.AbsoluteUri);
            Configuration.Instance.Servers.Add(uri);
            Configuration.Instance.Save();
        }

        public  void RemoveServer(string url)
        {
            // url must match the shown AbsoluteUri string for the list entry to be removed.
            Servers.Remove(url);
            Configuration.Instance.Servers.Remove(new Uri(url));
            Configuration.Instance.Save();
        }
    }
}
