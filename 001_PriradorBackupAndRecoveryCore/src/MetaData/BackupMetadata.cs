namespace Prirador.BackupAndRecovery.Core.MetaData
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Root record of one backup: the site tree plus the users, groups and owner captured with it.
    /// </summary>
    public class BackupMetadata
    {
        /// <summary>
        /// Gets Backup identifier
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets Web Meta
        /// </summary>
        public WebMetadata WebMeta { get; set; }

        /// <summary>
        /// Gets or sets list of web users.
        /// </summary>
        public List<UsersData> UsersData
        {
            // Starts as an empty list. Deserialization or a caller can replace it, including with
            // null.
            get
            {
                return this.usersData;
            }

            set
            {
                this.usersData = value;
            }
        }

        /// <summary>
        /// Intermediary store for Users data.
        /// </summary>
        private List<UsersData> usersData = new List<UsersData>();
        /// <summary>
        /// Gets or sets list of Groups data.
        /// </summary>
        public List<GroupsData> GroupsData
        {
            // Same pattern as UsersData: empty by default, and it can be replaced through the
            // setter.
            get
            {
                return this.groupsData;
            }

            set
            {
                this.groupsData = value;
            }
        }
       

        /// <summary>
        /// Intermediary store for groups data.
        /// </summary>
        private List<GroupsData> groupsData = new List<GroupsData>();

        public string Owner { get; set; }
    }
}
