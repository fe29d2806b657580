/*
 * Creates a compiler service for a given template language.
 */
namespace RazorEngine.Compilation
{
    public interface ICompilerServiceFactory
    {
        ICompilerService CreateCompilerService(Language language);
    }
}
