/*
 * Holds one site group as plain properties for a backup. The empty constructor lets a serializer
 * create an instance, and the other copies a Group with its members reduced to login names.
 */
namespace Prirador.BackupAndRecovery.Core.MetaData
{
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// One site group as backed up, with its members' logins.
    /// </summary>
    public class GroupsData
    {
        public string LoginName { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public List<string> Members { get; set; } = new List<string>();

        public GroupsData()
        {
        }

        public GroupsData(Group group)
        {
            this.LoginName = group.LoginName;
            this.Title = group.Title;
            this.Description = group.Description;
            // The group's Users must already be loaded; the logins keep the collection's order.
            this.Members = group.Users.Select(u => u.LoginName).ToList();
        }
    }
}
