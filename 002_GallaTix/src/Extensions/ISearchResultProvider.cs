/*
 * Runs a search for a user query and request under a culture, and exposes a settable
 * SearchContext.
 */
using System.Globalization;
using GallaTix.Domain;

namespace GallaTix.Extensions
{
    public interface ISearchResultProvider : IGallaTixOverridable
    {
        SearchContext SearchContext { get; set; }

        SearchResponse Fetch(
            string userQuery,
            SearchRequest searchRequest,
            CultureInfo cultureInfo);
    }
}
