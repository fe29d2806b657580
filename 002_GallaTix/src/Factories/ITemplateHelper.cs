/*
 * Turns models into strings for each part of a search page, plus CSS and script includes and a
 * settable translator; every generic method's T is unconstrained, so the compiler accepts any
 * model type and the implementation must cope with it.
 */
using GallaTix.Extensions;

namespace GallaTix.Factories
{
    public interface ITemplateHelper : GallaTix.Extensions.IGallaTixOverridable
    {
        string SearchBox<T>(T model);
        string Result<T>(T model);
        string QueryRefinements<T>(T model);
        string PopularQueries<T>(T model);
        ILocalizable Translator { get; set; }
        string BuildPopularQueryLink(string query, string searchUrl);
        /// <summary>
        /// Builds a URL for a refined query term; unlike BuildPopularQueryLink it takes no search
        /// URL.
        /// </summary>
        string GetRefinedUrl(string queryTerm);
        string SpellingSuggestions<T>(T model);
        string BestBets<T>(T model);
        string Pagination<T>(T model);
        string ResultFacetList<T>(T model);
        string FacetTabs<T>(T model);
        string GallaTix_Css();
        string GallaTix_Css(bool minified);
        string GallaTix_Javascripts();
        string GallaTix_ClickTracking_Javascripts(bool renderMinified);
        string GallaTix_ClickTracking_Javascripts();
        string GallaTix_AutoComplete_Javascripts(bool renderJQuery, bool renderMinified, string autoCompleteSearchBoxJSSelector, string searchButtonJSSelector);
        string GallaTix_AutoComplete_Javascripts();
        /// <summary>
        /// Non-generic overload taking a SearchResult directly, beside FacetTabs&lt;T&gt;.
        /// </summary>
        string FacetTabs(GallaTix.Domain.SearchResult response);
    }
}
