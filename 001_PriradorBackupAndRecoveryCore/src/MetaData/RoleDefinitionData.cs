namespace Prirador.BackupAndRecovery.Core.MetaData
{
    using Microsoft.SharePoint.Client;

    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Serializable snapshot of one permission level, holding its name, description and the
    /// individual permission kinds it grants.
    /// </summary>
    public class RoleDefinitionData
    {
        /// <summary>
        ///     Role Definition Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Description of the role definition.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     Gets or sets Base Permission Kind set that are included in this particular role.
        /// </summary>
        public List<PermissionKind> Permissions { get; set; }

        public RoleDefinitionData()
        {
        }

        public RoleDefinitionData(RoleDefinition role)
        {
            this.Name = role.Name;
            this.Description = role.Description;
            this.Permissions = new List<PermissionKind>();
            // Walks the enum names in alphabetical order, so the Permissions list comes out sorted
            // by name and not by flag value, which keeps serialized output stable.
            foreach (var perm in System.Enum.GetNames(typeof(PermissionKind)).OrderBy(s => s))
            {
                if (role.BasePermissions.Has((PermissionKind)System.Enum.Parse(typeof(PermissionKind), perm)))
                {
                    // Every name that passes the Has check is added once, so the list holds no
                    // duplicates and is empty when the role grants nothing.
                    PermissionKind permKind = (PermissionKind)System.Enum
                        .Parse(typeof(PermissionKind), perm, true);
                    this.Permissions.Add(permKind);
                }
            }
        }
    }
}
