namespace GallaTix.Stubs
{
    using System.Collections.Generic;

    using GallaTix.Configuration;
    using GallaTix.Extensions;

    /// <summary>
    /// Used for test purpose.
    /// <strong>
    /// DO NOT USE THIS CLASS IN PRODUCTION!
    /// </strong>
    /// </summary>
    public class TestUserSession : IUserSession, IGlobalService, IGallaTixOverridable
    {
        /// <summary>
        /// Static, so the stored key/value data is shared by every instance in the process.
        /// </summary>
        private static Dictionary<string, string> session = new Dictionary<string, string>();
        private readonly ILoggedInUser _loggedInUser;
        private string _uiLanguage = "sv";
        /// <summary>
        /// A fixed session id so tests can check URLs and click registrations against a known
        /// value.
        /// </summary>
        internal string _sessionId = "0df84039ec56f2dac6ac58d7f7225de8";

        internal TestUserSession()
        {
        }

        public TestUserSession(ILoggedInUser loggedInUser)
        {
            this._loggedInUser = loggedInUser;
        }
        public string LastQuery { get; set; }

        /// <summary>
        /// The user that's logged in.
        /// </summary>
        public ILoggedInUser LoggedInUser
        {
            get
            {
                return this._loggedInUser;
            }
        }
        
        public bool ShowSessionIdInUrl { get; set; }
        
        public bool ClickTrackingInitialized { get; set; }

        /// <summary>
        /// The current search index name.
        /// </summary>
        public string SearchIndexName { get; private set; }

        public string Url { get; private set; }

        /// <summary>
        /// Gets/sets the session id.
        /// </summary>
        public string SessionId
        {
            get
            {
                return this._sessionId;
            }

            set
            {
                this._sessionId = value;
            }
        }

        /// <summary>
        /// Gets/sets the client IP address.
        /// </summary>
        public string ClientIpAddress { get; set; }

        public string ReferringUrl { get; set; }

        /// <summary>
        /// Clears all the <i>Session</i> data.
        /// </summary>
        public void Abandon()
        {
            // Replaces the shared dictionary for all instances. The session id and language are
            // kept.
            session = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets/sets the UI language.
        /// </summary>
        public string UILanguage
        {
            get
            {
                return this._uiLanguage;
            }

            set
            {
                this._uiLanguage = value;
            }
        }

        protected string Get(string key)
        {
            // A missing key gives an empty string instead of throwing.
            if (!session.ContainsKey(key))
            {
                return string.Empty;
            }

            return session[key];
        }

        protected void Set(string key, string value)
        {
            // The indexer assignment below already inserts missing keys, so the Add only runs
            // first for new keys.
            if (!session.ContainsKey(key))
            {
                session.Add(key, value);
            }

            session[key] = value;
        }
    }
}
