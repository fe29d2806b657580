using System.Collections.Generic;

namespace GallaTix.Domain
{
    /// <summary>
    /// Placeholder response returned when no search was made: no results, suggestions or
    /// refinements.
    /// </summary>
    public class NullSearchResponse : SearchResponse
    {
        public NullSearchResponse()
        {
            SpellingSuggestions = new List<SpellingSuggestion>();
            QueryRefinements = new List<QueryRefinement>();
            UserQuery = string.Empty;
        }
    }
}
