using GallaTix.Configuration;
using GallaTix.Domain;
using GallaTix.UI;
using GallaTix.Common;

namespace GallaTix.Extensions.Default
{
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// NoServerStateUsersession uses the default mechanism of GallaTix where the session id is inserted in the url.
    /// </summary>
    public class NoServerStateUserSession : IUserSession, IGlobalService, IGallaTixOverridable
    {
		private readonly ILoggedInUser _loggedInUser;

		public NoServerStateUserSession(ILoggedInUser loggedInUser)
		{
			_loggedInUser = loggedInUser;
		}
       
		#region IUserSession Members
		public string Name { get; set; }

        /// <summary>
        /// Prefers an id already carried by the request; otherwise derives a new one from the user
        /// name plus a random number, so each call without one may yield a different id.
        /// </summary>
        public string SessionId
        {
            get
            {
                string sessionId = Session.RetrieveSessionIdFromRequest();
                if (string.IsNullOrEmpty(sessionId))
                    sessionId = new Session(_loggedInUser.UserName + NextSecureRandom()).SessionId;

                return sessionId;
            }
        }

        /// <summary>
        /// Masking with int.MaxValue clears the sign bit, so the result is always in the range 0 to
        /// int.MaxValue and never negative.
        /// </summary>
        private static int NextSecureRandom()
        {
            byte[] bytes = new byte[4];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToInt32(bytes, 0) & int.MaxValue;
        }

        [Obsolete("Use WebUtility.ValidSessionId().", true)]
        public bool ValidSessionId(string test)
        {
            return Session.ValidSessionId(test);
        }

        // Set this to true if the sessionId should be encoded in the URL sent back from GallaTix.
        public bool ShowSessionIdInUrl
        {
            get { return true; }
        }

        /// <summary>
        /// Reports true when the raw url carries the "si" parameter; the setter ignores assigned
        /// values.
        /// </summary>
        public bool ClickTrackingInitialized
        {
            get { return new UrlBuilder(Common.WebUtility.Context.Request.RawUrl).ContainsParam("si"); }
            set
            {
               
            }
        }

		public virtual ILoggedInUser LoggedInUser 
		{
			get { return _loggedInUser; }
		}
        /// <summary>
        /// The raw request url with the GallaTix-specific parameters stripped.
        /// </summary>
        public string Url
        {
            get { return UrlBuilder.RemoveGallaTixParams(Common.WebUtility.Context.Request.RawUrl); }
        }

       #endregion
    }
}
