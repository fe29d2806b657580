/*
 * How a facet is presented; the default value 0 is SingleSelect.
 */
namespace GallaTix.Domain
{
    public enum FacetUIType
    {
        SingleSelect,
        Tabs,
        Intersect,
        MultiSelect,
    }
}
