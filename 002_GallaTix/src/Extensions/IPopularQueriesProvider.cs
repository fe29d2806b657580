using System.Collections.Generic;

namespace GallaTix.Extensions
{
    /// <summary>
    /// Takes the same language and count parameters as IPopularQueriesCache, which can hold its
    /// results.
    /// </summary>
    public interface IPopularQueriesProvider : IGallaTixOverridable
    {
        /// <summary>
        /// Fetches the most commonly used queries by the users in JSON-format.
        /// </summary>
        /// <param name="numberOfQueries">The number of queries to fetch from the service</param>
        /// <returns></returns>
        List<string> Fetch(string language, int numberOfQueries);
    }
}
