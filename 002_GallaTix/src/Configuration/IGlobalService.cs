using GallaTix.Extensions;

namespace GallaTix.Configuration
{
    /// <summary>
    /// Marks a service that lives once in the root container instead of once per search index.
    /// </summary>
    public interface IGlobalService : IGallaTixOverridable
    {
    }
}
