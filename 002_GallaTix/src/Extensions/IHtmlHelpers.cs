using System;
using System.Collections.Generic;
using GallaTix.Domain;
using GallaTix.UI;
using GallaTix.Common;

namespace GallaTix.Extensions
{
    /// <summary>
    /// Also inherits the EPiServer and Sitecore helper members, so every implementation must
    /// provide those as well.
    /// </summary>
    public interface IHtmlHelpers : IGallaTixOverridable, IEPiServerHtmlHelpers, SitecoreHtmlHelpers
    {
        string SearchIndexName { get; set; }
        string Recommendations(IEnumerable<SearchHit> hits);
        /// <summary>
        /// Get-only here, unlike SearchIndexName and Translator, which callers may replace.
        /// </summary>
        bool Debug { get; }
        string Result(SearchResult result);
        string Result(SearchResult result, string sectionCssId);

        /// <summary>
        /// Renders a section of the search result, for example the hits or links to support services (such as stats), 
        /// showing a limited set of controls only.
        /// </summary>
        /// <param name="result">The search result to render.</param>
        /// <param name="sectionCssId">
        /// The css id to place on the rendered section.
        /// This is required if <paramref name="controlsToRender"/> is set to <see cref="SearchResultControls.None"/>.
        /// </param>
        /// <param name="controlsToRender">The controls to render in the section, if this is set to <see cref="SearchResultControls.None"/>, the parameter <paramref name="sectionCssId"/> is required..</param>
        /// <returns></returns>
        string Result(SearchResult result, string sectionCssId, SearchResultControls controlsToRender);

        /// <summary>
        /// Renders the supplied list of spelling suggestions to an unordered list
        /// 
        /// Example:
        /// <ul>
        ///     <li><a href="url to search result page">suggestion 1</a></li>
        ///     <li><a href="url to search result page">suggestion 2</a></li>
        /// </ul>
        /// </summary>
        /// <param name="suggestions"></param>
        /// <returns></returns>
        string SpellingSuggestions(IEnumerable<SpellingSuggestion> suggestions);
        
        /// <summary>
        /// Takes the paging numbers directly; the two-argument overload takes a SearchResult
        /// instead.
        /// </summary>
        string ResultPaginator(int numberOfVisiblePaginatorPages, int paginationNumber, int totalNumberOfPaginationPages, string resultName);
        
        string FormSearchBox();
        
        string FormSearchBox(string userQuery);
        
        /// <summary>
        /// The shorter FormSearchBox overloads leave out the query and the hidden session-id flag.
        /// </summary>
        string FormSearchBox(string userQuery, bool generateHiddenFieldWithSessionId);
        
        string ResultFacetList(SearchResult response);
        
        /// <summary>
        /// Obsolete without the error flag, so callers still compile with only a warning; FacetTabs
        /// replaces it.
        /// </summary>
        [Obsolete("This method has been renamed to FacetTabs and will be removed in the future.")]
        string BeginFacetTabs(SearchResult response);
        
        string FacetTabs(SearchResult response);

        /// <summary>
        /// Generates the body of the HtmlPage.
        /// </summary>
        /// <returns></returns>
        string CachedPage();

        string RenderDiagnosticsPage();
        
        string ResultBestBets(IEnumerable<BestBet> bets);
        
        string ResultPaginator(int numberOfVisiblePaginatorPages, SearchResult result);
        
        string FormFacetList(IEnumerable<Facet> facets, string requestName);
        
        /// <summary>
        /// Called with no keys, this binds to ResultFacetList(SearchResult) instead, because C#
        /// prefers the non-params overload.
        /// </summary>
        string ResultFacetList(SearchResult result, params string[] facetKeys);
        
        string ResultQueryRefinements(IEnumerable<QueryRefinement> queryRefinements);
        
        /// <summary>
        /// sortAlphabetically exposes the ordering choice, which the shorter overload does not
        /// offer.
        /// </summary>
        string ResultQueryRefinements(IEnumerable<QueryRefinement> queryRefinements, bool sortAlphabetically);
        
