/*
 * Flag set of result controls; for example, SortOrders | Pagination gives 6.
 */
namespace GallaTix.UI
{
    [System.Flags]
    public enum SearchResultControls
    {
        None = 0,
        SearchResultMessage = 1,
        SortOrders = 2,
        Pagination = 4,
    }
}
