/*
 * A plain data holder for a cached copy of a result page, with its thumbnail, query type, count of
 * marked query terms and validity flag.
 */
namespace GallaTix.Domain
{
    public class CachedPage
    {
        public string Id { get; set; }
        public int MarkedQueryTerms { get; set; }
        public string Page { get; set; }
        public Thumbnail Thumbnail { get; set; }
        public SearchQueryType Type { get; set; }
        public bool IsValid { get; set; }
    }
}
