/*
 * Resolves a template name to its template string.
 */
namespace RazorEngine.Templating
{
    public interface ITemplateResolver
    {
        string Resolve(string name);
    }
}
