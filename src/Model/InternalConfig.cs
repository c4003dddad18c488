/*
 * Keeps this PC's user preferences for the board in memory and saves them as one XML file under
 * the user's application data folder. The constructor fills every collection with defaults and
 * then calls Load. Values read from the file overwrite or extend those defaults, and anything the
 * file lacks keeps its default. Save writes the same element layout that Load reads, but leaves
 * out the default credential and demo server, because the constructor always recreates them.
 * Passwords are the only values stored transformed: their UTF-8 bytes are XORed with 0xFF and
 * Base64-encoded, and Load reverses this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Net;
using System.Text;

namespace ScrumBoard.Model {
  class InternalConfig {
    /* these users & passwords are used to connect to the Team Foundation Server databases
     * if domain credentials alone aren't enough.
     * there could be several users (ConnectionCredential represents user with password).
     * all passwords (and nothing more) are stored in encrypted form. */
    public static string DefaultUserName {
      // Save skips any credential with exactly this user name, and skips any server whose original
      // text equals DemoConnectionName. The constructor adds one of each, so they stay first in
      // their lists after Load appends the stored entries.
      get {
        return "Default User";
      }
    }

    public static string DemoConnectionName {
      get {
        return "http://tfs.demo-connection.com/";
      }
    }

    //the goal is to store all information about user preferences on this PC
    public InternalConfig() {
      // Defaults are set before Load so that a key missing from the file keeps its value here. For
      // example, a file holding only ShowBugs leaves TaskZoomLevel at "5".
      Settings = new Dictionary<string, string>();
      Settings["ShowBugs"] = false.ToString();
      Settings["TaskZoomLevel"] = "5";
      Settings["ShowRemovedTasks"] = false.ToString();
      Settings["FunnyAppearance"] = false.ToString();
      Settings["VersionUri"] = UpdateChecker.DefaultVersionUri;
      WindowState = new Dictionary<string, double>();
      WindowState["State"] = 0;
      WindowState["Width"] = 800;
      WindowState["Height"] = 600;
      Credentials = new List<NetworkCredential>();
      Credentials.Add( new NetworkCredential( DefaultUserName, (string)null ) );
      Servers = new List<Uri>();
      Servers.Add( new Uri( DemoConnectionName ) );
      Projects = new Dictionary<string, Dictionary<string, Tuple<bool, string>>>();
      Iterations = new Dictionary<string, Tuple<DateTime, DateTime>>();
      Holidays = "Sa,Su";
      // CheckUpdate starts true, so with no readable file update checking stays on. Load may read
      // a stored choice and then force it back to true when the stored version differs from
      // UpdateChecker.CurrentVersion.
      CheckUpdate = true;
      Version = "";
      Load();
    }
    //general settings
    public Dictionary<string, string> Settings { get; private set; }

    //window state
    public Dictionary<string, double> WindowState { get; private set; }
    //credentials
    public List<NetworkCredential> Credentials { get; private set; }
    //TFS servers
    public List<Uri> Servers { get; private set; }
    //project collections and projects
    public Dictionary<string, Dictionary<string, Tuple<bool, string>>> Projects { get; private set; }
    //iterations and holidays
    public Dictionary<string, Tuple<DateTime, DateTime>> Iterations { get; private set; }
    public string Holidays { get; set; }
    //serial number received from authentication service
    public string SerialNumber { get; set; }
    //version of configuration file
    public string Version { get; private set; }
    //check for updates on startup
    public bool CheckUpdate { get; set; }

    //name and path of configuration file
    private string ConfigFileName {
      get {
        // The path is rebuilt on every access, and the ScrumBoard folder is created if absent.
        // CreateDirectory does nothing when the folder already exists.
        string folder = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create );
        folder = Path.Combine( folder, "ScrumBoard" );
        Directory.CreateDirectory( folder );
        return Path.Combine( folder, "ScrumBoard.cfg" );
      }
    }
    //save configuration
    public void Save() {
      // XmlWriter.Create replaces any existing file, so each save rewrites the whole
      // configuration. The root Version attribute records UpdateChecker.CurrentVersion, which Load
      // compares later.
      using( XmlWriter xmlWriter = XmlWriter.Create( ConfigFileName ) ) {
        xmlWriter.WriteStartElement( "ScrumBoardSettings" );
        xmlWriter.WriteAttributeString( "Version", UpdateChecker.CurrentVersion );
        xmlWriter.WriteStartElement( "Settings" );
        foreach( var setting in Settings ) {
          xmlWriter.WriteStartElement( "Setting" );
          xmlWriter.WriteAttributeString( "Name", setting.Key );
          xmlWriter.WriteString( setting.Value );
          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement( "WindowState" );
        foreach( var window in WindowState ) {
          // All window values go onto one element as attributes named after the dictionary keys,
          // formatted with the current culture to match the double.Parse in Load.
          xmlWriter.WriteAttributeString( window.Key, window.Value.ToString() );
        }
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement( "Credentials" );
        foreach( NetworkCredential credential in Credentials ) {
          // If this entry were written, Load would append a second copy next to the one the
          // constructor already added.
          if( credential.UserName == DefaultUserName )
            continue;
          xmlWriter.WriteStartElement( "Credential" );
          xmlWriter.WriteAttributeString( "UserName", credential.UserName );
          xmlWriter.WriteAttributeString( "Domain", credential.Domain );
          //password crypting with simple xor (FF)
          xmlWriter.WriteAttributeString( "Password", Convert.ToBase64String( Encoding.UTF8.GetBytes( credential.Password ).Select( c => (byte)(c ^ 0xFF) ).ToArray() ) );
          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement( "Servers" );
        foreach( Uri uri in Servers ) {
          // The comparison uses OriginalString, the text the Uri was built from, which is the same
          // text the constructor uses for the demo entry.
          if( uri.OriginalString == DemoConnectionName )
            continue;
          xmlWriter.WriteStartElement( "Server" );
          xmlWriter.WriteAttributeString( "Uri", uri.AbsoluteUri );
          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement( "Projects" );
        // Projects are always written in the nested form, one Project element per project with its
        // selection flag and iteration path. Because Load also accepts a semicolon list, a load
        // followed by a save turns that list into this form.
        foreach( var collection in Projects ) {
          xmlWriter.WriteStartElement( "ProjectCollection" );
          xmlWriter.WriteAttributeString( "Name", collection.Key );
          foreach( KeyValuePair<string, Tuple<bool, string>> item in collection.Value ) {
            xmlWriter.WriteStartElement( "Project" );
            xmlWriter.WriteAttributeString( "Name", item.Key );
            xmlWriter.WriteAttributeString( "Selected", item.Value.Item1.ToString() );
            xmlWriter.WriteAttributeString( "Iteration", item.Value.Item2 );
            xmlWriter.WriteEndElement();
          }
          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement( "Iterations" );
        xmlWriter.WriteAttributeString( "Holidays", Holidays );
        foreach( var iter in Iterations ) {
          xmlWriter.WriteStartElement( "Iteration" );
          xmlWriter.WriteAttributeString( "Path", iter.Key );
          // Dates are written with the current culture's short date pattern and read back with
          // DateTime.Parse, so only the date part survives.
          xmlWriter.WriteAttributeString( "StartDate", iter.Value.Item1.ToShortDateString() );
          xmlWriter.WriteAttributeString( "EndDate", iter.Value.Item2.ToShortDateString() );
          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement( "Registration" );
        xmlWriter.WriteAttributeString( "Data", SerialNumber );
        xmlWriter.WriteAttributeString( "CheckUpdate", CheckUpdate.ToString() );
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();
        xmlWriter.Flush();
      }
    }
    //load configuration
    private void Load() {
      var doc = new XmlDocument();
      try {
      // Any failure to read or parse the file, including a missing file on first start, leaves all
      // constructor defaults. Exceptions from the steps below are not caught and reach the
      // constructor's caller.
      doc.Load( ConfigFileName );
      } catch {
        return;
      }
      var settingsNode = doc.SelectSingleNode( "ScrumBoardSettings" );
      if( settingsNode == null )
        return;
      if( ((XmlElement)settingsNode).HasAttribute( "Version" ) ) {
        Version = settingsNode.Attributes["Version"].Value;
      }
      var generalSettingsNode = settingsNode.SelectSingleNode( "Settings" );
      if( generalSettingsNode != null ) {
        // The indexer overwrites defaults, and if a name appears twice the last value wins.
        foreach( XmlNode node in generalSettingsNode.ChildNodes )
          Settings[node.Attributes["Name"].Value] = node.InnerText;
      }
      var windowStateNode = settingsNode.SelectSingleNode( "WindowState" );
      if( windowStateNode != null ) {
        foreach( XmlAttribute attribute in windowStateNode.Attributes )
          WindowState[attribute.Name] = double.Parse( attribute.Value );
      }
      var credentialsNode = settingsNode.SelectSingleNode( "Credentials" );
      if( credentialsNode != null ) {
        // Load decodes the Base64 and XORs each byte with 0xFF again. XOR with the same byte is
        // its own inverse, so this restores the UTF-8 bytes written by Save.
        foreach( XmlNode node in credentialsNode.ChildNodes ) {
          byte[] pass = Convert.FromBase64String( node.Attributes["Password"].Value );
          string password = Encoding.UTF8.GetString( pass.Select( c => (byte)(c ^ 0xFF) ).ToArray() );
          var credentials = new NetworkCredential(
            node.Attributes["UserName"].Value,
            password,
            node.Attributes["Domain"].Value
          );
          Credentials.Add( credentials );
        }
      }
      var serversNode = settingsNode.SelectSingleNode( "Servers" );
      if( serversNode != null ) {
        foreach( XmlNode node in serversNode.ChildNodes )
          Servers.Add( new Uri( node.Attributes["Uri"].Value ) );
      }
      var projectsNode = settingsNode.SelectSingleNode( "Projects" );
      if( projectsNode != null ) {
        // Dictionary.Add throws if a collection name appears twice, unlike the indexer used for
        // Settings.
        foreach( XmlNode project in projectsNode.ChildNodes ) {
          Dictionary<string, Tuple<bool, string>> projSet =
            new Dictionary<string, Tuple<bool, string>>();
          // Two layouts are accepted. A Projects attribute holding a semicolon list marks every
          // name as selected with an empty iteration path: "A;B" gives A and B both (true, "").
          // Otherwise the child Project elements carry Name, Selected and Iteration, as Save
          // writes them.
          if( project.Attributes["Projects"] != null ) {
            foreach( string selected in project.Attributes["Projects"].Value.Split( ';' ) )
              projSet.Add( selected, new Tuple<bool, string>( true, "" ) );
          } else {
            foreach( XmlNode projectNode in project.ChildNodes ) {
              projSet.Add( projectNode.Attributes["Name"].Value, 
                new Tuple<bool, string>( 
                  bool.Parse( projectNode.Attributes["Selected"].Value ), 
                  projectNode.Attributes["Iteration"].Value
                )
              );
            }
          }
          Projects.Add( project.Attributes["Name"].Value, projSet );
        }
      }
      var iterationsNode = settingsNode.SelectSingleNode( "Iterations" );
      if( iterationsNode != null && ((XmlElement)iterationsNode).HasAttribute( "Holidays" ) ) {
        Holidays = iterationsNode.Attributes["Holidays"].Value;
      }
      if( iterationsNode != null ) {
        foreach( XmlNode node in iterationsNode ) {
          Iterations.Add( node.Attributes["Path"].Value, new Tuple<DateTime, DateTime>(
              DateTime.Parse( node.Attributes["StartDate"].Value ),
              DateTime.Parse( node.Attributes["EndDate"].Value )
            ) );
        }
      }
      var registrationNode = settingsNode.SelectSingleNode( "Registration" );
      if( registrationNode != null ) {
        // Data is read unconditionally, while CheckUpdate is optional and keeps its current value
        // when absent.
        SerialNumber = registrationNode.Attributes["Data"].Value;
        if( ((XmlElement)registrationNode).HasAttribute( "CheckUpdate" ) ) {
          CheckUpdate = bool.Parse( registrationNode.Attributes["CheckUpdate"].Value );
        }
      }
      // Whenever the file was written by another version, update checking is turned back on,
      // whatever the stored choice was.
      if( string.Compare( Version, UpdateChecker.CurrentVersion ) != 0 ) {
        CheckUpdate = true;
      }
    }
  }
}
