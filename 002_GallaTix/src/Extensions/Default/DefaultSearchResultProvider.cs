/*
 * Runs a search against the web service: builds the query text, validates, translates the request,
 * searches, translates the response and applies the authorization filter. SearchContext and Config
 * must be set before Fetch. The context feeds validation, facet setup and translation, and
 * Config.Name keys the shared context cache on refresh. A context that is expired or older than
 * the index triggers a refresh and one recursive retry, guarded by _contextRefreshed.
 */
using System;
using System.Globalization;
using GallaTix.Common;
using GallaTix.Domain;
using GallaTix.Factories;
using GallaTix.Domain.WebService;
using GallaTix.Extensions.Internal;
using GallaTix.SearchIndexes;
using SearchResponse = GallaTix.Domain.SearchResponse;

namespace GallaTix.Extensions.Default
{
    public class DefaultSearchResultProvider : ISearchResultProvider, IGallaTixOverridable, ILoggable
    {
        public DefaultSearchResultProvider(IGallaTixTranslator translator, IGallaTixValidator validator, IGallaTixWebService webService,
                                           IAuthorizeFilter authorizeFilter, IUserSession session, IClickRegistrator clickRegistration,
                                           ISearchContextProvider searchContextProvider, IFacetConfiguration facetConfiguration)
        {
            _translator = translator;
            _validator = validator;
            _webService = webService;
            _queryLanguageBuilder = new QueryLanguageBuilder();
            _authorizeFilter = authorizeFilter;
            _session = session;
            _clickRegistration = clickRegistration;
            _searchContextProvider = searchContextProvider;
            _facetConfiguration = facetConfiguration;
        }
        
        #region ISearchResultProvider Members

        public string Name { get; set; }

        public QueryLanguageBuilder QueryLanguageBuilder
        {
            get { return _queryLanguageBuilder; }
        }

        public IAuthorizeFilter AuthorizeFilter
        {
            get { return _authorizeFilter; }
        }

        public IGallaTixValidator Validator
        {
            get { return _validator; }
        }

        public IGallaTixWebService WebService
        {
            get { return _webService; }
        }

        public IGallaTixTranslator Translator
        {
            get { return _translator; }
        }

        public IUserSession Session
        {
            get { return _session; }
        }

        public SearchContext SearchContext { get; set; }
        public GallaTixSearchIndexConfiguration Config { get; set; }

        /// <summary>
        /// Builds the query and validates the request, then searches. If the context has expired or
        /// is older than the index, it refreshes the context under a static lock and runs the whole
        /// fetch once again. Any ArgumentException clears all cached contexts and yields a
        /// NullSearchResponse instead of throwing.
        /// </summary>
        SearchResponse ISearchResultProvider.Fetch(string userQuery, SearchRequest searchRequest, CultureInfo cultureInfo)
        {
            try
            {
                Logger.Info(string.Format("Begin fetch for search request: '{0}'. Query: {1}", searchRequest.Name, userQuery));

                string query = userQuery;

                // Set before the query is built; the flag is passed on to response translation.
                searchRequest.UserQueryProvided = !String.IsNullOrEmpty(userQuery);
                // The query sent is built from the sort orders, the static query and the user
                // query. userQuery itself is kept unchanged for the retry.
                query = QueryLanguageBuilder.BuildQuery(searchRequest.SortOrders, searchRequest.StaticQuery, userQuery);
                // The default validator throws ArgumentNullException and
                // ArgumentOutOfRangeException, both ArgumentException subclasses, so they land in
                // the catch below.
                Validator.Validate(searchRequest, SearchContext);
                
                // Facet UI types are set on the context before translation, which also receives
                // the same facet configuration.
                _facetConfiguration.SetFacetUiTypes(SearchContext);
                var request = Translator.ToSearchRequest(query,searchRequest, SearchContext, cultureInfo, _facetConfiguration);
                var response = WebService.Search(request);
                // The retry repeats the full search once against the refreshed context. If the index
                // still looks newer, the retry uses that context without refreshing again.
                if (!_contextRefreshed && (SearchContext.Expired || SearchContext.LastUpdated < response.SearchResponse.indexLastModified.t))
                {
                    // The lock is static, so refreshes from all instances in the process run one
                    // at a time. A thread that waited still fetches and stores a new context once
                    // it enters.
                    lock (_lockobject)
                    {
                        Logger.Debug("Inside searchcontext refresh routine");
                        // All cached contexts are dropped first. The new one is then stored under
                        // Config.Name and the two-letter language, e.g. "en" for en-US.
                        SearchContextFactory.InvalidateSearchContexts();
                        Logger.Debug("Finished with InvalidateSearchContexts");
                        SearchContext = _searchContextProvider.Fetch(cultureInfo.TwoLetterISOLanguageName);
                        Logger.Debug("Finished _searchContextProvider.Fetch");
                        SearchContextFactory.Set(Config.Name, cultureInfo.TwoLetterISOLanguageName, SearchContext);
                        Logger.Debug("Finished SearchContextFactory.Set");
                    }

                    // Set before the retry so the nested call skips the refresh check. It is reset
                    // in finally so the next top-level Fetch checks again, even if the retry
                    // throws.
                    _contextRefreshed = true;
                    try
                    {
                        // The nested call runs the whole pipeline, including its own try/catch, so
                        // an ArgumentException there also yields a NullSearchResponse.
                        return ((ISearchResultProvider)this).Fetch(userQuery, searchRequest, cultureInfo);
                    }
                    finally
                    {
                        _contextRefreshed = false;
                    }
                }

                Logger.Debug("Start ToSearchResponse");
                // Reached only when no refresh was needed, or inside the retry.
                var resultResponse = Translator.ToSearchResponse(response, SearchContext,
                searchRequest.FacetValues, searchRequest.SortOrders, searchRequest.SearchPageName, searchRequest.UserQueryProvided,
                searchRequest.Name, searchRequest.RetrieveFacetsWithZeroHits);
                Logger.Debug("Finished with ToSearchResponse");

                // The filter receives the translated response, and what it returns is what the
                // caller gets.
                var searchResponse = _authorizeFilter.Filter(resultResponse);
                Logger.Info(string.Format("End fetch for search request: '{0}'.", searchRequest.Name));
                return searchResponse;
            }
            catch(ArgumentException e)
            {
                // Clearing every cached context forces a fresh fetch next time. Exception types
                // other than ArgumentException are not caught and propagate.
                SearchContextFactory.InvalidateSearchContexts();
                Logger.Exception(e);
            }

            // Reached only after an ArgumentException.
            return new NullSearchResponse();
        }

        public string GetDebugInformation()
        {
            return ToString();
        }

        public IGallaTixLogger Logger { get; set; }
 #endregion
 
        private static Object _lockobject = new Object();
        /// <summary>
        /// True only while the retry call on this instance runs. It is instance state, so
        /// concurrent Fetch calls on one instance share it.
        /// </summary>
        private bool _contextRefreshed;
        private readonly IAuthorizeFilter _authorizeFilter;
        private readonly IClickRegistrator _clickRegistration;
        private readonly ISearchContextProvider _searchContextProvider;
        private readonly QueryLanguageBuilder _queryLanguageBuilder;
        private readonly IUserSession _session;
        private readonly IGallaTixTranslator _translator;
        private readonly IGallaTixValidator _validator;
        private readonly IGallaTixWebService _webService;
        private readonly IFacetConfiguration _facetConfiguration;
    }
}
