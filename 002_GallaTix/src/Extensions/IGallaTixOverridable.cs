namespace GallaTix.Extensions
{
    /// <summary>
    /// Marks a service or implementation that a GallaTixServiceOverride may register or replace.
    /// </summary>
    public interface IGallaTixOverridable
    {
    }
}
