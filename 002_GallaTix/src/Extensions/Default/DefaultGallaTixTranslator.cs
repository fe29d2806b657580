/*
 * Converts between the application's domain objects and the SOAP request and response types of the
 * search web service, in both directions. Outbound methods build web service requests from domain
 * requests, stamping each with Constants.VERSION and, where needed, the session id held by the
 * injected session. Inbound methods turn web service responses into domain results, using the
 * injected index configuration for sort orders and the index name. ToSearchRequest and
 * ToSearchResponse write back into the objects they are given, so callers see those changes
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GallaTix.Configuration;
using GallaTix.Domain;
using GallaTix.Domain.WebService;
using GallaTix.Extensions.Internal;
using GallaTix.Factories;
using GallaTix.Common;
using GallaTix.UI;
using SearchResponse = GallaTix.Domain.SearchResponse;

namespace GallaTix.Extensions.Default
{
    /// <summary>
    /// See interface documentation.
    /// </summary>
    public class DefaultGallaTixTranslator : IGallaTixTranslator, IGallaTixOverridable
    {
        /// <summary>
        /// Supplies the session id sent with search and cached-page requests and stored on search
        /// responses, and the logged-in user whose token is used when a search request carries
        /// none.
        /// </summary>
        private readonly IUserSession _session;
        private readonly ILocalizable _localizable;
        /// <summary>
        /// Its string form is written into SearchRequest.Version on every ToSearchRequest call; the
        /// wire requests themselves carry Constants.VERSION instead.
        /// </summary>
        private readonly VersionInformation _versionInformation;

        /// <summary>
        /// Index configuration that provides the sort orders offered in a SearchContext and the
        /// index name stamped on each SearchResult.
        /// </summary>
        private GallaTixSearchIndexConfiguration _configuration { get; set; }

        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="session">Session details object</param>
        /// <param name="localizable">Localizable object specifying language and other localization details</param>
        /// <param name="configuration"></param>
        public DefaultGallaTixTranslator(IUserSession session, ILocalizable localizable, GallaTixSearchIndexConfiguration configuration, VersionInformation versionInformation)
        {
            _configuration = configuration;
            _session = session;
            _localizable = localizable;
            _versionInformation = versionInformation;
        }

        internal IUserSession Session
        {
            get { return _session; }
        }

        /// <summary>
        /// See interface documentation.
        /// </summary>
        public virtual doClickRequest1 ToClickRegistrationRequest(ClickRegistrationRequest clickRegistrationRequest)
        {
            // The inner doClickRequest is wrapped in doClickRequest1, and the Mode enum is sent as
            // its integer value.
            return new doClickRequest1(
                new doClickRequest
                    {
                        hitNr = clickRegistrationRequest.Position,
                        url = clickRegistrationRequest.Url,
                        mode = (int)clickRegistrationRequest.Mode,
                        userIdentifier = clickRegistrationRequest.Session,
                        version = Constants.VERSION,
                        responseId = clickRegistrationRequest.ResponseId
                    });
        }

        /// <summary>
        /// See interface documentation.
        /// </summary>
        public virtual getParamRequest ToSearchContextRequest(SearchContextConfiguration searchContextConfiguration, string language)
        {
            // Each Fetch flag on the configuration becomes a get flag on the request, and the
            // language is sent as ilang.
            var request = new getParamRequest
            {
                getAges = searchContextConfiguration.FetchAgeFacets,
                getBestBets = searchContextConfiguration.FetchBestBets,
                getCategories = searchContextConfiguration.FetchCategoriesFacets,
                getDates = searchContextConfiguration.FetchAgeFacets,
                getLanguages = searchContextConfiguration.FetchLanguageFacets,
                getDoctypes = searchContextConfiguration.FetchDocumentTypeFacets,
                ilang = language,
                version = Constants.VERSION,
            };

            return request;
        }

        /// <summary>
        /// See interface documentation.
        /// </summary>
        public virtual SearchContext ToSearchContextResponse(ParamResponse webServiceResponse, string language)
        {
            // Sort orders come from the local configuration, not from the web service; facets are
            // built from the four returned lists together with the language and the localizable
            // object.
            var searchContext = new SearchContext
                                    {
                                        SortOrders = _configuration.SortOrders,
                                        Facets = FacetFactory.Create(webServiceResponse.ages, webServiceResponse.cats, webServiceResponse.langs, webServiceResponse.docs, language, _localizable)
                                    };
            // SetIndexDateDetails reads dates.s, so the web service response must carry a non-null
            // dates object or this call throws.
            SetIndexDateDetails(searchContext, webServiceResponse.dates);
            searchContext.LastUpdated = webServiceResponse.time;

            return searchContext;
        }

        /// <summary>
        /// See interface documentation.
        /// </summary>
        public virtual SearchResponse ToSearchResponse(doSearchResponse webServiceDoSearchResponse, SearchContext searchContext, IEnumerable<FacetValue> selectedFacets, IEnumerable<SortOrder> selectedSortOrders, string searchPageName, bool userQueryProvided, string requestName, bool retrieveFacetsWithZeroHits)
        {
            var webServiceResponse = webServiceDoSearchResponse.SearchResponse;

            // Null partition and category arrays are replaced with empty arrays in place on the
            // web service response, so Facet.GetFacetsForSearchResponse always receives arrays;
            // the caller's response object is changed by this.
            webServiceResponse.ages = webServiceResponse.ages ?? new HitPartition[] { };
            webServiceResponse.docTypes = webServiceResponse.docTypes ?? new HitPartition[] { };

            webServiceResponse.languages = webServiceResponse.languages ?? new HitPartition[] { };
            webServiceResponse.cats = webServiceResponse.cats ?? new HitCategory[] { };
            
            // SentQueryUnderstood copies the service's ok flag; spelling suggestions also depend
            // on whether the user typed a query.
            var response = new SearchResponse
                               {
                                   UserQuery = webServiceResponse.query,
                                   SentQueryUnderstood = webServiceResponse.ok,
                                   SpellingSuggestions = SpellingSuggestion.Create(webServiceResponse.spells, userQueryProvided),
                                   QueryRefinements = Domain.WebService.QueryRefinement.Create(webServiceResponse.queryRefinements)
                               };
            // One SearchResult is built per call; its paging figures, hit count, message and
            // response id are copied straight from the web service response.
            var searchResult = new SearchResult
                                   {
                                       SearchIndexName = _configuration.Name,
                                       Message = webServiceResponse.message,
                                       PaginationNumber = webServiceResponse.batchNumber,
                                       PaginationFirstHitNumber = webServiceResponse.first,
                                       TotalNumberOfPaginationPages = webServiceResponse.nBatch,
                                       TotalNumberOfHits = webServiceResponse.nHits,
                                       NumberOfHitsPerPage = webServiceResponse.nHitsBatch,
                                       BestBets = BestBet.Create(webServiceResponse.bets, searchContext),
                                       Facets = Facet.GetFacetsForSearchResponse(webServiceResponse.cats, webServiceResponse.languages, webServiceResponse.docTypes, webServiceResponse.ages, searchContext.Facets, selectedFacets, retrieveFacetsWithZeroHits),
                                       SortOrders = SortOrder.BuildSortOrders(searchContext.SortOrders, selectedSortOrders),
                                       Response = response,
                                       RequestName = requestName,
                                       ResponseId = webServiceResponse.responseId,
                                       LastUpdated = webServiceResponse.indexLastModified.t
                                   };

            // The response carries the current session's id, not an id taken from the web service.
            response.SessionId = Session.SessionId;
            // Hits are created after the initializer so that the finished searchResult object,
            // with its other fields already set, can be passed into SearchHit.Create.
            searchResult.Hits = SearchHit.Create(webServiceResponse.hits, webServiceResponse.imageHits, searchContext, searchResult);
            // The populated result is appended to the response's Results collection.
            response.Results.Add(searchResult);

            return response;
        }

        /// <summary>
        /// See interface documentation.
        /// </summary>
        public virtual doSearchRequest ToSearchRequest(string userQuery, SearchRequest searchRequest, SearchContext searchContext, CultureInfo cultureInfo, IFacetConfiguration facetConfig)
        {
            // The caller's searchRequest is changed: when UserTokens is null or empty, a token is
            // created from the logged-in user and stored back, so a later call with the same
            // request reuses that token.
            searchRequest.UserTokens = string.IsNullOrEmpty(searchRequest.UserTokens) ? Session.LoggedInUser.CreateToken() : searchRequest.UserTokens;
            // Overwrites any version the caller set on the domain request with the injected
            // version information.
            searchRequest.Version = _versionInformation.ToString();

            // Null page size and page number become 0 and a null stemming flag becomes false; the
            // request's own parameters come first, followed by the facet configuration's; a null
            // DateRange sends no date filter.
            var request = new doSearchRequest
                              {
                                  query = userQuery,
                                  nHits = searchRequest.NumberOfHitsPerPage ?? 0,
                                  batchNumber = searchRequest.PageNumber ?? 0,
                                  ilang = cultureInfo.TwoLetterISOLanguageName,
                                  spellSuggestion = searchRequest.QueryIsSpellingSuggestion,
                                  stemming = new FilterBool { v = searchRequest.EnableStemming ?? false },
                                  version = Constants.VERSION,
                                  userTokens = searchRequest.UserTokens,
                                  userIdentifier = Session.SessionId,
                                  parameters = searchRequest.SearchParameters.Concat(facetConfig.SearchParameters).ToArray(),
                                  age = new FilterNum { v = (int)searchRequest.Age },
                                  date = searchRequest.DateRange == null ? null : new DateRange { s = searchRequest.DateRange.Start, e = searchRequest.DateRange.End }
                              };

            // Facet values are sent only when there is at least one; a null or empty collection
            // leaves the request without facet ids.
            if (searchRequest.FacetValues != null && searchRequest.FacetValues.Count() > 0)
            {
                // Only the Id of each selected FacetValue is passed on, and
                // Facet.SetSearchRequestFacetValues writes them into the request using the
                // context's facets.
                var facetIds = searchRequest.FacetValues.ToList().ConvertAll(
                    delegate(FacetValue fv) { return fv.Id; });
                Facet.SetSearchRequestFacetValues(facetIds, request, searchContext.Facets);
            }

            return request;
        }

        /// <summary>
        /// Converts the domain click registration object to the web service domain click registration object
        /// </summary>
        /// <param name="webServiceResponse">The response received from web service</param>
        /// <param name="clickRegistrationRequest">The click registration request</param>
        /// <returns>A domain response from the web service response</returns>
        public ClickTrackingResult ToClickRegistrationResponse(doClickResponse webServiceResponse, ClickRegistrationRequest clickRegistrationRequest)
        {
            // Valid copies the service's ok flag, and the original request is attached so the
            // caller can match the result to the click it registered.
            return new ClickTrackingResult
            {
                Valid = webServiceResponse.ClickResponse.ok,
                Request = clickRegistrationRequest
            };
        }

        /// <summary>
        /// See interface documentation.
        /// </summary>
        public doQueryCompletionRequest ToAutoCompleteRequest(string queryText, string uiLanguage)
        {
            // Autocomplete sends its inputs as generic key/value parameters named "ilang" and
            // "query" rather than as typed fields.
            return new doQueryCompletionRequest(
                new QueryCompletionRequest
                    {
                        version = Constants.VERSION,
                        parameters = new[]
                                         {
                                             new SearchParameter { key = "ilang", value = uiLanguage }, 
                                             new SearchParameter { key = "query", value = queryText }
                                         }
                    });
        }

        /// <summary>
        /// See interface documentation.
        /// </summary>
        public string ToAutoCompleteResponse(doQueryCompletionResponse response)
        {
            // Returns the raw JSON string from the service without parsing it.
            return response.response.jsonResponse;
        }

        /// <summary>
        /// Converts the domain cached page response to the web service cached page response
        /// </summary>
        /// <param name="getCachedPageResponse">The cached page response</param>
        /// <returns>A domain response from the web service response</returns>
        public CachedPage ToCachedPageResponse(getCachedPageResponse getCachedPageResponse)
        {
            // All fields come from the inner CachedPageResponse; the textual type is mapped to an
            // enum by GetCachedPageType.
            var cachedPage = new CachedPage
                                 {
                                     Id = getCachedPageResponse.CachedPageResponse.dcIdentifier,
                                     MarkedQueryTerms = getCachedPageResponse.CachedPageResponse.nmarks,
                                     Page = getCachedPageResponse.CachedPageResponse.page,
                                     Thumbnail = Domain.Thumbnail.Create(getCachedPageResponse.CachedPageResponse.thumbnail),
                                     Type = GetCachedPageType(getCachedPageResponse.CachedPageResponse.type),
                                     IsValid = getCachedPageResponse.CachedPageResponse.ok
                                 };

            return cachedPage;
        }

        /// <summary>
        /// Converts the domain cached page request to the web service cached page request
        /// </summary>
        /// <param name="cachedPageRequest">The cached page request</param>
        /// <returns>A web service request from the domain request</returns>
        public getCachedPageRequest ToCachedPageRequest(CachedPageRequest cachedPageRequest)
        {
            // Search parameters are copied into an array, and the user identifier comes from the
            // current session rather than from the domain request.
            return new getCachedPageRequest
                       {
                           parameters = cachedPageRequest.SearchParameters.ToArray(),
                           query = cachedPageRequest.UserQuery,
                           version = Constants.VERSION,
                           ilang = cachedPageRequest.UiLanguage,
                           url = cachedPageRequest.Url,
                           userTokens = cachedPageRequest.UserToken,
                           userIdentifier = Session.SessionId,
                           responseId = cachedPageRequest.ResponseId,
                           hitNr = cachedPageRequest.OrdinalHitNumber
                       };
        }

        /// <summary>
        /// Converts the domain stats request to the web service stats request
        /// </summary>
        /// <param name="language">The ui language the editor is using</param>
        /// <returns>A web service request from the domain request</returns>
        public getStatsAccessRequest1 ToStatsRequest(string language)
        {
            // The statistics access request carries only the version and the UI language.
            return new getStatsAccessRequest1(
                new getStatsAccessRequest
                    {
                        version = Constants.VERSION,
                        ilang = language
                    });
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "WORD&amp;PHRASE" maps to WordAndPhrase, while
        /// "word", an empty string or null fall through to NotSet.
        /// </summary>
        private SearchQueryType GetCachedPageType(string type)
        {
            if (type == "WORD")
            {
                return SearchQueryType.Word;
            }
            if (type == "PHRASE")
            {
                return SearchQueryType.Phrase;
            }
            if (type == "WORD&PHRASE")
            {
                return SearchQueryType.WordAndPhrase;
            }

            return SearchQueryType.NotSet;
        }

        /// <summary>
        /// Sets the index date information in the search context
        /// </summary>
        /// <param name="searchContext">The search context</param>
        /// <param name="dateInfo">Object holding date info from response</param>
        private void SetIndexDateDetails(SearchContext searchContext, DateInfo dateInfo)
        {
            // Only the start value s of the returned date info is kept, as the date of the oldest
            // indexed item.
            searchContext.DateOfOldestIndexedItem = dateInfo.s;
        }

        #region Notification

        /// <summary>
        /// Converts the Uri Array to the web service notification request
        /// </summary>
        /// <param name="urls">The collection of item(s) to be notified</param>
        /// <returns>A web service request from the domain request</returns>
        public doNotifyRequest ToNotifyRequest(Uri[] urls)
        {
            // Each Uri is turned into a string by UrlBuilder.GetWellFormedUrl, keeping the input
            // order; a null array makes ToList throw ArgumentNullException.
            doNotifyRequest request = new doNotifyRequest(
                new NotifyRequest
                {
                    urls = urls.ToList().ConvertAll(UrlBuilder.GetWellFormedUrl).ToArray(),
                    version = Constants.VERSION
                });
            return request;
        }

        /// <summary>
        /// Converts the web service notification response to bool
        /// </summary>
        /// <param name="doNotifyResponse">The web service notification response </param>
        /// <returns>A bool indicating success or not</returns>
        public bool ToNotifyResponse(doNotifyResponse doNotifyResponse)
        {
            // A missing response at either level counts as a failed notification instead of
            // throwing.
            if (doNotifyResponse == null || doNotifyResponse.response == null)
            {
                return false;
            }

            return doNotifyResponse.response.ok;
        }

        #endregion Notification

        #region statistics

        /// <summary>
        /// Converts the domain popular queries request to the web service 
        /// </summary>
        /// <param name="popularQueriesRequest">Settings for what requested</param>
        /// <returns>A web service request from the domain request</returns>
        public doStatisticsRequest ToPopularQueriesRequest(PopularQueriesRequest popularQueriesRequest)
        {
           // Sent as three key/value parameters, with the number of queries converted to its
           // string form.
           return new doStatisticsRequest(
                new StatisticsRequest
                    {
                        parameters = new[]
                                         {
                                             new SearchParameter { key = "type", value = popularQueriesRequest.StatisticsType }, 
                                             new SearchParameter { key = "ilang", value = popularQueriesRequest.Language },
                                             new SearchParameter { key = "nQueries", value = popularQueriesRequest.NumberOfQueries.ToString() },
                                         }
                    });

        }

        /// <summary>
        /// Converts the domain popular queries response from the webservice
        /// </summary>
        /// <param name="webServiceResponse">Webservice response</param>
        /// <param name="popularQueriesRequest">Original request</param>
        /// <returns>Object holding obtained information</returns>
        public PopularQueriesResult ToPopularQueriesResponse(doStatisticsResponse webServiceResponse, PopularQueriesRequest popularQueriesRequest)
        {
            var result = new PopularQueriesResult();
            
           // A null or empty JSON payload yields an empty list, so Results is never left null by
           // this method.
           if (string.IsNullOrEmpty(webServiceResponse.response.jsonResponse))
           {
               result.Results = new List<string>();
           }
           else
		   {
                // Example: the payload ["alpha","beta"] loses its first and last characters and
                // all double quotes, giving alpha,beta.
                var rawResult = RemoveBracketsAndQuotes(webServiceResponse.response.jsonResponse);
                // Splitting alpha,beta on commas gives the list alpha and beta; empty pieces are
                // dropped, so a,,b also gives two entries, but spaces are not trimmed, so a, b
                // gives "a" and " b".
                result.Results = rawResult.Split(new[]{","}, StringSplitOptions.RemoveEmptyEntries).ToList();
	       }
            
            return result;
        }

        /// <summary>
        /// Removes the first and last characters whatever they are, then every double quote; a null
        /// or empty string is returned unchanged.
        /// </summary>
        private string RemoveBracketsAndQuotes(string rawResult)
        {
            if (!string.IsNullOrEmpty(rawResult))
            {
                rawResult = rawResult.Remove(0, 1);
                rawResult = rawResult.Remove(rawResult.Length - 1, 1);
                rawResult = rawResult.Replace("\"", string.Empty);
            }

            return rawResult;
        }

        

        #endregion statistics
    }
}
