/*
 * Overridable step that takes a search response and returns a search response.
 */
using GallaTix.Domain;

namespace GallaTix.Extensions
{
    public interface IAuthorizeFilter : IGallaTixOverridable
    {
        SearchResponse Filter(SearchResponse inputSearchResponse);
    }
}
