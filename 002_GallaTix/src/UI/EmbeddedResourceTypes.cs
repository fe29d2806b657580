/*
 * Embedded resource kinds numbered 1 to 4; zero matches no member.
 */
namespace GallaTix.UI
{
    public enum EmbeddedResourceTypes
    {
        js = 1,
        css = 2,
        image = 3,
        xslt = 4
    }
}
