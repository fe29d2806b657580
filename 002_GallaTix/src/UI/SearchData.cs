/*
 * Holds what a search page renders: the markup helper, the query, the search result, the paginator
 * width, and whether completion is on.
 */
using GallaTix.Domain;
using GallaTix.Extensions;

namespace GallaTix.UI
{
    public class SearchData
    {
        public IHtmlHelpers HtmlHelper { get; set; }
        public string Query { get; set; }
        public SearchResult SearchResult { get; set; }
        public int NumberOfVisiblePaginatorPages { get; set; }
        public bool EnableAutoComplete { get; set; }
    }
}
