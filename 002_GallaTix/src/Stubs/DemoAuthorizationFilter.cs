/*
 * Demo filter that cuts the first result's hits to at most one and returns the same response
 * object, changed in place.
 */
using System.Linq;
using GallaTix.Domain;
using GallaTix.Extensions;

namespace GallaTix.Stubs
{
    public class DemoAuthorizationFilter : IAuthorizeFilter, IGallaTixOverridable
    {
        public SearchResponse Filter(SearchResponse inputSearchResponse)
        {
            inputSearchResponse.Results[0].Hits = inputSearchResponse.Results[0].Hits.Take(1); 
            return inputSearchResponse;
        }
    }
}
