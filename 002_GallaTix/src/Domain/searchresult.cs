/*
 * Carries one set of search results: hits, best bets, facets, sort orders, paging figures and the
 * response it came from. Many setters are internal or protected internal, which limits who can
 * fill these values in.
 */
using System;
using System.Collections.Generic;

namespace GallaTix.Domain
{
    public class SearchResult : INamed
    {
        public SearchResult()
        {
        }

        public string Message { get; internal set; }
        public int PaginationFirstHitNumber { get; set; }
        public int PaginationNumber { get; internal set; }
        public int TotalNumberOfPaginationPages { get; internal set; }
        public IEnumerable<SearchHit> Hits { get; set; }
        public IEnumerable<BestBet> BestBets { get; protected internal set; }
        public int TotalNumberOfHits { get; protected internal set; }
        public IEnumerable<SortOrder> SortOrders { get; protected internal set; }
        public IEnumerable<Facet> Facets { get; protected internal set; }
        public SearchResponse Response { get; set; }

        internal string RequestName { get; set; }

        /// <summary>
        /// Name reads and writes RequestName, so NamedList can find a result by its request name.
        /// </summary>
        public string Name
        {
            get { return RequestName; }
            set { RequestName = value; }
        }

        public int NumberOfHitsPerPage { get; internal set; }
        public int ResponseId { get; set; }

        /// <summary>
        /// NullResult's constructor sets this to true; ordinary results leave it false.
        /// </summary>
        public bool IsNull { get; internal set; }
        internal DateTime LastUpdated { get; set; }
        internal string SearchIndexName { get; set; }
    }
}
