/*
 * Generic template adding a typed, settable Model to ITemplate.
 */
namespace RazorEngine.Templating
{
    public interface ITemplate<T> : ITemplate
    {
        T Model { get; set; }
    }
}
