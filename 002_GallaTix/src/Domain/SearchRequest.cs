using System;
using System.Collections.Generic;
using System.Linq;
using GallaTix.Common;
using System.Web;
using System.Collections.Specialized;

using WebService = GallaTix.Domain.WebService;

namespace GallaTix.Domain
{
    /// <summary>
    /// The SearchRequest class is used by GallaTix.Client to make search calls to the ESP platform.
    /// By default, the search results are sorted by relevance in descending order and 10 hits are retrieved.
    /// When making a search, SearchRequest is used to create a GET request that is sent to the platform.
    /// You create a search request by using a SearchRequestBuilder.
    /// </summary>
    public class SearchRequest
    {
        /// <summary>
        /// Never assigned here; requests take their version from the Version property instead.
        /// </summary>
        static string VERSION;

        /// <summary>
        /// Default constructor. Sets the most common values for a search. Prefer creating this object with
        /// SearchRequestBuilder to using the default constructor, as fewer properties need to be set.
        /// </summary>
        public SearchRequest() : this(String.Empty) { }

        /// <summary>
        /// Name or identifier for the search request.
        /// </summary>
        /// <param name="searchRequestName"></param>
        public SearchRequest(string searchRequestName)
        {
            // These defaults give page 1, ten hits per page and relevance descending, as the class
            // summary states.
            Name = searchRequestName;
            NumberOfHitsPerPage = 10;
            NumberOfQueryRefinements = 10;
            PageNumber = 1;
            SortOrders = new List<SortOrder> {  new SortOrder("relevance", SortDirection.Descending) };
            EnableStemming = true;
            RetrieveMetaAttributes = true;
            RetrieveAgeIntervals = true;
            NumberOfAttachmentPerHit = 10;
            FacetValues = new List<FacetValue>();
            DateRange = null;
            Age = AgeGroupingTypes.Any;

            // Reads the current HTTP request, so this constructor needs a live web context and
            // fails outside one.
            if (WebUtility.Context.Request.UrlReferrer != null)
            {
                // Referrer is left null when the browser sent none, and is then passed on as a
                // null parameter value.
                ClientRefererUrl = WebUtility.Context.Request.UrlReferrer.ToString();
            }
            // Resolved once at construction, so a request object carries the address of the HTTP
            // request that created it.
            ClientIpAddress = GetIPAddress(WebUtility.Context.Request.ServerVariables);
        }

        /// <summary>
        /// Name or identifier for the search request.
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Restricts the returned results to those with the specified age.
        /// </summary>
        public AgeGroupingTypes Age { get; set; }

        /// <summary>
        /// Restricts the returned results to those that are within the specified date range.
        /// </summary>
        public DocumentDateInterval DateRange { get; set; }

        /// <summary>
        /// Gets the client's IP Address. As passed in the constructor.
        /// </summary>
        public string ClientIpAddress { get; internal set; }

        /// <summary>
        /// Gets the client's HTTP referer. As passed via the constructor.
        /// </summary>
        public string ClientRefererUrl { get; internal set; }

        /// <summary>
        /// Gets or sets whether the search result hits should include meta attributes or not.
        /// </summary>
        public bool? RetrieveMetaAttributes { get; set; }

        /// <summary>
        /// Gets or sets whether this request is sent in place of the expected spelling suggestion.
        /// </summary>
        public bool QueryIsSpellingSuggestion { get; set; }

        /// <summary>
        /// If no user query is provided, ESP will treat the search as non-interactive.
        /// </summary>
        internal bool UserQueryProvided { get; set; }

        /// <summary>
        /// Gets or sets the value to enable stemming on the query terms when performing the search. Defaults to true.
        /// </summary>
        public bool? EnableStemming { get; set; }

