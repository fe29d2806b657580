/*
 * Serves popular queries for a language and count from a cache, and refreshes that cache entry
 * from the statistics web service only when it has expired.
 */
using System.Collections.Generic;
using GallaTix.Domain;

namespace GallaTix.Extensions.Default
{
    public class DefaultPopularQueriesProvider : IPopularQueriesProvider, IGallaTixOverridable
    {
        private readonly IGallaTixTranslator translator;
        private readonly IGallaTixValidator validator;
        private readonly IGallaTixWebService webService;
        private readonly IPopularQueriesCache cache;

        public DefaultPopularQueriesProvider(IPopularQueriesCache cache, IGallaTixWebService webService, IGallaTixValidator validator, IGallaTixTranslator translator)
        {
            this.cache = cache;
            this.webService = webService;
            this.validator = validator;
            this.translator = translator;
        }

        public List<string> Fetch(string language, int numberOfQueries)
        {
            List<string> result = new List<string>();
            PopularQueriesRequest popularQueriesRequest = new PopularQueriesRequest(language, numberOfQueries);

            // Validation runs before the cache is consulted, so invalid input throws even when
            // cached data exists.
            validator.Validate(popularQueriesRequest);
            if (cache.HasExpired(language, numberOfQueries))
            {
                // result only fills the cache; the caller receives the cached list.
                result = translator.ToPopularQueriesResponse(webService.doStatistics(translator.ToPopularQueriesRequest(popularQueriesRequest)), popularQueriesRequest).Results;
                cache.Update(language, numberOfQueries, result);
            }

            // The cache is keyed by both language and count, so ("en", 10) and ("en", 5) are
            // separate entries.
            return cache.Fetch(language, numberOfQueries);
        }
    }
}
