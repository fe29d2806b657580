/*
 * Applies URL parameters to a search request and exposes the user query.
 */
using GallaTix.Domain;

namespace GallaTix.UI
{
    public interface IUrlParameterParser
    {
        void UpdateRequest(SearchRequest request);
        string UserQuery { get; }
    }
}
