/*
 * Exposes the current EPiServer principal's name and roles, and builds a quoted, comma-separated
 * token from them. UserRoles is recomputed on every read, so CreateToken and IsInRole each query
 * the current principal again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EPiServer.Security;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.Extensions;

namespace GallaTix.EPiServer
{
    public class EPiServerLoggedInUser : ILoggedInUser, IGlobalService
    {
        public virtual IEnumerable<string> UserRoles
        {
            get
            {
                IEnumerable<string> userRoles = new List<string>();
                // Keeps only the virtual roles the current principal belongs to; the query runs
                // when AddRange enumerates it.
                userRoles = VirtualRoles.GetAllRoles().Where(r => VirtualRoles.IsPrincipalInVirtualRole(PrincipalInfo.Current.Principal, r, null));
                var roleList = PrincipalInfo.Current.RoleList.ToList();
                roleList.Add(PrincipalInfo.Current.Principal.Identity.Name);
                var totalUserRoles = new List<string>();
                totalUserRoles.AddRange(userRoles);
                totalUserRoles.AddRange(roleList);
                // The Everyone role is added once at the end if no source supplied it; any other
                // duplicates are kept.
                if (!totalUserRoles.Contains(EveryoneRole.RoleName))
                    totalUserRoles.Add(EveryoneRole.RoleName);
                return totalUserRoles;
            }
        }

        protected virtual bool NoUserLoggedIn()
        {
            return !WebUtility.Context.User.Identity.IsAuthenticated;
        }

        public virtual string UserName
        {
            get
            {
                return PrincipalInfo.Current.Principal.Identity.Name ?? string.Empty;
            }
        }

        public virtual string CreateToken()
        {
            var token = new StringBuilder();
            // Each non-empty role is lowercased, wrapped in single quotes and followed by a comma.
            UserRoles.ToList().Where(r=>!string.IsNullOrEmpty(r)).ToList().ForEach(r => token.Append(string.Format("'{0}',", r.ToLower())) );
            // With a user name, the lowercased quoted name closes the token, so it appears twice;
            // without one, the trailing comma is dropped instead.
            if (!string.IsNullOrEmpty(UserName))
            {
                token.Append(string.Format("'{0}'", UserName.ToLower()));
            }
            else
            {
                token.Remove(token.Length - 1, 1);
            }
            return token.ToString();
        }

        public bool IsInRole(List<string> role)
        {
            // Null or empty input returns false; otherwise the result is true when any role
            // equals, case-sensitively, an entry in the list.
            if (role == null || role.Count == 0)
                return false;

            return UserRoles.Any(x => role.Contains(x));
        }
    }
}
