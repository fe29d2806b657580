using System.Collections.Generic;
using System.Linq;
using GallaTix.Common;
using WebService = GallaTix.Domain.WebService;

namespace GallaTix.Domain
{
    /// <summary>
    /// Represents a search response that was retrieved when sending a search request with SearchRequest
    /// Contains a NamedList collection of SearchResult objects which represents all the different search results 
    /// that were retrieved when searching multiple collections.
    /// </summary>
    public class SearchResponse
    {
        /// <summary>
        /// Starts as an empty list, so Status and Results never see null unless the setter assigns
        /// one.
        /// </summary>
        private NamedList<SearchResult> results;

        /// <summary>
        /// Session id
        /// </summary>
        public string SessionId { get; internal set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SearchResponse()
        {
            results = new NamedList<SearchResult>();
        }

        /// <summary>
        /// Gets or sets the name of the site search index that was queried in order to retrieve this response.
        /// </summary>
        public string SearchIndexName { get; set; }

        /// <summary>
        /// Gets or sets the spelling suggestions for this search request. Not necessarily the same as the ones that are set
        /// in a given SearchResult object. 
        /// </summary>
        public IEnumerable<SpellingSuggestion> SpellingSuggestions { get; set; }

        /// <summary>
        /// Gets the query refinements for this search request.
        /// </summary>
        public IEnumerable<QueryRefinement> QueryRefinements { get; set; }

        /// <summary>
        /// Gets the user query that was used to achieve this response.
        /// </summary>
        public string UserQuery { get; set; }

        /// <summary>
        /// If thie search request was not interactive (i.e. no usefull query was supplied by the user)
        /// then the search engine will report that the query was not understood.
        /// This is true by default, and will be false if a valid query was submitted.
        /// </summary>
        internal bool SentQueryUnderstood { get; set; }

        /// <summary>
        /// Returns one or more collections of search results for the task of this request.
        /// Note: These collections are however not uniform, and the Valid and InvalidQuery are state only, meaning we are
        /// missing the semantic meaning of the hits.
        /// </summary>
        internal SearchResponseStatus Status
        {
            get
            {
                // Every result's response must have understood the query; counts are summed across
                // all results. Spelling suggestions are read from each result's own response, so a
                // null collection there throws.
                return GetStatus(Results.TrueForAll(s => s.Response.SentQueryUnderstood),
                    results.Sum(s => s.Hits.Count()),
                    results.Sum(s => s.Response.SpellingSuggestions.Count()),
                    results.Sum(s => s.BestBets.Count()));
            }
        }

        /// <summary>
        /// Gets or sets the search results.
        /// </summary>
        public NamedList<SearchResult> Results
        {
            get { return results; }
            internal set { results = value; }
        }

        /// <summary>
        /// Gets or sets the search context of the response.
        /// </summary>
        public SearchContext SearchContext { get; set; }


        /// <summary>
        /// Get the status of this response, based on counts of various results, and we are missing the 
        /// semantic meaning of the results. NOT INVARIANT.
        /// </summary>
        /// <param name="sendQueryUnderstood"></param>
        /// <param name="noOfHits"></param>
        /// <param name="noOfSpellingSuggestions"></param>
        /// <param name="noOfBestBets"></param>
        /// <returns></returns>
        private SearchResponseStatus GetStatus(bool sendQueryUnderstood, int noOfHits, int noOfSpellingSuggestions, int noOfBestBets)
        {
            // Order matters: a not-understood query reports InvalidQuery even when hits exist.
            if (!sendQueryUnderstood)
            {
                return SearchResponseStatus.InvalidQuery;
            }
            else if ((noOfHits + noOfBestBets) == 0 && noOfSpellingSuggestions > 0)
            {
                return SearchResponseStatus.SpellingSuggestionsOnly;
            }
            else if ((noOfHits + noOfBestBets) == 0)
            {
                return SearchResponseStatus.NoHits;
            }
            else
            {
                return SearchResponseStatus.Valid;
            }
        }
    }

}
