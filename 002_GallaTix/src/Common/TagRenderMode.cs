/*
 * Selects which part of a tag to render; default value 0 is Normal.
 */
namespace GallaTix.Common
{
    public enum TagRenderMode
    {
        Normal,
        StartTag,
        EndTag,
        SelfClosing,
    }
}
