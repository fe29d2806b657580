/*
 * Runs searches against one configured index and merges the answers. Search and List prepare their
 * input and hand off to InternalSearch. InternalSearch validates the requests, sends each one in
 * turn to the search result provider with the index culture, and folds the separate responses into
 * a single SearchResponse through AggregateSearchResponse. The provider only sees the search
 * context that Initialize copies into it, so SearchContext must be set first. Popular queries,
 * cached pages and the stats URL come from their own providers, while popular hits go through the
 * same search path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using GallaTix.Common;
using GallaTix.Domain;
using GallaTix.Extensions;
using GallaTix.Extensions.Internal;

namespace GallaTix.SearchIndexes
{
    public class SearchIndex : IStatsUrl, IGallaTixOverridable, ILoggable
    {
        private readonly IPageCacheProvider _pageCacheProvider;
        private readonly IStatsUrlProvider _statsUrlProvider;
        private readonly GallaTixSearchIndexConfiguration _configuration;
        private readonly ISearchResultProvider _searchResultProvider;
        /// <summary>
        /// Stays null until the CultureInfo getter or the internal setter fills it.
        /// </summary>
        private CultureInfo _cultureInfo;

        public SearchIndex(ISearchResultProvider searchResultProvider, IPageCacheProvider pageCacheProvider, IStatsUrlProvider statsUrlProvider,
                           GallaTixSearchIndexConfiguration configuration)
        {
            _searchResultProvider = searchResultProvider;
            _pageCacheProvider = pageCacheProvider;
            _statsUrlProvider = statsUrlProvider;
            _configuration = configuration;
        }

        public CultureInfo CultureInfo
        {
            get
            {
                // The first read captures the calling thread's UI culture and keeps it, so later
                // reads from threads with another UI culture still get the first one.
                if (_cultureInfo == null)
                {
                    _cultureInfo = Thread.CurrentThread.CurrentUICulture;
                }
                return _cultureInfo;
            }
            internal set { _cultureInfo = value; }
        }

        #region IStatsUrl Members

        /// <summary>
        /// Explicit interface member, so it is reached only through an IStatsUrl reference; each
        /// read asks the provider again.
        /// </summary>
        string IStatsUrl.Url
        {
            get { return _statsUrlProvider.FetchUrl(); }
        }

        #endregion

        public string Name
        {
            get { return _configuration.Name; }
        }

        public SearchContext SearchContext { get; set; }

        public string DisplayName
        {
            get { return _configuration.DisplayName; }
        }

        /// <summary>
        /// The provider is resolved on every call from the container registered under this index's
        /// Name.
        /// </summary>
        public List<string> GetPopularQueries(string language, int numberOfQueries)
        {
            return IoC.SearchIndexContainer(Name).Resolve<IPopularQueriesProvider>().Fetch(language, numberOfQueries);
        }
        /// <summary>
        /// Builds one unnamed request whose StaticQuery is the query and passes the same query as
        /// the user query, then returns only the hits of the first result; numberOfHits 5 asks for
        /// 5 hits per page.
        /// </summary>
        public IEnumerable<SearchHit> GetPopularHits(int numberOfHits, string query)
        {            
            var searchRequest = new SearchRequest
                                   {
                                       StaticQuery = query,
                                       UserQueryProvided = false,
                                       NumberOfHitsPerPage = numberOfHits };
            return InternalSearch("popularHitsQuery", query, searchRequest).Results[0].Hits;
        }

        public IGallaTixLogger Logger { get; set; }

        internal CachedPage GetCachedPage(string url, int ordinalhitNumber, string userQuery, int responseId,
                                          string searchPageName)
        {
            return _pageCacheProvider.Fetch(url, ordinalhitNumber, userQuery, responseId, searchPageName);
        }

        /// <summary>
        /// Copies the current SearchContext into the result provider; call it after setting
        /// SearchContext, because assigning a new context later does not reach the provider.
        /// </summary>
        internal void Initialize()
        {
            _searchResultProvider.SearchContext = SearchContext;
        }

        /// <summary>
        /// Changes the caller's own request objects: each gets UserQueryProvided false and a
        /// prefixed StaticQuery, so "type:news" becomes "* type:news", and a request reused in a
        /// second call becomes "* * type:news". The user query passed on is empty.
        /// </summary>
        public SearchResponse List(string pageName, params SearchRequest[] searchRequests)
        {
            if (searchRequests == null || searchRequests.Count() == 0)
            {
                throw new ArgumentNullException("searchRequests", "You must provide atleast 1 search request");
            }

            searchRequests.ToList().ForEach(s =>
                                                {
                                                    s.UserQueryProvided = false;
                                                    s.StaticQuery = string.Format("* {0}", s.StaticQuery);
                                                });
            return InternalSearch(pageName, string.Empty, searchRequests);
        }

        /// <summary>
        /// Logger is used without a null check, so it must be assigned before any search.
        /// </summary>
        private SearchResponse InternalSearch(string searchPageName, string userQuery, params SearchRequest[] searchRequests)
        {
            // Names the index, so that the log can be filtered by index.
            Logger.Info(string.Format("Begin search - Search Index: {0}, Search Page: {1}, Query: {2}, Number of Search Requests: {3}",
                                      Name, searchPageName, userQuery, searchRequests.Count()));

            #region Validering

            if (searchPageName == null)
            {
                throw new ArgumentNullException("SearchPageName");
            }
            if (searchRequests == null)
            {
                throw new ArgumentNullException("searchRequests");
            }
            if (searchPageName == string.Empty)
            {
                throw new ArgumentException("SearchPageName must not be empty", "SearchPageName");
            }
            if (searchRequests.Length == 0)
            {
                throw new ArgumentException("searchRequests must not be empty", "searchRequests");
            }

            // At most one request may leave Name null or empty; two unnamed requests throw here,
            // while a single unnamed request passes.
            if (searchRequests.Count(s => string.IsNullOrEmpty(s.Name)) > 1)
            {
                throw new ArgumentException(
                    "searchRequest name must not be empty when multiple requests are submitted. Please set Name property on search requests.",
                    "searchRequests");
            }
            // Groups requests by Name; names "a", "a", "b" produce the message "Search request
            // names must be unique (a)".
            var nonUniqueSearchRequests = searchRequests.GroupBy(s => s.Name).Where(g => g.Count() > 1);
            if (nonUniqueSearchRequests.Count() > 0)
            {
                var stringBuilder = new StringBuilder();
                nonUniqueSearchRequests.ToList().ForEach(d => stringBuilder.Append(d.Key + " "));
                throw new ArgumentException(string.Format("Search request names must be unique ({0})", stringBuilder.ToString().Trim()),"searchRequests");
            }
            #endregion

            var searchResponses = new List<SearchResponse>(searchRequests.Length);
            var numberOfQueryRefinements = 0;
            // Requests are fetched one after another in array order, each first stamped with the
            // page name. The refinement count kept is the largest one requested, with null
            // counting as 0, so 3, null and 5 give 5.
            foreach (SearchRequest searchRequest in searchRequests)
            {
                searchRequest.SearchPageName = searchPageName;
                var response = _searchResultProvider.Fetch(userQuery, searchRequest, CultureInfo);

                searchResponses.Add(response);
                numberOfQueryRefinements = Math.Max(searchRequest.NumberOfQueryRefinements ?? 0, numberOfQueryRefinements);
            }
            Logger.Debug("Begin AggregateSearchResponse");
            var aggregatedSearchResponse = AggregateSearchResponse(searchResponses, numberOfQueryRefinements);
            Logger.Debug("Finished AggregateSearchResponse");

            // The hit count and message logged come from the first result only.
            Logger.Info(
                string.Format(
                    "End search - {0} results returned, {1} hits in result, {2} refinements, {3}",
                    aggregatedSearchResponse.Results.Count.ToString(CultureInfo.InvariantCulture),
                    aggregatedSearchResponse.Results.Count > 0 ? aggregatedSearchResponse.Results[0].Hits.Count() : 0,
                    numberOfQueryRefinements.ToString(CultureInfo.InvariantCulture),
                    aggregatedSearchResponse.Results.Count > 0 ? aggregatedSearchResponse.Results[0].Message : string.Empty
                    ));
            return aggregatedSearchResponse;
        }

        public SearchResponse Search(string searchPageName, string userQuery, params SearchRequest[] searchRequests)
        {
            try
            {
                // With no requests given, a single request named after the index is used.
                if (searchRequests.Length == 0)
                {
                    searchRequests = new[]{ new SearchRequest{Name = Name} };
                }

                // A null or empty user query returns a NullSearchResponse without contacting the
                // provider.
                if (string.IsNullOrEmpty(userQuery))
                {
                    return new NullSearchResponse{SearchIndexName = Name};
                }
                return InternalSearch(searchPageName, userQuery, searchRequests);
            }
            catch (Exception e)
            {
                // Every failure is logged and then rethrown with its original stack trace.
                Logger.Exception(e);
                throw;
            }
        }

        /// <summary>
        /// Takes the first result of each response, so Results has one entry per request in request
        /// order, and a response with no results makes First throw. Refinements are merged up to
        /// the given count, and the query counts as understood only if every response understood
        /// it.
        /// </summary>
        private SearchResponse AggregateSearchResponse(List<SearchResponse> responses, int numberOfQueryRefinements)
        {
            var segmentedSearchResponse = new SearchResponse();
            segmentedSearchResponse.Results =
                new NamedList<SearchResult>
                    (
                    responses.ConvertAll(s => s.Results.First()).ToList()
                    );
            segmentedSearchResponse.QueryRefinements =
                Aggregator.QueryRefinements(
                    responses.ConvertAll(s => s.QueryRefinements).ToList(),
                    numberOfQueryRefinements
                    );
            segmentedSearchResponse.SpellingSuggestions =
                Aggregator.SpellingSuggestions(
                    responses.ConvertAll(s => s.SpellingSuggestions).ToList()
                    );
            segmentedSearchResponse.SentQueryUnderstood = responses.TrueForAll(s => s.SentQueryUnderstood);
            // The user query is taken from the first response.
            segmentedSearchResponse.UserQuery = responses.First().UserQuery;
            segmentedSearchResponse.SearchIndexName = Name;
            // Each result points back to the merged response; this runs after Results is built so
            // every entry gets the link.
            segmentedSearchResponse.Results.ForEach(r => r.Response = segmentedSearchResponse);
            segmentedSearchResponse.SearchContext = SearchContext;

            // Each assignment overwrites the previous one, so the SessionId of the final response
            // is kept.
            responses.ForEach(r =>
                                  {
                                      segmentedSearchResponse.SessionId = r.SessionId;
                                  });

            return segmentedSearchResponse;
        }
    }
}
