/*
 * Sort direction; the default value 0 is Descending, not Ascending.
 */
namespace GallaTix.Domain
{
    public enum SortDirection
    {
        Descending,
        Ascending
    }
}
