/*
 * Decides whether the logged-in user may see diagnostics. It hands ILoggedInUser.IsInRole a list
 * of role names parsed from a pipe-separated string. The list is parsed on the first read of
 * AuthorizedRoles and then kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GallaTix.Configuration;
using GallaTix.Extensions;

namespace GallaTix.Diagnostics
{
    public class DiagnosticsPermissions : IGlobalService
    {
        private readonly ILoggedInUser _loggedInUser;

        public DiagnosticsPermissions(ILoggedInUser loggedInUser, string enableForRoles): this(loggedInUser)
        {
            EnableForRoles = enableForRoles;
        }

        public DiagnosticsPermissions(ILoggedInUser loggedInUser)
        {
            _loggedInUser = loggedInUser;
        }

        private List<string> _authorizedRoles;
        public List<string> AuthorizedRoles
        {
            get
            {
                // Parsed once, so later changes to EnableForRoles are not seen. Setting
                // AuthorizedRoles to null makes the next read parse the string again.
                _authorizedRoles = _authorizedRoles ?? CreateAuthorizedRolesList();
                return _authorizedRoles;
            }
            internal set
            {
                _authorizedRoles = value;
            }
        }

        private List<string> CreateAuthorizedRolesList()
        {
            var result = new List<string>();
            // Null or empty gives an empty list. "Admin|Editors" gives ["Admin", "Editors"], and
            // empty segments, as in "Admin|", are kept as empty strings.
            if(string.IsNullOrEmpty(EnableForRoles) || !EnableForRoles.Split('|').Any()){
                return result;
            }
            EnableForRoles.Split('|').ToList().ForEach(x => result.Add(x));
            return result;
        }

        internal string EnableForRoles { get; set; }

        internal bool CanShowDiagnostics()
        {
            return _loggedInUser.IsInRole(AuthorizedRoles);
        }
    }
}
