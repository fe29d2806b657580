/*
 * Overridable validation with one Validate overload per request shape; every overload returns
 * void, so a rejection can only be signalled by throwing or by changing state.
 */
using GallaTix.Domain;
using GallaTix.Extensions;

namespace GallaTix.Extensions
{
    public interface IGallaTixValidator : IGallaTixOverridable
    {
        void Validate(
            SearchRequest searchRequest,
            SearchContext searchContext);

        void Validate(ClickRegistrationRequest clickRegistrationRequest);

        void Validate(PopularQueriesRequest popularQueriesRequest);

        /// <summary>
        /// Validates a bare query text and UI language pair.
        /// </summary>
        void Validate(string queryText, string uiLanguage);

        void Validate(CachedPageRequest cachedPageRequest);
    }
}
