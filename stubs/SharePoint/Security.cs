// Stand-in for SharePoint's client library (Microsoft.SharePoint.Client): users, groups, role
// definitions and role assignments, kept in the stand-in's site files.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;

namespace Microsoft.SharePoint.Client.Utilities
{
    [Flags]
    public enum PrincipalType
    {
        None = 0,
        User = 1,
        DistributionList = 2,
        SecurityGroup = 4,
        SharePointGroup = 8,
        All = 15
    }
}

namespace Microsoft.SharePoint.Client
{
    public enum PermissionKind
    {
        EmptyMask = 0,
        ViewListItems = 1,
        AddListItems = 2,
        EditListItems = 3,
        DeleteListItems = 4,
        ApproveItems = 5,
        OpenItems = 6,
        ViewVersions = 7,
        DeleteVersions = 8,
        CancelCheckout = 9,
        ManagePersonalViews = 10,
        ManageLists = 12,
        ViewFormPages = 13,
        AnonymousSearchAccessList = 14,
        Open = 17,
        ViewPages = 18,
        AddAndCustomizePages = 19,
        ApplyThemeAndBorder = 20,
        ApplyStyleSheets = 21,
        ViewUsageData = 22,
        CreateSSCSite = 23,
        ManageSubwebs = 24,
        CreateGroups = 25,
        ManagePermissions = 26,
        BrowseDirectories = 27,
        BrowseUserInfo = 28,
        AddDelPrivateWebParts = 29,
        UpdatePersonalWebParts = 30,
        ManageWeb = 31,
        AnonymousSearchAccessWebLists = 32,
        UseClientIntegration = 37,
        UseRemoteAPIs = 38,
        ManageAlerts = 39,
        CreateAlerts = 40,
        EditMyUserInfo = 41,
        EnumeratePermissions = 63,
        FullMask = 65
    }

    /// <summary>Permission kind n is bit n - 1 of the 64-bit mask High:Low.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BasePermissions
    {
        [JsonProperty] public uint High { get; set; }
        [JsonProperty] public uint Low { get; set; }

        public void Set(PermissionKind perm)
        {
            if (perm == PermissionKind.FullMask)
            {
                High = 0x7FFFFFFF;
                Low = 0xFFFFFFFF;
            }
            else if (perm != PermissionKind.EmptyMask)
            {
                int bit = (int)perm - 1;
                if (bit < 32) Low |= 1u << bit; else High |= 1u << (bit - 32);
            }
        }

        public bool Has(PermissionKind perm)
        {
            if (perm == PermissionKind.EmptyMask) return true;
            if (perm == PermissionKind.FullMask) return High == 0x7FFFFFFF && Low == 0xFFFFFFFF;
            int bit = (int)perm - 1;
            return bit < 32 ? (Low & (1u << bit)) != 0 : (High & (1u << (bit - 32))) != 0;
        }
    }

    public abstract class Principal : ClientObject
    {
        internal bool Missing;
        [JsonProperty] public int Id { get; set; }
        [JsonProperty] public string Title { get; set; }
        public abstract string LoginName { get; }
        public abstract PrincipalType PrincipalType { get; }
    }

    public class User : Principal
    {
        [JsonProperty("LoginName")] internal string Login;
        [JsonProperty] public string Email { get; set; }
        public override string LoginName => Login;
        public override PrincipalType PrincipalType => PrincipalType.User;
    }

    public class Group : Principal
    {
        [JsonProperty("Members")] internal List<string> MemberLogins = new List<string>();
        [JsonProperty] public string Description { get; set; }
        public override string LoginName => Title;
        public override PrincipalType PrincipalType => PrincipalType.SharePointGroup;

        public UserCollection Users => new UserCollection(Context,
            () => Context.SiteData.UserData.Where(u => MemberLogins.Contains(u.LoginName, StringComparer.OrdinalIgnoreCase)),
            u => { if (!MemberLogins.Contains(u.LoginName, StringComparer.OrdinalIgnoreCase)) MemberLogins.Add(u.LoginName); });

        /// <summary>
        /// Update does nothing because changes to a group here go straight into the site data. In
        /// SharePoint, Update queues the changed group properties for the next ExecuteQuery.
        /// </summary>
        public void Update()
        {
        }
    }

    public class UserCreationInformation
    {
        public string LoginName { get; set; }
        public string Email { get; set; }
        public string Title { get; set; }
    }

    public class UserCollection : ClientObjectCollection<User>
    {
        private readonly Action<User> _add;

        internal UserCollection(ClientRuntimeContext context, Func<IEnumerable<User>> source, Action<User> add) : base(context, source)
        {
            _add = add;
        }

        public User Add(UserCreationInformation parameters)
        {
            return AddUser(Context.SiteData.EnsureUser(parameters.LoginName, parameters.Title, parameters.Email));
        }

        public User AddUser(User user)
        {
            _add(user);
            return Wire(user);
        }
    }

