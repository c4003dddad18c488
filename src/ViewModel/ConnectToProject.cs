/*
 * View model for the connection dialog. ConnectToServer clears the collection list and hands the
 * connection to AsyncExecute. On success, OnConnected builds one ProjectCollectionItem per
 * configured collection, with projects pre-checked from saved settings, and raises Connected with
 * the result. ValidateSettings allows connecting only when the current collection has a checked
 * project. Connect activates that collection and saves the choice. The user and server lists
 * mirror Configuration.Instance and save on each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ScrumBoard.Model;
using System.Windows;

namespace ScrumBoard.ViewModel
{
    class ProjectCollectionItem
    {
        private IProjectCollection _pc;
        public ObservableCollection<ProjectItem> Projects { get; private set; }

        public ProjectCollectionItem(IProjectCollection pc)
        {
            _pc = pc;
            Projects= new ObservableCollection<ProjectItem>(pc.Projects.Select(p => new ProjectItem(p)));
            // Saved selections are looked up by collection name; null means none were saved, and
            // saved names with no matching project are ignored.
            IEnumerable<string> selected = Configuration.Instance.GetSelectedProjects(pc.Name);
            if (selected != null)
            {
                foreach (ProjectItem item in Projects)
                {
                    if (selected.Contains(item.Name))
                    {
                        item.IsSelected = true;
                    }
                }
            }
        }

        public void Activate()
        {
            // The names of checked projects become the collection's selection, which is stored
            // under the collection name and saved together with the active collection.
            _pc.SelectedProjects = Projects.Where(p => p.IsSelected).Select(p => p.Name);
            Configuration.Instance.ActiveCollection = _pc;
            Configuration.Instance.SetSelectedProjects(_pc.Name, _pc.SelectedProjects);
            Configuration.Instance.Save();
        }

        public string Name { get { return _pc.Name; } }
    }

    class ConnectToProject : ViewModelBase
    {
        public event Action<string> Connected;
        bool _canConnect;

        public ObservableCollection<UserCredential> Users { get; private set; }
        public ServerList Servers { get; private set; }
        public ObservableCollection<ProjectCollectionItem> Collections { get; private set; }

        public bool CanConnect 
        {
            get
            {
                return _canConnect;
            }
            set
            {
                _canConnect = value;
                NotifyPropertyChanged("CanConnect");
            }
        }

        /// <summary>
        /// Write-only: choosing a user only changes the configuration's active credential.
        /// </summary>
        public UserCredential ActiveUser { set { Configuration.Instance.ActiveUser = value.Credential; } }

        public ConnectToProject()
        {
            Users = new ObservableCollection<UserCredential>(Configuration.Instance.Credentials.Select(c => new UserCredential(c)));
            Servers = new ServerList();
            Collections = new ObservableCollection<ProjectCollectionItem>();
            CanConnect = false;
        }

        public void AddUser(UserCredential user)
        {
            Users.Add(user);
            Configuration.Instance.Credentials.Add(user.Credential);
            Configuration.Instance.Save();
        }

        public void RemoveUser(UserCredential user)
        {
            Configuration.Instance.Credentials.Remove(user.Credential);
            Users.Remove(user);
            Configuration.Instance.Save();
        }

        /// <summary>
        /// Takes object to fit the AsyncExecute callback; the argument is the server URL string
        /// passed in ConnectToServer.
        /// </summary>
        private string DoConnect(object url)
        {
            return Configuration.Instance.Connect(new Uri((string)url));
        }

        private void OnConnected(string result)
        {
            // A null result means success. After an error message the list stays empty from
            // ConnectToServer, and Connected fires either way.
            if (result == null)
            {
                Collections.Clear();
                foreach (IProjectCollection pc in Configuration.Instance.Collections)
                {
                    Collections.Add(new ProjectCollectionItem(pc));
                }
            }
            if (Connected != null) Connected(result);
        }

        public void ConnectToServer(string url)
        {
            // Old collections are cleared first, so none from a previous server stay selectable
            // while connecting.
            Collections.Clear();
            AsyncExecute(url, DoConnect, OnConnected);
        }

        public void ValidateSettings(ProjectCollectionItem currentCollection)
        {
            if(currentCollection != null)
            {
                // Example: a collection with projects A and B where only B is checked enables
                // Connect; no checked project, or no collection, disables it.
                if (currentCollection.Projects.FirstOrDefault(p => p.IsSelected) != null)
                {
                    CanConnect = true;
                    return;
                }
            }
            CanConnect = false;
        }

        public void Connect(ProjectCollectionItem currentCollection)
        {
            currentCollection.Activate();
        }
    }
}
