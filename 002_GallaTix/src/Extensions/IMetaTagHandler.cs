/*
 * Overridable generator turning an arbitrary data object into a meta tag string.
 */
namespace GallaTix.Extensions
{
    public interface IMetaTagHandler : IGallaTixOverridable
    {
        string GenerateMetaTags(object data);
    }
}