    public class GroupCollection : ClientObjectCollection<Group>
    {
        internal GroupCollection(ClientRuntimeContext context, Func<IEnumerable<Group>> source) : base(context, source)
        {
        }

        public Group GetByName(string name) => FindOrFail(g => string.Equals(g.Title, name, StringComparison.OrdinalIgnoreCase),
            "Group cannot be found: " + name, () => new Group { Title = name, Missing = true });
    }

    public class RoleDefinition : ClientObject
    {
        internal bool Missing;
        [JsonProperty] public string Name { get; set; }
        [JsonProperty] public string Description { get; set; }
        [JsonProperty] public BasePermissions BasePermissions { get; set; } = new BasePermissions();
        [JsonProperty] public bool Hidden { get; set; }
    }

    public class RoleDefinitionCreationInformation
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public BasePermissions BasePermissions { get; set; }
    }

    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        internal RoleDefinitionCollection(ClientRuntimeContext context, Func<IEnumerable<RoleDefinition>> source) : base(context, source)
        {
        }

        public RoleDefinition GetByName(string name) => FindOrFail(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase),
            "Role definition cannot be found: " + name, () => new RoleDefinition { Name = name, Missing = true });

        public RoleDefinition Add(RoleDefinitionCreationInformation parameters)
        {
            var role = new RoleDefinition { Name = parameters.Name, Description = parameters.Description, BasePermissions = parameters.BasePermissions ?? new BasePermissions() };
            Context.SiteData.RoleDefinitionData.Add(role);
            return Wire(role);
        }
    }

    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        private readonly List<RoleDefinition> _items;

        public RoleDefinitionBindingCollection(ClientRuntimeContext context) : this(context, new List<RoleDefinition>())
        {
        }

        private RoleDefinitionBindingCollection(ClientRuntimeContext context, List<RoleDefinition> items) : base(context, () => items)
        {
            _items = items;
        }

        internal RoleDefinitionBindingCollection(ClientRuntimeContext context, IEnumerable<RoleDefinition> items) : this(context, items.ToList())
        {
        }

        public void Add(RoleDefinition roleDefinition) => _items.Add(roleDefinition);
    }

    /// <summary>Stored as the member's login and the names of its role definitions.</summary>
    public class RoleAssignment : ClientObject
    {
        [JsonProperty("Member")] internal string MemberLogin;
        [JsonProperty("Roles")] internal List<string> RoleNames = new List<string>();

        public Principal Member => Context.SiteData.FindPrincipal(MemberLogin);

        public RoleDefinitionBindingCollection RoleDefinitionBindings => new RoleDefinitionBindingCollection(Context,
            RoleNames.Select(n => Context.SiteData.RoleDefinitionData.FirstOrDefault(r => r.Name == n)).Where(r => r != null));
    }

    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        private readonly SecurableObject _owner;

        internal RoleAssignmentCollection(SecurableObject owner) : base(owner.Context, () => owner.RoleAssignmentData)
        {
            _owner = owner;
        }

        /// <summary>Adds nothing when the principal or a role definition was not found; that
        /// error is reported by the next ExecuteQuery.</summary>
        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings)
        {
            if (principal == null || principal.Missing || roleBindings.Any(r => r.Missing))
            {
                return null;
            }
            var assignment = _owner.RoleAssignmentData.FirstOrDefault(a => string.Equals(a.MemberLogin, principal.LoginName, StringComparison.OrdinalIgnoreCase));
            if (assignment == null)
            {
                assignment = new RoleAssignment { MemberLogin = principal.LoginName };
                _owner.RoleAssignmentData.Add(assignment);
            }
            assignment.RoleNames.AddRange(roleBindings.Select(r => r.Name).Where(n => !assignment.RoleNames.Contains(n)));
            return Wire(assignment);
        }
    }

    /// <summary>Web, list or item: its own role assignments once inheritance is broken, else its
    /// parent's.</summary>
    public abstract class SecurableObject : ClientObject
    {
        [JsonProperty] public bool HasUniqueRoleAssignments { get; internal set; }
        [JsonProperty("RoleAssignments")] internal List<RoleAssignment> RoleAssignmentData = new List<RoleAssignment>();

        internal abstract SecurableObject ParentSecurable { get; }

        public RoleAssignmentCollection RoleAssignments =>
            HasUniqueRoleAssignments || ParentSecurable == null ? new RoleAssignmentCollection(this) : ParentSecurable.RoleAssignments;

        /// <summary>
        /// clearSubscopes is ignored here. In SharePoint, true also resets the unique permissions
        /// of child objects so that they inherit from this object.
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            if (HasUniqueRoleAssignments)
            {
                return;
            }
            RoleAssignmentData = copyRoleAssignments && ParentSecurable != null
                ? ParentSecurable.RoleAssignments.Select(a => new RoleAssignment { MemberLogin = a.MemberLogin, RoleNames = a.RoleNames.ToList() }).ToList()
                : new List<RoleAssignment>();
            HasUniqueRoleAssignments = true;
        }
    }
}
