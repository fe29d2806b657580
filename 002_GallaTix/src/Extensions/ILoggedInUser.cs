/*
 * Current user, marked as a global service: name, roles, a string token, and a role check against
 * a list of role names.
 */
using System.Collections;
using System.Collections.Generic;
using GallaTix.Configuration;

namespace GallaTix.Extensions
{
    public interface ILoggedInUser : IGallaTixOverridable, IGlobalService
    {
        IEnumerable<string> UserRoles { get; }
        string UserName { get; }
        string CreateToken();
        bool IsInRole(List<string> role);
    }
}
