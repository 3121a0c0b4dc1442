namespace Prirador.BackupAndRecovery.Core.MetaData
{
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.Utilities;

    /// <summary>
    /// One role assignment: the principal's login and kind, and the names of the role
    /// definitions bound to it.
    /// </summary>
    public class RoleAssignmentsData
    {
        public string LoginName { get; set; }
        public PrincipalType PrincipalType { get; set; }
        public List<string> RoleDefinitionBindings { get; set; } = new List<string>();

        public RoleAssignmentsData()
        {
        }

        public RoleAssignmentsData(RoleAssignment roleAssignment)
        {
            this.LoginName = roleAssignment.Member.LoginName;
            this.PrincipalType = roleAssignment.Member.PrincipalType;
            this.RoleDefinitionBindings = roleAssignment.RoleDefinitionBindings.Select(r => r.Name).ToList();
        }
    }
}
