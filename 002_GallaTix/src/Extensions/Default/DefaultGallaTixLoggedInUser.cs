using System.Collections.Generic;
using GallaTix.Configuration;

namespace GallaTix.Extensions.Default
{
    /// <summary>
    /// Added for backwards compatibility. This class is not in use as we no longer verify external tokens.
    /// </summary>
    public class DefaultGallaTixLoggedInUser : ILoggedInUser, IGlobalService, IGallaTixOverridable
    {
        #region ILoggedInUser Members

        /// <summary>
        /// Fixed values: no roles, empty user name, empty token, and IsInRole always returns true.
        /// </summary>
        public IEnumerable<string> UserRoles
        {
            get { return new List<string>(); }
        }

        public string UserName
        {
            get { return string.Empty; }
        }

        public string CreateToken()
        {
            return string.Empty;
        }

        public bool IsInRole(List<string> role)
        {
            return true;
        }

        #endregion
    }
}
