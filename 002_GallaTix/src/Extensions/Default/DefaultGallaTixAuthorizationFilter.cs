/*
 * Runs a search response through an access predicate for each result and returns the same response
 * object. Filter reassigns AccessAllowed to accept every hit at the start of each call, so a
 * predicate set beforehand is not the one applied.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Castle.Core.Logging;
using GallaTix.Configuration;
using GallaTix.Domain;

namespace GallaTix.Extensions.Default
{
    /// <summary>
    /// Default access allowed filter. Every call resets AccessAllowed so that
    /// all hits in the search response are passed on.
    /// </summary>
	public class DefaultGallaTixAuthorizationFilter : IAuthorizeFilter, IGallaTixOverridable
    {
        public Predicate<SearchHit> AccessAllowed;

        public virtual SearchResponse Filter(SearchResponse inputSearchResponse)
        {
            AccessAllowed = hit => true;
            foreach (SearchResult searchResult in inputSearchResponse.Results)
            {
                // deniedHits is a deferred query, so Count() below enumerates it, and it is
                // enumerated again when passed on.
                var deniedHits = searchResult.Hits.Where(h => !AccessAllowed(h));
                if (deniedHits.Count() > 0)
                    RemoveHitsFromResponse(searchResult, deniedHits);
            }

            return inputSearchResponse;
        }
        
        private void RemoveHitsFromResponse(SearchResult searchResult, IEnumerable<SearchHit> deniedHits)
        {
            // A hit counts as denied when any denied hit has the same Identifier.
            searchResult.Hits.ToList().RemoveAll(h => (deniedHits.FirstOrDefault(d => d.Identifier == h.Identifier) != null));
        }

        public Castle.Core.Logging.ILogger Logger { get; set; }
    }
}
