/*
 * Internal search outcome states; NotSet is 0 and so the default.
 */
namespace GallaTix.Domain
{
    enum SearchResponseStatus
    {
        NotSet,
        NoHits,
        Valid,
        SpellingSuggestionsOnly,
        InvalidQuery
    }
}