        /// <summary>
        /// Whether or not to only retrieve hits with matching attachments.
        /// </summary>
        public bool MatchingAttachmentsOnly { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of query refinements that can be applied. Defaults to 10.
        /// </summary>
        public int? NumberOfQueryRefinements { get; set; }

        /// <summary>
        /// Gets or sets whether or not result ages should be calculated. Defaults to true.
        /// </summary>
        public bool RetrieveAgeIntervals { get; set; }

        /// <summary>
        /// Gets or sets whether every search hit should be associated with a teaser image or not.
        /// </summary>
        public bool? RetrieveTeaserImageForHit { get; set; }

        /// <summary>
        /// Gets or sets how many attachments a given hit should display.
        /// </summary>
        public int NumberOfAttachmentPerHit { get; set; }

        /// <summary>
        /// Gets or sets the user tokens query application fragment meta attribute, which can be used
        /// when issuing search queries autonomously via the API. This tokens are only appliable to search 
        /// indexes which actual filters on "useTokens". No default. Required, if the search index uses "useTokens".
        /// </summary>
        public string UserTokens { get; set; }

        /// <summary>
        /// Gets or sets the list of query refinement selections that should be applied to the search.
        /// </summary>
        public List<FacetValue> FacetValues { get; set; }

        /// <summary>
        /// Gets or sets a static query formulation, which is applied to the query before it is sent to the search engine.
        /// No default.
        /// </summary>
        public string StaticQuery { get; set; }

        /// <summary>
        /// Gets or sets the sort orders that are applied to the search.
        /// </summary>
        public List<SortOrder> SortOrders { get; set; }

        /// <summary>
        /// Gets or sets the page number to retrieve.
        /// </summary>
        public int? PageNumber { get; set; }

        /// <summary>
        /// Gets or sets the number of hits per page that should be retrieved by the search.
        /// </summary>
        public int? NumberOfHitsPerPage { get; set; }

        /// <summary>
        /// Gets or sets the max length of the textextract.
        /// </summary>
        public int? MaxLengthTextExtract { get; set; }

        /// <summary>
        /// The name of the search interface if search request is nonInteractive, else refers to the PropertyName of SearchPageConfigurationElement.
        /// </summary>
        internal string SearchPageName { get; set; }

        /// <summary>
        /// The clientversion as derived from configuration.
        /// </summary>
        internal string Version { get; set; }

        /// <summary>
        /// Gets the search parameters. Ready to be passed to ESP or a mock search service.
        /// </summary>
        internal List<WebService.SearchParameter> SearchParameters { get { return BuildSearchParameters(); } }

        /// <summary>
        /// Gets the value of the retrieve facets with zero hits.
        /// </summary>
        public bool RetrieveFacetsWithZeroHits { get; set; }

        /// <summary>
        /// Get the clients IP address.
        /// </summary>
        /// <param name="serverVariables"></param>
        /// <returns></returns>
        private string GetIPAddress(NameValueCollection serverVariables)
        {
            // Check http forward first
            string ip = serverVariables["HTTP_X_FORWARDED_FOR"];
            // A single forwarded address is used as is.
            if (!string.IsNullOrEmpty(ip) && !ip.Contains(","))
            {
                return ip;
            } else if (!string.IsNullOrEmpty(ip) && ip.Contains(","))
            {

                // With a proxy chain such as "a, b, c" the last entry, "c", is taken after
                // trimming each part.
                return ip.Split(',').ToList().ConvertAll(x => x.Trim()).ToList().Last();
            }

            // Not a forwarded request. Get from request
            return serverVariables["REMOTE_ADDR"];
        }

        /// <summary>
        /// Constructs a fresh search parameter list.
        /// </summary>
        /// <returns></returns>
        private List<WebService.SearchParameter> BuildSearchParameters()
        {
            // A new list is built on every read of SearchParameters, so changes to properties show
            // up in the next read.
            var searchParameters = new List<WebService.SearchParameter>();
            // Nullable values format as an empty string when unset, so "useTeasers" is sent empty
            // unless set.
            searchParameters.Add(new WebService.SearchParameter { key = "metaAttributes", value = RetrieveMetaAttributes.ToString() });
            searchParameters.Add(new WebService.SearchParameter { key = "clientIpAddress", value = ClientIpAddress });
            searchParameters.Add(new WebService.SearchParameter { key = "clientReferer", value = ClientRefererUrl });
            searchParameters.Add(new WebService.SearchParameter { key = "interfaceKey", value = SearchPageName });
            searchParameters.Add(new WebService.SearchParameter { key = "interfaceVersion", value = Version });
            // Sent as the inverse of UserQueryProvided, so a request without a user query is
            // marked non-interactive.
            searchParameters.Add(new WebService.SearchParameter { key = "nonInteractive", value = (!UserQueryProvided).ToString() });
            searchParameters.Add(new WebService.SearchParameter { key = "maxQueryRefinements", value = NumberOfQueryRefinements.ToString() });
            searchParameters.Add(new WebService.SearchParameter { key = "maxAttachments", value = NumberOfAttachmentPerHit.ToString() });
            searchParameters.Add(new WebService.SearchParameter { key = "enableAges", value = RetrieveAgeIntervals.ToString() });
            searchParameters.Add(new WebService.SearchParameter { key = "useTeasers", value = RetrieveTeaserImageForHit.ToString() });
            searchParameters.Add(new WebService.SearchParameter { key = "searchRequestName", value = Name });
            searchParameters.Add(new WebService.SearchParameter { key = "matchingAttachmentsOnly", value = MatchingAttachmentsOnly.ToString() });
            // The length limit is only sent when set; the other keys are always present.
            if (MaxLengthTextExtract.HasValue)
            {
                searchParameters.Add(new WebService.SearchParameter { key = "textExtractLengthMax", value = MaxLengthTextExtract.ToString() });
            }
            return searchParameters;
        }
    }
}
