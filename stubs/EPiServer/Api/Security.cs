// Stand-in for the CMS (a plain one that lets the integration run), not the real product.
// Access lists, the current principal and the virtual roles (Everyone, Anonymous, Authenticated,
// Administrators). The Administrators role holds whoever is in one of the roles of appSettings
// "EPiServer:AdministratorRoles" (default "Administrators,WebAdmins").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Web;
using EPiServer.Core;
using EPiServer.StandIn;

namespace EPiServer.Security
{
    [Flags]
    public enum AccessLevel
    {
        NoAccess = 0, Read = 1, Create = 2, Edit = 4, Delete = 8, Publish = 16, Administer = 32, FullAccess = 63
    }

    // One entry of an access list: a user or role name and its access.
    public class RawACE
    {
        public RawACE(string name, AccessLevel access) { Name = name; Access = access; }
        public string Name { get; set; }
        public AccessLevel Access { get; set; }
    }

    public class AccessControlList
    {
        readonly List<RawACE> _entries = new List<RawACE>();

        public AccessControlList() { }
        public AccessControlList(IEnumerable<RawACE> entries) { _entries.AddRange(entries.Select(e => new RawACE(e.Name, e.Access))); }

        public RawACE[] ToRawACEArray() => _entries.Select(e => new RawACE(e.Name, e.Access)).ToArray();

        // Whether the current principal has all of the access levels asked for.
        public bool QueryDistinctAccess(AccessLevel access) => QueryDistinctAccess(PrincipalInfo.CurrentPrincipal, access);

        // Joins the access of every entry naming the principal's user name, one of its roles or one
        // of its virtual roles, and checks that it holds all of the access asked for.
        public bool QueryDistinctAccess(IPrincipal principal, AccessLevel access)
        {
            var granted = AccessLevel.NoAccess;
            foreach (var e in _entries)
                if (Matches(principal, e.Name)) granted |= e.Access;
            return (granted & access) == access;
        }

        static bool Matches(IPrincipal principal, string name)
        {
            if (VirtualRoles.IsVirtualRole(name)) return VirtualRoles.IsPrincipalInVirtualRole(principal, name, null);
            if (principal == null || !principal.Identity.IsAuthenticated) return false;
            return string.Equals(principal.Identity.Name, name, StringComparison.OrdinalIgnoreCase) || principal.IsInRole(name);
        }

        // "Name:Access;Name:Access", e.g. "Everyone:Read;WebEditors:Read, Edit".
        public override string ToString() => string.Join(";", _entries.Select(e => e.Name + ":" + e.Access));
    }

    public class PrincipalInfo
    {
        PrincipalInfo(IPrincipal principal) { Principal = principal; }

        public static PrincipalInfo Current => new PrincipalInfo(CurrentPrincipal);

        // The request's user, else the thread's; an anonymous principal when there is none.
        public static IPrincipal CurrentPrincipal
        {
            get
            {
                var context = HttpContext.Current;
                var principal = (context != null ? context.User : null) ?? Thread.CurrentPrincipal;
                return principal ?? CmsUsers.Anonymous;
            }
            set
            {
                if (HttpContext.Current != null) HttpContext.Current.User = value;
                Thread.CurrentPrincipal = value;
            }
        }

        public IPrincipal Principal { get; private set; }
        public string Name => Principal.Identity.Name ?? string.Empty;

        // The roles the principal is in, out of the roles the site knows (see CmsUsers).
        public IEnumerable<string> RoleList
        {
            get { return CmsUsers.KnownRoles().Where(Principal.IsInRole).ToList(); }
        }
    }

    public static class VirtualRoles
    {
        static readonly string[] _roles = { EveryoneRole.RoleName, "Anonymous", "Authenticated", "Administrators" };

        public static IEnumerable<string> GetAllRoles() => _roles;

        internal static bool IsVirtualRole(string role) => _roles.Contains(role, StringComparer.OrdinalIgnoreCase);

        public static bool IsPrincipalInVirtualRole(IPrincipal principal, string role, object context)
        {
            bool authenticated = principal != null && principal.Identity != null && principal.Identity.IsAuthenticated;
            switch ((role ?? string.Empty).ToLowerInvariant())
            {
                case "everyone": return true;
                case "anonymous": return !authenticated;
                case "authenticated": return authenticated;
                case "administrators": return authenticated && CmsUsers.AdministratorRoles.Any(principal.IsInRole);
                default: return false;
            }
        }
    }

    public class EveryoneRole
    {
        public const string RoleName = "Everyone";
    }

    public class ContentSecurityEventArg : EventArgs
    {
        public ContentSecurityEventArg(ContentReference contentLink) { ContentLink = contentLink; }
        public ContentReference ContentLink { get; private set; }
    }
}
