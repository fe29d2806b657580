namespace GallaTix.UI
{
    /// <summary>
    /// Marks the assembly that embeds the built-in lexicons (*lang.xml).
    /// </summary>
    public class UIAssembly
    {
    }
}
