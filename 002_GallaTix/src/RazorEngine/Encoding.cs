/*
 * Template output encoding; Html is 0 and so the default.
 */
namespace RazorEngine
{
    public enum Encoding
    {
        Html,
        Raw
    }
}
