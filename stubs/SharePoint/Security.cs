// Stand-in for SharePoint Server 2013 (users, groups, role definitions, role assignments and permission checks).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0, ViewListItems = 0x1, AddListItems = 0x2, EditListItems = 0x4, DeleteListItems = 0x8, ApproveItems = 0x10,
        OpenItems = 0x20, ViewVersions = 0x40, DeleteVersions = 0x80, CancelCheckout = 0x100, ManagePersonalViews = 0x200,
        ManageLists = 0x800, ViewFormPages = 0x1000, AnonymousSearchAccessList = 0x10000, Open = 0x10000, ViewPages = 0x20000,
        AddAndCustomizePages = 0x40000, ApplyThemeAndBorder = 0x80000, ApplyStyleSheets = 0x100000, ViewUsageData = 0x200000,
        CreateSSCSite = 0x400000, ManageSubwebs = 0x800000, CreateGroups = 0x1000000, ManagePermissions = 0x2000000,
        BrowseDirectories = 0x4000000, BrowseUserInfo = 0x8000000, AddDelPrivateWebParts = 0x10000000, UpdatePersonalWebParts = 0x20000000,
        ManageWeb = 0x40000000, UseClientIntegration = 0x1000000000, UseRemoteAPIs = 0x2000000000, ManageAlerts = 0x4000000000,
        CreateAlerts = 0x8000000000, EditMyUserInfo = 0x10000000000, EnumeratePermissions = 0x4000000000000000, FullMask = 0x7FFFFFFFFFFFFFFF
    }
    public enum SPRoleType { None, Guest, Reader, Contributor, WebDesigner, Administrator, Editor }

    internal class SPUserData
    {
        public int Id;
        public string LoginName, Name, Email, Sid;
        public bool IsSiteAdmin;
    }
    internal class SPGroupData
    {
        public int Id;
        public string Name, Description;
        public int OwnerId;
        public readonly List<int> Members = new List<int>();
        public bool OnlyAllowMembersViewMembership = true, AllowMembersEditMembership, AllowRequestToJoinLeave, AutoAcceptRequestToJoinLeave;
        public string RequestToJoinLeaveEmailSetting;
    }
    /// <summary>Principal id to role definitions.</summary>
    internal class SPRoleAssignmentData : Dictionary<int, List<SPRoleDefinition>>
    {
        public SPRoleAssignmentData Copy()
        {
            var copy = new SPRoleAssignmentData();
            foreach (var pair in this) copy[pair.Key] = new List<SPRoleDefinition>(pair.Value);
            return copy;
        }
    }

    /// <summary>Something that carries permissions: a web, a list or an item, with inheritance from its parent.</summary>
    public abstract class SPSecurableObject
    {
        internal abstract SPRoleAssignmentData OwnAssignments { get; set; }
        internal abstract SPSecurableObject SecurityParent { get; }
        internal abstract SPWeb SecurityWeb { get; }
        internal SPRoleAssignmentData EffectiveAssignments { get { return OwnAssignments ?? SecurityParent.EffectiveAssignments; } }

        public bool HasUniqueRoleAssignments { get { return OwnAssignments != null; } }
        public SPRoleAssignmentCollection RoleAssignments { get { return new SPRoleAssignmentCollection(this); } }
        public SPSecurableObject FirstUniqueAncestorSecurableObject { get { return HasUniqueRoleAssignments ? this : SecurityParent.FirstUniqueAncestorSecurableObject; } }

        public virtual void BreakRoleInheritance(bool copyRoleAssignments) { BreakRoleInheritance(copyRoleAssignments, true); }
        /// <summary>
        /// clearSubscopes is ignored here, so child lists and items keep their unique permissions.
        /// SharePoint clears those when the argument is true, and the one-argument overload above
        /// passes true.
        /// </summary>
        public virtual void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            if (OwnAssignments != null) return;
            OwnAssignments = copyRoleAssignments ? SecurityParent.EffectiveAssignments.Copy() : new SPRoleAssignmentData();
        }
        public virtual void ResetRoleInheritance() { if (SecurityParent != null) OwnAssignments = null; }

        /// <summary>The permissions the user has here: site administrators all, others the sum of their own and their groups' roles.</summary>
        public SPBasePermissions GetUserEffectivePermissions(string userName)
        {
            var site = SecurityWeb.Data.Site;
            var user = site.Users.FirstOrDefault(u => string.Equals(u.LoginName, userName, StringComparison.OrdinalIgnoreCase));
            if (user == null) return SPBasePermissions.EmptyMask;
            if (user.IsSiteAdmin) return SPBasePermissions.FullMask;
            var principals = new HashSet<int>(site.Groups.Where(g => g.Members.Contains(user.Id)).Select(g => g.Id)) { user.Id };
            var result = SPBasePermissions.EmptyMask;
            foreach (var pair in EffectiveAssignments)
                if (principals.Contains(pair.Key)) foreach (var role in pair.Value) result |= role.BasePermissions;
            return result;
        }
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            var token = SecurityWeb.Site.Token;
            return token != null && (GetUserEffectivePermissions(token.LoginName) & permissionMask) == permissionMask;
        }
        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            return (GetUserEffectivePermissions(login) & permissionMask) == permissionMask;
        }
        public void CheckPermissions(SPBasePermissions permissionMask)
        {
            if (!DoesUserHavePermissions(permissionMask)) throw new UnauthorizedAccessException("Access denied.");
        }
    }

    public abstract class SPMember
    {
        public abstract int ID { get; }
    }
    public abstract class SPPrincipal : SPMember
    {
        internal readonly SPWeb Web;
        protected SPPrincipal(SPWeb web) { Web = web; }
        public abstract string Name { get; set; }
        public abstract string LoginName { get; }
        public SPWeb ParentWeb { get { return Web; } }
    }

    public class SPUser : SPPrincipal
    {
        internal readonly SPUserData Data;
        internal SPUser(SPUserData data, SPWeb web) : base(web) { Data = data; }
        public override int ID { get { return Data.Id; } }
        public override string Name { get { return Data.Name; } set { Data.Name = value; } }
        public override string LoginName { get { return Data.LoginName; } }
        public string Email { get { return Data.Email; } set { Data.Email = value; } }
        public string Sid { get { return Data.Sid ?? string.Empty; } }
        public bool IsSiteAdmin { get { return Data.IsSiteAdmin; } set { Data.IsSiteAdmin = value; } }
        /// <summary>
        /// Always false in this stub. SharePoint reports whether the user is a site auditor.
        /// </summary>
        public bool IsSiteAuditor { get { return false; } }
        public SPUserToken UserToken { get { return new SPUserToken(Data.LoginName); } }
        public SPRegionalSettings RegionalSettings { get { return null; } }
        public SPGroupCollection Groups { get { return new SPGroupCollection(Web, Web.Data.Site.Groups.Where(g => g.Members.Contains(Data.Id)).ToList()); } }
        /// <summary>
        /// Always a new empty collection here, while SharePoint returns the alerts the user
        /// actually has.
        /// </summary>
        public SPAlertCollection Alerts { get { return new SPAlertCollection(); } }
        /// <summary>
        /// Does nothing here, because each setter writes straight into the shared user data.
        /// SharePoint saves changed user properties only when Update is called.
        /// </summary>
        public void Update() { }
        public override bool Equals(object obj) { var u = obj as SPUser; return u != null && u.Data == Data; }
        public override int GetHashCode() { return Data.Id; }
    }

    public class SPUserCollection : IEnumerable<SPUser>
    {
        private readonly SPWeb web;
        private readonly IEnumerable<SPUserData> users;
        internal SPUserCollection(SPWeb web, IEnumerable<SPUserData> users) { this.web = web; this.users = users; }
        public int Count { get { return users.Count(); } }
        public SPUser this[int index] { get { return new SPUser(users.ElementAt(index), web); } }
        public SPUser this[string loginName]
        {
            get
            {
                var data = users.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
                if (data == null) throw new SPException("User cannot be found.");
                return new SPUser(data, web);
            }
        }
        public SPUser GetByID(int id)
        {
            var data = users.FirstOrDefault(u => u.Id == id);
            if (data == null) throw new SPException("User cannot be found.");
            return new SPUser(data, web);
        }
        public SPUser GetByEmail(string email) { return this.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)); }
        public IEnumerator<SPUser> GetEnumerator() { return users.ToList().Select(u => new SPUser(u, web)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPGroup : SPPrincipal
    {
        internal readonly SPGroupData Data;
        internal SPGroup(SPGroupData data, SPWeb web) : base(web) { Data = data; }
        public override int ID { get { return Data.Id; } }
        public override string Name { get { return Data.Name; } set { Data.Name = value; } }
        public override string LoginName { get { return Data.Name; } }
        public string Description { get { return Data.Description; } set { Data.Description = value; } }
        public SPUserCollection Users
        {
            get { var site = Web.Data.Site; var data = Data; return new SPUserCollection(Web, site.Users.Where(u => data.Members.Contains(u.Id)).ToList()); }
        }
        public bool OnlyAllowMembersViewMembership { get { return Data.OnlyAllowMembersViewMembership; } set { Data.OnlyAllowMembersViewMembership = value; } }
        public bool AllowMembersEditMembership { get { return Data.AllowMembersEditMembership; } set { Data.AllowMembersEditMembership = value; } }
        public bool AllowRequestToJoinLeave { get { return Data.AllowRequestToJoinLeave; } set { Data.AllowRequestToJoinLeave = value; } }
        public bool AutoAcceptRequestToJoinLeave { get { return Data.AutoAcceptRequestToJoinLeave; } set { Data.AutoAcceptRequestToJoinLeave = value; } }
        public string RequestToJoinLeaveEmailSetting { get { return Data.RequestToJoinLeaveEmailSetting; } set { Data.RequestToJoinLeaveEmailSetting = value; } }
        public void AddUser(SPUser user) { if (!Data.Members.Contains(user.ID)) Data.Members.Add(user.ID); }
        /// <summary>
        /// email, name and notes are ignored here; the user is only ensured by login name.
        /// SharePoint uses these values when it adds the user.
        /// </summary>
        public void AddUser(string loginName, string email, string name, string notes) { AddUser(Web.EnsureUser(loginName)); }
        public void RemoveUser(SPUser user) { Data.Members.Remove(user.ID); }
        /// <summary>
        /// Does nothing, since every setter above changes the shared group data at once. SharePoint
        /// saves group property changes only when Update is called.
        /// </summary>
        public void Update() { }
    }

    public class SPGroupCollection : IEnumerable<SPGroup>
    {
        private readonly SPWeb web;
        private readonly List<SPGroupData> groups;
        internal SPGroupCollection(SPWeb web, List<SPGroupData> groups) { this.web = web; this.groups = groups; }
        public int Count { get { return groups.Count; } }
        public SPGroup this[int index] { get { return new SPGroup(groups[index], web); } }
        public SPGroup this[string name]
        {
            get
            {
                var data = groups.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
                if (data == null) throw new SPException("Group cannot be found.");
                return new SPGroup(data, web);
            }
        }
        public SPGroup GetByID(int id)
        {
            var data = groups.FirstOrDefault(g => g.Id == id);
            if (data == null) throw new SPException("Group cannot be found.");
            return new SPGroup(data, web);
        }
        /// <summary>Creates a site group with the owner and, when given, the default user as its first member.</summary>
        public void Add(string name, SPMember owner, SPUser defaultUser, string description)
        {
            var site = web.Data.Site;
            if (site.Groups.Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("The specified name is already in use.");
            var data = new SPGroupData { Id = site.NextPrincipalId++, Name = name, Description = description, OwnerId = owner != null ? owner.ID : 0 };
            if (defaultUser != null) data.Members.Add(defaultUser.ID);
            site.Groups.Add(data);
        }
        public void Remove(string name) { groups.RemoveAll(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)); }
        public void RemoveByID(int id)
        {
            groups.RemoveAll(g => g.Id == id);
            foreach (var w in web.Data.Site.AllWebs)
            {
                if (w.Assignments != null) w.Assignments.Remove(id);
                foreach (var l in w.Lists)
                {
                    if (l.Assignments != null) l.Assignments.Remove(id);
                    foreach (var i in l.Items) if (i.Assignments != null) i.Assignments.Remove(id);
                }
            }
        }
        public IEnumerator<SPGroup> GetEnumerator() { return groups.ToList().Select(g => new SPGroup(g, web)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPRoleDefinition
    {
        public SPRoleDefinition() { Id = nextId++; }
        public SPRoleDefinition(SPRoleDefinition roleDefinition) : this()
        {
            Name = roleDefinition.Name; Description = roleDefinition.Description; BasePermissions = roleDefinition.BasePermissions;
        }
        private static int nextId = 1073741830;
        public int Id { get; private set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public SPBasePermissions BasePermissions { get; set; }
        public SPRoleType Type { get; internal set; }
        public bool Hidden { get; set; }
        /// <summary>
        /// Does nothing here, because definitions are held as live objects and changes to them
        /// apply at once. SharePoint saves a role definition's changes only when Update is called.
        /// </summary>
        public void Update() { }

        internal static List<SPRoleDefinition> CreateDefaults()
        {
            const SPBasePermissions read = SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems | SPBasePermissions.ViewVersions
                | SPBasePermissions.ViewFormPages | SPBasePermissions.Open | SPBasePermissions.ViewPages | SPBasePermissions.BrowseUserInfo
                | SPBasePermissions.UseClientIntegration | SPBasePermissions.UseRemoteAPIs | SPBasePermissions.CreateAlerts;
            const SPBasePermissions contribute = read | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems
                | SPBasePermissions.DeleteVersions | SPBasePermissions.BrowseDirectories | SPBasePermissions.EditMyUserInfo | SPBasePermissions.ManagePersonalViews;
            return new List<SPRoleDefinition>
            {
                new SPRoleDefinition { Name = "Full Control", BasePermissions = SPBasePermissions.FullMask, Type = SPRoleType.Administrator },
                new SPRoleDefinition { Name = "Design", BasePermissions = contribute | SPBasePermissions.ManageLists | SPBasePermissions.AddAndCustomizePages | SPBasePermissions.ApproveItems, Type = SPRoleType.WebDesigner },
                new SPRoleDefinition { Name = "Edit", BasePermissions = contribute | SPBasePermissions.ManageLists, Type = SPRoleType.Editor },
                new SPRoleDefinition { Name = "Contribute", BasePermissions = contribute, Type = SPRoleType.Contributor },
                new SPRoleDefinition { Name = "Read", BasePermissions = read, Type = SPRoleType.Reader },
                new SPRoleDefinition { Name = "Limited Access", BasePermissions = SPBasePermissions.Open | SPBasePermissions.BrowseUserInfo, Type = SPRoleType.Guest, Hidden = true }
            };
        }
    }

    public class SPRoleDefinitionCollection : IEnumerable<SPRoleDefinition>
    {
        private readonly SPWeb web;
        private readonly List<SPRoleDefinition> definitions;
        internal SPRoleDefinitionCollection(SPWeb web, List<SPRoleDefinition> definitions) { this.web = web; this.definitions = definitions; }
        public int Count { get { return definitions.Count; } }
        public SPRoleDefinition this[int index] { get { return definitions[index]; } }
        public SPRoleDefinition this[string name]
        {
            get
            {
                var d = definitions.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
                if (d == null) throw new SPException("Permission level cannot be found.");
                return d;
            }
        }
        public SPRoleDefinition GetByType(SPRoleType roleType)
        {
            var d = definitions.FirstOrDefault(r => r.Type == roleType);
            if (d == null) throw new ArgumentException("The role type " + roleType + " is not defined.");
            return d;
        }
        public SPRoleDefinition GetById(int id) { return definitions.First(r => r.Id == id); }
        public void Add(SPRoleDefinition role)
        {
            if (definitions.Any(r => string.Equals(r.Name, role.Name, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("The permission level \"" + role.Name + "\" already exists.");
            role.Type = SPRoleType.None;
            definitions.Add(role);
        }
        public void Delete(string name) { definitions.RemoveAll(r => r.Name == name); }
        public IEnumerator<SPRoleDefinition> GetEnumerator() { return definitions.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPRoleDefinitionBindingCollection : List<SPRoleDefinition> { }

    public class SPRoleAssignment
    {
        private readonly SPSecurableObject parent;
        public SPRoleAssignment(SPPrincipal principal) { Member = principal; RoleDefinitionBindings = new SPRoleDefinitionBindingCollection(); }
        internal SPRoleAssignment(SPPrincipal principal, SPSecurableObject parent, List<SPRoleDefinition> bindings) : this(principal)
        {
            this.parent = parent;
            RoleDefinitionBindings.AddRange(bindings);
        }
        public SPPrincipal Member { get; private set; }
        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; private set; }
        public void ImportRoleDefinitionBindings(SPRoleDefinitionBindingCollection bindings) { RoleDefinitionBindings.Clear(); RoleDefinitionBindings.AddRange(bindings); }
        public void Update() { if (parent != null) parent.RoleAssignments.Add(this); }
    }

    public class SPRoleAssignmentCollection : IEnumerable<SPRoleAssignment>
    {
        private readonly SPSecurableObject parent;
        internal SPRoleAssignmentCollection(SPSecurableObject parent) { this.parent = parent; }
        private SPRoleAssignmentData Own
        {
            get { if (parent.OwnAssignments == null) throw new SPException("This operation is not allowed on an object that inherits permissions."); return parent.OwnAssignments; }
        }
        public int Count { get { return parent.EffectiveAssignments.Count; } }
        /// <summary>Sets the principal's roles here to the assignment's bindings.</summary>
        public void Add(SPRoleAssignment roleAssignment) { Own[roleAssignment.Member.ID] = new List<SPRoleDefinition>(roleAssignment.RoleDefinitionBindings); }
        public void Remove(int principalId) { Own.Remove(principalId); }
        public void Remove(SPPrincipal principal) { Own.Remove(principal.ID); }
        public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principal)
        {
            List<SPRoleDefinition> roles;
            if (!parent.EffectiveAssignments.TryGetValue(principal.ID, out roles)) throw new ArgumentException("The principal has no role assignment here.");
            return new SPRoleAssignment(principal, parent, roles);
        }
        public IEnumerator<SPRoleAssignment> GetEnumerator()
        {
            var web = parent.SecurityWeb;
            foreach (var pair in parent.EffectiveAssignments.ToList())
            {
                var user = web.Data.Site.Users.FirstOrDefault(u => u.Id == pair.Key);
                var group = web.Data.Site.Groups.FirstOrDefault(g => g.Id == pair.Key);
                SPPrincipal principal = user != null ? new SPUser(user, web) : group != null ? (SPPrincipal)new SPGroup(group, web) : null;
                if (principal != null) yield return new SPRoleAssignment(principal, parent, pair.Value);
            }
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Elevation: code run elevated opens sites as the system account.</summary>
    public static class SPSecurity
    {
        [ThreadStatic] private static int elevated;
        public delegate void CodeToRunElevated();
        /// <summary>
        /// Stored but never read in this stub. In SharePoint it decides whether access-denied
        /// exceptions raised in the thread are caught.
        /// </summary>
        public static bool CatchAccessDeniedException { get; set; }
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            elevated++;
            try { secureCode(); }
            finally { elevated--; }
        }

        /// <summary>The identity a new SPSite opens with: the system account when elevated or outside a request, else the request's user.</summary>
        internal static SPUserToken CurrentToken
        {
            get { return elevated > 0 || HttpContext.Current == null ? SPUserToken.SystemAccount : RequestToken; }
        }

        /// <summary>The request's user: its authenticated identity, else its HTTP Basic credentials (the password is not checked), else none.</summary>
        internal static SPUserToken RequestToken
        {
            get
            {
                var http = HttpContext.Current;
                if (http == null) return SPUserToken.SystemAccount;
                if (http.User != null && http.User.Identity != null && http.User.Identity.IsAuthenticated) return new SPUserToken(http.User.Identity.Name);
                string header = http.Request.Headers["Authorization"];
                if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
                try
                {
                    string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                    string login = pair.Contains(":") ? pair.Substring(0, pair.IndexOf(':')) : pair;
                    return login.Length == 0 ? null : new SPUserToken(login);
                }
                catch (FormatException) { return null; }
            }
        }
    }
}
