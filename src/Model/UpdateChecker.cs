/*
 * Checks for a newer release by downloading the XML at Configuration's VersionUri and comparing
 * its VersionInfo Version attribute with the running assembly's version. It returns null on any
 * download or parse failure, a missing VersionInfo node or matching versions, and otherwise
 * returns the new version plus an optional description.
 */
using System;
using System.Net;
using System.Xml;
using System.Reflection;

namespace ScrumBoard.Model
{
	class UpdateChecker
	{
		internal const string DefaultVersionUri = "https://www.updates.example/version.xml";

		public static string CurrentVersion
		{
			get
			{
				var executingVersion = Assembly.GetExecutingAssembly().GetName().Version;
				return executingVersion.ToString(2) + '.' + executingVersion.Build.ToString();
			}
		}

		public static string[] CheckForUpdate()
		{
			using var webclient = new WebClient();
			string version;
			try
			{
				version = webclient.DownloadString(new Uri(Configuration.Instance.VersionUri));
			}
			catch
			{
				return null;
			}
			if(version == null)
				return null;

			XmlDocument doc = new XmlDocument();
			// With no resolver, loading the document does not fetch any external resources it
			// references.
			doc.XmlResolver = null;
			try
			{
				doc.LoadXml(version);
			}
			catch
			{
				return null;
			}

			string ver = CurrentVersion;
			
			XmlNode versionInfo = doc.SelectSingleNode("VersionInfo");
			if (versionInfo == null)
				return null;
			
			string newVersion = versionInfo.Attributes["Version"].Value;
			// Only equality is tested, so any version string that differs from the current one is
			// reported.
			if (String.Compare(newVersion, ver) == 0)
				return null;
			
			string description = null;
			XmlNode descriptionNode = versionInfo.SelectSingleNode("Description");
			if (descriptionNode != null)
				description = descriptionNode.InnerText;
			
			return new string[] { newVersion, description };
		}
	}
}
