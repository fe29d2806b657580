/*
 * A SearchResult flagged with IsNull, which NamedList returns in place of a missing result.
 */
namespace GallaTix.Domain
{
    public class NullResult : SearchResult
    {
        public NullResult()
        {
            IsNull = true;
        }
    }
}
