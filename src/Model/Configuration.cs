/*
 * Holds the application settings as one shared instance that wraps an InternalConfig store. Scalar
 * flags are kept as strings in its Settings dictionary and are parsed again on every read. The
 * collections, such as window state, credentials, servers and iteration dates, are returned as the
 * same objects, so callers edit them in place. Per collection, it records which projects are
 * selected and a stored iteration path for each project. Connect picks a project provider, and
 * nothing is written to storage until Save is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ScrumBoard.Model
{
	class Configuration
	{
		private static Configuration _instance = new Configuration();

		private List<IProjectCollection> _collections;
		private InternalConfig _config;
		private IProjectProvider _pp;

		public bool IsShowBugs
		{
			// Every read parses the stored string, so a value that Boolean.Parse cannot read
			// throws here instead of falling back to a default.
			get { return Boolean.Parse(_config.Settings["ShowBugs"]); }
			set { _config.Settings["ShowBugs"] = value.ToString(); }
		}

		public int TaskZoomLevel
		{
			get { return Int32.Parse(_config.Settings["TaskZoomLevel"]); }
			set { _config.Settings["TaskZoomLevel"] = value.ToString(); }
		}

		public bool IsShowRemovedTasks
		{
			get { return Boolean.Parse(_config.Settings["ShowRemovedTasks"]); }
			set { _config.Settings["ShowRemovedTasks"] = value.ToString(); }
		}

		public bool IsFunnyAppearanceEnabled
		{
			get { return Boolean.Parse(_config.Settings["FunnyAppearance"]); }
			set { _config.Settings["FunnyAppearance"] = value.ToString(); }
		}

		//address of the version file that the update check downloads
		public string VersionUri
		{
			get { return _config.Settings["VersionUri"]; }
			set { _config.Settings["VersionUri"] = value; }
		}

		public Dictionary<string, double> WindowState
		{
			get { return _config.WindowState; }
		}

		public List<NetworkCredential> Credentials
		{
			get { return _config.Credentials; }
		}

		public List<Uri> Servers
		{
			get { return _config.Servers; }
		}

		public Dictionary<string, Tuple<DateTime, DateTime>> Iterations
		{
			get { return _config.Iterations; }
		}

		public string Holidays
		{
			get { return _config.Holidays; }
			set { _config.Holidays = value; }
		}

		public IEnumerable<IProjectCollection> Collections
		{
			get { return _collections; }
		}

		/// <summary>
		/// ActiveCollection and ActiveUser live only in memory and are not part of _config, so Save
		/// does not store them.
		/// </summary>
		public IProjectCollection ActiveCollection { get; set; }
		public NetworkCredential ActiveUser { get; set; }
		public string SerialNumber 
		{
			get { return _config.SerialNumber; }
			set { _config.SerialNumber = value; }
		}

		public bool CheckUpdate
		{
			get { return _config.CheckUpdate; }
			set { _config.CheckUpdate = value; }
		}

		/// <summary>
		/// Connect reads this to decide whether a non-demo address gets the TFS provider or is
		/// refused.
		/// </summary>
		public bool IsTfsEnabled
		{
			get;
			set;
		}

		public bool IsDemoMode
		{
			get;
			private set;
		}

		private Configuration()     //SingleTone
		{
			_config = new InternalConfig();
			_collections = new List<IProjectCollection>();
			IsDemoMode = false;
			IsTfsEnabled = true;
		}

		public static Configuration Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// Projects maps a collection name to project name and then to a pair of (selected, stored
		/// iteration path). An unknown collection returns null, while a known collection with
		/// nothing selected returns an empty list.
		/// </summary>
		public IEnumerable<string> GetSelectedProjects(string collectionName)
		{
			if(!_config.Projects.ContainsKey(collectionName))
				return null;

			var collection = _config.Projects[collectionName];
			List<string> selected = new List<string>();
			foreach (var project in collection)
				if (project.Value.Item1)
					selected.Add(project.Key);

			return selected;
		}

		/// <summary>
		/// Rebuilds the map so that listed projects are selected and keep their stored iteration,
		/// and earlier projects that are not listed stay in the map but unselected. Example: old
		/// {A:(true,"\X"), B:(true,"")} with projects [A, C] becomes {A:(true,"\X"), C:(true,""),
		/// B:(false,"")}. A duplicate name in projects makes Dictionary.Add throw.
		/// </summary>
		public void SetSelectedProjects(string collectionName, IEnumerable<string> projects)
		{
			if (_config.Projects.ContainsKey(collectionName))
			{
				var old = _config.Projects[collectionName];
				var update = new Dictionary<string, Tuple<bool, string>>();
				foreach (var project in projects)
					update.Add(project, new Tuple<bool, string>(true, old.ContainsKey(project) ? old[project].Item2 : ""));

				foreach (var project in old)
				{
					if (!projects.Contains(project.Key))
						update.Add(project.Key, new Tuple<bool, string>(false, project.Value.Item2));
				}

				_config.Projects[collectionName] = update;
			}
			else
			{
				var projs = new Dictionary<string, Tuple<bool, string>>();
				foreach (var project in projects)
					projs.Add(project, new Tuple<bool, string>(true, ""));
				_config.Projects.Add(collectionName, projs);
			}
		}

		public string ActiveProjectIteration
		{
			// Both accessors need an entry for the active collection. The getter also needs one
			// for the active project, while the setter adds that entry if missing and always marks
			// the project selected.
			get { return _config.Projects[ActiveCollection.Name][ActiveCollection.ActiveProject].Item2; }
			set 
			{
				_config.Projects[ActiveCollection.Name][ActiveCollection.ActiveProject] = new Tuple<bool, string>(true, value);
			}
		}

		/// <summary>
		/// Save config file.
		/// </summary>
		public void Save()
		{
			_config.Save();
		}

		/// <summary>
		/// Connect to a url and update projects.
		/// </summary>
		public string Connect(Uri url)
		{
			// A demo address selects the demo provider. Any other address gets the TFS provider
			// only when IsTfsEnabled is set; otherwise the method returns a message without
			// calling any provider. The provider's returned string is passed back to the caller,
			// and the shared _collections list is handed to it.
			if (url.OriginalString == InternalConfig.DemoConnectionName)
			{
				IsDemoMode = true;
				_pp = new ScrumBoard.Model.Demo.ProjectProvider();
			}
			else if (IsTfsEnabled)
			{
				IsDemoMode = false;
				_pp = new ScrumBoard.Model.TFS.ProjectProvider();
			}
			else
			{
				_pp = null;
				return "Only demo projects are available.";
			}

			return _pp.RequestProjects(url, ActiveUser, _collections);
		}
	}
}
