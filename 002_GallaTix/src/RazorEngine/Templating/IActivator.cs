/*
 * Creates a template instance from an instance context.
 */
namespace RazorEngine.Templating
{
    public interface IActivator
    {
        ITemplate CreateInstance(InstanceContext context);
    }
}
