/*
 * Stores popular query lists addressed by a language and query count pair, with an expiry check,
 * an update and a fetch.
 */
using System.Collections.Generic;

namespace GallaTix.Extensions
{
    public interface IPopularQueriesCache : IGallaTixOverridable
    {
        bool HasExpired(string language, int numberOfQueries);
        void Update(string language, int numberOfQueries, List<string> queries);
        List<string> Fetch(string language, int numberOfQueries);
    }
}
