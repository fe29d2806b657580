/*
 * Facet setup that exposes read-only search parameters and assigns facet UI types from a search
 * context.
 */
using System.Collections.Generic;
using GallaTix.Extensions;
using GallaTix.Domain;
using GallaTix.Domain.WebService;

namespace GallaTix.Extensions.Internal
{
    public interface IFacetConfiguration : IGallaTixOverridable
    {
        List<SearchParameter> SearchParameters { get;}

        void SetFacetUiTypes(SearchContext SearchContext);
    }
}
