/*
 * Facet kinds numbered from 1, so the value zero matches no named member.
 */
namespace GallaTix.Domain
{
    public enum FacetTypes
    {
        Category = 1,
        Age = 2,
        FileFormat = 3,
        Language = 4
    }
}
