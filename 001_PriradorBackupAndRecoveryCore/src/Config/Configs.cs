/*
 * Holds the XML-serializable settings for backup and restore: which webs and lists to back up, and
 * how user IDs and logins are remapped on restore. GlobalOptions bundles the backup and restore
 * settings, and both GlobalOptions and RestoreOptions load and save themselves through
 * XmlSerializer.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client;
using System;
using System.Xml.Serialization;
using File = System.IO.File;

namespace Prirador.BackupAndRecovery.Core.Config
{
    
    public class WebBackupConfig
    {
	    public Guid ID { get; set; }

	    public string ServerRelativeUrl { get; set; }
		/// <summary>
		/// Starts as an empty list, so HasList can run on a newly built config without a null
		/// check.
		/// </summary>
		public List<ListBackupConfig> Lists { get; set; } = new List<ListBackupConfig>();

		/// <summary>
		/// XmlSerializer finds this method by its ShouldSerialize plus property-name pattern and
		/// leaves out the ID element when it returns false.
		/// </summary>
		public bool ShouldSerializeID()
	    {
			// don't serialize the Guid if empty
		    return (ID != Guid.Empty);
	    }

	    public bool HasList(List list)
	    {
		    // Matches on either ID or Title, so an entry saved without an ID still matches by
		    // title, and a renamed list still matches by ID.
		    return Lists.Any(l => l.ID == list.Id || l.Title == list.Title);
	    }

    }

    public class ListBackupConfig
    {
	    public Guid ID { get; set; }
	    
	    public string Title { get; set; }
		
		public bool ShouldSerializeID()
	    {
			// don't serialize the Guid if empty
		    return (ID != Guid.Empty);
	    }
    }

    public class GlobalOptions
    {
	    public BackupOptions BackupConfig { get; set; } = new BackupOptions();
		public RestoreOptions RestoreConfig { get; set; } = new RestoreOptions();

	    public static GlobalOptions LoadFromXml(string configPath)
	    {
		    // Checks the path first so a missing file fails with FileNotFoundException carrying
		    // that path.
		    if (!File.Exists(configPath))
		    {
			    throw new FileNotFoundException("Config file not found", configPath);
		    }
		    XmlSerializer serializer = new XmlSerializer(typeof(GlobalOptions));
		    using (var fileStream = File.OpenRead(configPath))
		    {
			    return (GlobalOptions) serializer.Deserialize(fileStream);
		    }
	    }

	    public static void SaveAsXml(GlobalOptions options, string configPath)
	    {
		    // File.Create overwrites any existing file at this path.
		    using (var fileStream = File.Create(configPath))
		    {
				
			    XmlSerializer serializer = new XmlSerializer(typeof(GlobalOptions));
			    serializer.Serialize(fileStream, options);
		    }
	    }
    }

	public class RestoreOptions
	{
		public List<UserMap> UsersMapping { get; set; } = new List<UserMap>();

		public static RestoreOptions LoadFromXml(string configPath)
		{
			if (!File.Exists(configPath))
			{
				throw new FileNotFoundException("Config file not found", configPath);
			}
			XmlSerializer serializer = new XmlSerializer(typeof(RestoreOptions));
			using (var fileStream = File.OpenRead(configPath))
			{
				return (RestoreOptions)serializer.Deserialize(fileStream);
			}
		}

		public static void SaveAsXml(RestoreOptions ro, string configPath)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(RestoreOptions));
			using (var fileStream = File.Create(configPath))
			{
				serializer.Serialize(fileStream, ro);
			}
		}
	}

	public class UserMap
	{
		/// <summary>
		/// Each entry pairs an old user's ID and login with the new ones used on restore.
		/// </summary>
		public int OldID { get; set; }
		public int NewID { get; set; }
		public string OldLogin { get; set; }	
		public string NewLogin { get; set; }
	}
}