        string GallaTix_Css();
        
        string GallaTix_Css(bool minified);

        string GallaTix_Javascripts();
        /// <summary>
        /// The selector arguments name the search box and button elements the scripts attach to.
        /// </summary>
        string GallaTix_Javascripts(bool renderJQuery, bool minified, string autoCompleteSearchBoxJSSelector, string searchButtonJSSelector);
        string GenerateHiddenSessionId();
        string GallaTix_ClickTracking_Javascripts(bool renderMinified);
        string GallaTix_ClickTracking_Javascripts();
        string GallaTix_AutoComplete_Javascripts(bool renderJQuery, bool renderMinified, string autoCompleteSearchBoxJSSelector, string searchButtonJSSelector);
        string GallaTix_AutoComplete_Javascripts();

        /// <summary>
        /// Still compiles with a warning; includeRecommendationInfoInUrl has no counterpart in the
        /// replacement overloads.
        /// </summary>
        [Obsolete("This method is obsolete. Please use Result(SearchResult) or Result(SearchResult, string)")]
        string Result(SearchResult result, bool includeRecommendationInfoInUrl);
        
        string Result_SortOrders(IEnumerable<SortOrder> sortOrders, string resultName);

        /// <summary>
        /// Settable, so a different ILocalizable can be swapped in for rendered text.
        /// </summary>
        ILocalizable Translator { get; set; }

        /// <summary>
        /// Settable, so callers can flag requests that come from the GallaTix crawler.
        /// </summary>
        bool IsGallaTixCrawler { get; set; } 
        
        /// <summary>
        /// Accepts data of any type; the type argument is usually inferred from the argument.
        /// </summary>
        string MetaTags<T>(T data);
        
        /// <summary>
        /// Returns the most commonly used queries by the users in JSON-format.
        /// </summary>
        /// <returns></returns>
        string PopularQueries(string language, int numberOfQueries, string searchUrl);

        /// <summary>
        /// Returns the most commonly used queries by the users in JSON-format.
        /// </summary>
        /// <param name="numberOfQueries">The number of queries to fetch from the service</param>
        /// <param name="searchUrl">Search URL to be used when constructing links to the search-result page</param>
        /// <returns></returns>
        string PopularQueries(int numberOfQueries, string searchUrl);

        /// <summary>
        /// Returns the most clicked documents in the index.
        /// </summary>
        /// <param name="numberOfHits">The number of hits to fetch from the service</param>
        /// <returns></returns>
        string PopularHits(int numberOfHits);

        /// <summary>
        /// Returns the most clicked documents given a specific query.
        /// </summary>
        /// <param name="query">The search word/phrase to fetch top clicked documents for</param>
        /// <param name="numberOfHits">The number of hits to fetch from the service</param>
        /// <returns></returns>
        string PopularHits(string query, int numberOfHits);

        /// <summary>
        /// Returns the most clicked documents given a specific query.
        /// </summary>
        /// <param name="query">The search word/phrase to fetch top clicked documents for</param>
        /// <param name="numberOfHits">The number of hits to fetch from the service</param>
        /// <param name="language">The language for which to present content in</param>
        /// <returns></returns>
        string PopularHits(string query, int numberOfHits, string language);

        /// <summary>
        /// Generates the "result" tag,
        /// which is the super-tag of the "ssic-container" tag.
        /// 
        /// 
        /// Other "super-tags" can be added to this container manually by adding html-code
        /// with the ".WithinHtml("... other super tag html code here ...")
        /// 
        /// Other tags can be added to the result by calling the "WithTagInside(tag)" method
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        TagBuilder Result_Header(SearchResult result);


        /// <summary>
        /// Same signature as ITemplateHelper.BuildPopularQueryLink.
        /// </summary>
        string BuildPopularQueryLink(string query, string searchUrl);
    }
}
