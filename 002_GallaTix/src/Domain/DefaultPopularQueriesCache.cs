/*
 * Keeps the latest popular-query list for each language in memory. Callers check HasExpired, store
 * a fresh list with Update and read it with Fetch. Fetch serves whatever is stored, expired or
 * not.
 */
using System.Collections.Generic;
using GallaTix.Common;
using GallaTix.Extensions;

namespace GallaTix.Domain
{
    public class DefaultPopularQueriesCache: IPopularQueriesCache
    {
        private Dictionary<string, PopularQueriesCacheItem> _popularQueries;
        private IExpiration _expiration;

        public DefaultPopularQueriesCache(IExpiration expiration)
        {
            _expiration = expiration;
            _popularQueries = new Dictionary<string, PopularQueriesCacheItem>();
        }

        public bool HasExpired(string language, int numberOfQueries)
        {
            if(_popularQueries.ContainsKey(language) == false) return true;
            // A changed requested count also counts as stale. Asking for 10 after caching 5 forces
            // a refresh even inside the expiry window.
            if(_popularQueries[language].Queries.Count == 0 || _popularQueries[language].NumberOfQueries != numberOfQueries) return true;
            return _expiration.Expired(_popularQueries[language].LastUpdated);
        }

        public void Update(string language, int numberOfQueries, List<string> queries)
        {
            // Replaces the whole entry and stamps it with SystemTime.Now, the time that HasExpired
            // later hands to IExpiration.
            var cacheItem = new PopularQueriesCacheItem(language, numberOfQueries, SystemTime.Now, queries);
            if (_popularQueries.ContainsKey(language))
            {
                _popularQueries[language] = cacheItem;
            } else
            {
                _popularQueries.Add(language, cacheItem);
            }
        }

        public List<string> Fetch(string language, int numberOfQueries)
        {
            var result = new List<string>();
            if(_popularQueries.ContainsKey(language))
            {
                var queries = _popularQueries[language].Queries;
                // Caps the count at the number stored. With 10 stored, asking for 5 gives the
                // first 5 and asking for 20 gives all 10. A negative count makes GetRange throw.
                var numberToDisplay = numberOfQueries > queries.Count ? queries.Count : numberOfQueries;
                result = queries.GetRange(0, numberToDisplay);
            }

            return result;
        }
    }
}
