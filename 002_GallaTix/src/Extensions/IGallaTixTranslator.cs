using GallaTix.Domain;
using GallaTix.Domain.WebService;
using GallaTix.Extensions.Internal;
using SearchResponse = GallaTix.Domain.SearchResponse;

namespace GallaTix.Extensions
{
    /// <summary>
    /// Responsible for mapping outgoing domain objects to the equivalent objects
    /// in the service reference object model, and vice versa for incoming objects.
    /// </summary>
    public interface IGallaTixTranslator : IGallaTixOverridable
    {
        doClickRequest1 ToClickRegistrationRequest(ClickRegistrationRequest clickRegistrationRequest);
        doStatisticsRequest ToPopularQueriesRequest(PopularQueriesRequest popularQueriesRequest);
        /// <summary>
        /// The language passed here should match the one later given to ToSearchContextResponse.
        /// </summary>
        getParamRequest ToSearchContextRequest(
            SearchContextConfiguration searchContextConfiguration,
            string language);

        SearchContext ToSearchContextResponse(
            ParamResponse webServiceResponse, 
            string language);

        /// <summary>
        /// Needs the caller's facet and sort selections and page details in addition to the service
        /// response.
        /// </summary>
        SearchResponse ToSearchResponse(
            doSearchResponse webServiceDoSearchResponse,
            SearchContext searchContext,
            System.Collections.Generic.IEnumerable<FacetValue> selectedFacetValues,
            System.Collections.Generic.IEnumerable<SortOrder> selectedSortFields,
            string searchPageName,
            bool userQueryProvided,
            string requestName,
            bool retrieveFacetsWithZeroHits);

        /// <summary>
        /// Also takes the facet configuration, unlike the other request translators.
        /// </summary>
        doSearchRequest ToSearchRequest(
            string userQuery,
            SearchRequest searchRequest,
            SearchContext searchContext,
            System.Globalization.CultureInfo cultureInfo,
            IFacetConfiguration facetConfiguration);

        /// <summary>
        /// Response translators take the original request as well, pairing each reply with the
        /// request that produced it.
        /// </summary>
        ClickTrackingResult ToClickRegistrationResponse(
            doClickResponse webServiceResponse,
            ClickRegistrationRequest clickRegistrationRequest);

        PopularQueriesResult ToPopularQueriesResponse(
            doStatisticsResponse webServiceResponse,
            PopularQueriesRequest popularQueriesRequest);

        /// <summary>
        /// Autocomplete takes a query text and UI language, the same pair as
        /// IGallaTixValidator.Validate.
        /// </summary>
        doQueryCompletionRequest ToAutoCompleteRequest(string queryText, string uiLanguage);

        /// <summary>
        /// Returns a plain string, matching IAutoCompleteProvider.AutoComplete.
        /// </summary>
        string ToAutoCompleteResponse(doQueryCompletionResponse response);

        /// <summary>
        /// Translates the web service result object to a domain object.
        /// </summary>
        /// <param name="getCachedPageResponse">The web service response object to translate.</param>
        /// <returns>A domain object.</returns>
        CachedPage ToCachedPageResponse(getCachedPageResponse getCachedPageResponse);

        /// <summary>
        /// Translates a domain object to the web service request object.
        /// </summary>
        /// <param name="cachedPageRequest"></param>
        /// <returns></returns>
        getCachedPageRequest ToCachedPageRequest(CachedPageRequest cachedPageRequest);
        /// <summary>
        /// Takes only a language, unlike the other request translators.
        /// </summary>
        getStatsAccessRequest1 ToStatsRequest(string language);
        doNotifyRequest ToNotifyRequest(System.Uri[] urls);
        /// <summary>
        /// Returns bool, matching INotificationProvider.Notify.
        /// </summary>
        bool ToNotifyResponse(doNotifyResponse doNotifyResponse);
    }
}
