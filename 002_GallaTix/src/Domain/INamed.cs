/*
 * Gives a type a string Name that can be read and written.
 */
namespace GallaTix.Domain
{
    public interface INamed
    {
        string Name { get; set; }
    }
}
