/*
 * Remembers which search index each user session is working with, storing the name in the ASP.NET
 * runtime cache under the session id with an absolute expiry. Only the constructor taking
 * IUserSession sets the session and cache fields.
 */
using System;
using System.Web;
using System.Web.Caching;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.Extensions;

namespace GallaTix.UnitTests
{
    public class LoggingInformationCache : ILoggingInformationCache, GallaTix.Configuration.IGlobalService, IGallaTixOverridable
    {
        private readonly IUserSession _userSession;
        internal Cache _cache;
        public LoggingInformationCache()
        {
            
        }

        public LoggingInformationCache(IUserSession userSession)
        {
            _userSession = userSession;
            _cache = HttpRuntime.Cache;
        }
        #region Implementation of ILoggingInformationCache

        public virtual string GetSearchIndexName()
        {
            // An absent or expired entry yields an empty string rather than null.
            var searchIndexName = _cache.Get(_userSession.SessionId);
            if(searchIndexName==null)
                return string.Empty;

            return searchIndexName.ToString();
        }

        public virtual string GetSessionId()
        {
            return _userSession.SessionId;
        }

        public void Add(string searchindexname)
        {
            Add(searchindexname, TimeSpan.FromHours(1));
        }

        #endregion

        internal void Add(string searchindexname, TimeSpan lifeSpan)
        {
            var now = SystemTime.Now;
            // Cache.Add does not overwrite an existing key, so the old entry is removed first. The
            // expiry uses SystemTime.Now: at 10:00 the default one hour expires at 11:00, with no
            // sliding expiration.
            _cache.Remove(_userSession.SessionId);
            _cache.Add(_userSession.SessionId, searchindexname, null, now.Add(lifeSpan), TimeSpan.Zero,
                       CacheItemPriority.Normal, null);           
        }

        internal bool Contains(string sessionId)
        {
            return _cache.Get(sessionId) != null;
        }

        internal void ClearCache()
        {
        }
    }
}
