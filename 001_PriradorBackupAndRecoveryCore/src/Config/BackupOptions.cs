/*
 * Holds the switches that select what a backup exports, plus an optional include filter, and reads
 * or writes them as XML. These switches cover recursion over sub webs, site groups, owners and
 * users, and web content types, fields, lists, role definitions and role assignments. LoadFromXml
 * and SaveAsXml both use XmlSerializer over this same type. Any public read-write property added
 * here therefore becomes part of the config file format, and a file written by SaveAsXml can be
 * read back by LoadFromXml.
 */
using System.IO;
using System.Xml.Serialization;
using Prirador.BackupAndRecovery.Core.Config;

namespace Prirador.BackupAndRecovery.Core.Config
{
    public class BackupOptions
    {



        /// <summary>
        /// Enables recursive backup for SiteCollection / Web
        /// </summary>
        private bool _recursive = false;
        /// <summary>
        /// Enables recursive backup for SiteCollection / Web
        /// </summary>
        public bool Recursive
        {
            // Recursive is the only switch whose field starts false; every other export switch
            // starts true.
            get { return _recursive; }
            set { _recursive = value; }
        }

        /// <summary>
        /// Enable export site groups
        /// </summary>
        private bool _useSiteGroups = true;
        /// <summary>
        /// Enable export site groups
        /// </summary>
        public bool SiteGroups
        {
            get { return _useSiteGroups; }
            set { _useSiteGroups = value; }
        }

        private bool _useSiteOwners = true;
        /// <summary>
        /// Enables export site owners
        /// </summary>
        public bool SiteOwners
        {
            get { return _useSiteOwners; }
            set { _useSiteOwners = value; }
        }

        private bool _useSiteUsers = true;
        /// <summary>
        /// Enable export site users
        /// </summary>
        public bool SiteUsers
        {
            get { return _useSiteUsers; }
            set { _useSiteUsers = value; }
        }

        private bool _useWebContentTypes = true;
        /// <summary>
        /// Export Web ContentTypes
        /// </summary>
        public bool WebContentTypes
        {
            get { return _useWebContentTypes; }
            set { _useWebContentTypes = value; }
        }

        private bool _useWebFields = true;
        /// <summary>
        /// Export Web Fields
        /// </summary>
        public bool WebFields
        {
            get { return _useWebFields; }
            set { _useWebFields = value; }
        }

        private bool _useWebLists = true;
        /// <summary>
        /// Export Web Lists
        /// </summary>
        public bool WebLists
        {
            get { return _useWebLists; }
            set { _useWebLists = value; }
        }

        private bool _useWebRoleDefinition = true;
        /// <summary>
        /// Export Web RoleDefinition
        /// </summary>
        public bool WebRoleDefinition
        {
            get { return _useWebRoleDefinition; }
            set { _useWebRoleDefinition = value; }
        }

        private bool _useWebRoleAssignments = true;
        /// <summary>
        /// Export Web RoleAssignments
        /// </summary>
        public bool WebRoleAssignments
        {
            get { return _useWebRoleAssignments; }
            set { _useWebRoleAssignments = value; }
        }

        private IncludeFilter _includeFilter;
        /// <summary>
        /// Starts null unless the XML carries an IncludeFilter element; its Webs list is serialized
        /// along with the other options.
        /// </summary>
        public IncludeFilter IncludeFilter
        {
            get { return _includeFilter; }
            set { _includeFilter = value; }
        }



        /// <summary>
        /// XmlSerializer builds the object through the parameterless constructor and then sets only
        /// the elements present in the file, so any element the file omits keeps the field
        /// initializer above.
        /// </summary>
        public static BackupOptions LoadFromXml(string configPath)
        {
            // The explicit check reports a missing file before any serializer is built, with the
            // path attached to the exception.
            if (!System.IO.File.Exists(configPath))
            {
                throw new FileNotFoundException("Config file not found", configPath);
            }

            XmlSerializer xs = new XmlSerializer(typeof(BackupOptions));
            using (var strm = System.IO.File.OpenRead(configPath))
            {
                return (BackupOptions)xs.Deserialize(strm);
            }

        }

        public static void SaveAsXml(BackupOptions bo, string configPath)
        {
            XmlSerializer xs = new XmlSerializer(typeof(BackupOptions));
            // File.Create overwrites any existing config file at this path rather than appending
            // to it.
            using (var strm = System.IO.File.Create(configPath))
            {
                xs.Serialize(strm, bo);
            }
        }
    }
}
