using System;
using System.Security.Cryptography;
using System.Text;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.Domain;
using GallaTix.UI;

namespace GallaTix.Extensions.Default
{
    /// <summary>
    /// AspNetUserSession is used to access AspNet states (Session, request) in a abstracted way. It uses the static Context from WebUtility.
    /// 
    /// Override: Customizable
    /// Conditions: Use when to differ between users or call actions at various user states.
    /// 
    /// These states are accessible in whichever implemented IUserSession are used:
    /// - ShowSessionIdInUrl - Getter to determine whether the session id should be appended to the URL. default = false.
    /// - ClickTrackingInitialized - Getter / setter to check whether click tracking has been initialized for the user. 
    ///     This is regardless of whether this is configured to be enabled or not.
    /// - SessionId - Getter which returns the session id from the session state or the request. If not found; creates a new one as an MD5 hash of the AspNet SessionID.
    /// - LoggedInUser - A getter function for the ILoggedInUser within the constructor.
    /// - Url - The raw url of the current request without the GallaTix parameters.
    /// </summary>
    public class AspNetUserSession : IUserSession, IGlobalService, IGallaTixOverridable
    {
        private readonly ILoggedInUser _loggedInUser;

        public bool ShowSessionIdInUrl { get { return false; } }

        /// <summary>
        /// Used to determine whether click tracking has been initialized for the user. 
        /// This is regardless of whether this is configured to be enabled or not.
        /// </summary>
        public bool ClickTrackingInitialized
        {
            // Any non-null value counts as initialized, so assigning false still reads back as
            // true afterwards.
            get { return WebUtility.Context.Session["clickTrackingEnabled"] != null; }
            set { WebUtility.Context.Session["clickTrackingEnabled"] = value; }
        }

        public string SessionId { get { return GetSessionId(); } }

        /// <summary>
        /// Retreives session id from session state or request.
        /// </summary>
        /// <returns></returns>
        private string GetSessionId()        
        {            
            // Without session state (for example, a handler that does not enable it) no id can be
            // stored, so callers get an empty string instead of a new id each request.
            if (WebUtility.Context.Session == null)
            {
                return string.Empty;
            }

            var sessionId = GallaTix.Domain.Session.RetrieveSessionIdFromSessionState();
            if (string.IsNullOrEmpty(sessionId))
            {
                // Falls back to an id carried on the request so a visitor keeps the same id when
                // it arrives in the URL or form.
                sessionId = GallaTix.Domain.Session.RetrieveSessionIdFromRequest();
                if (String.IsNullOrEmpty(sessionId))
                {
                    // Only reached when neither session state nor the request holds an id; the
                    // result is derived from the ASP.NET session id, so it stays stable for that
                    // session.
                    sessionId = GenerateSessionId(WebUtility.Context.Session.SessionID);                                
                }
                // Cached under "si" so later calls in the same session return this value without
                // hashing again.
                WebUtility.Context.Session.Add("si", sessionId);
            }
            return sessionId;
        }

        /// <summary>
        /// Convert sessionid into an MD5 hash, encode it as a hex string and return it.        
        /// </summary>
        /// <param name="sessionId">The session id string that should be converted to an MD5 hash.</param>
        /// <returns>A new session id as an MD5 hash.</returns>
        internal virtual string GenerateSessionId(string sessionId)
        {
            var encoding = new ASCIIEncoding();            
            var md5 = MD5.Create();
            // The digest is read back from md5.Hash rather than the return value; both hold the
            // same 16 bytes, giving a 32-character hex string.
            md5.ComputeHash(encoding.GetBytes(sessionId));
            return HexEncoding.ByteArrayToHexString(md5.Hash);
        }

        public virtual ILoggedInUser LoggedInUser { get { return _loggedInUser; } }

        /// <summary>
        /// RawUrl includes the query string, so GallaTix parameters are stripped to give a base
        /// URL for building new links.
        /// </summary>
        public string Url { get { return UrlBuilder.RemoveGallaTixParams(WebUtility.Context.Request.RawUrl); } }

        public AspNetUserSession(ILoggedInUser loggedInUser)
        {
            _loggedInUser = loggedInUser;
        }

        public AspNetUserSession()
        {
        }
    }
}
