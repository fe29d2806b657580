/*
 * Internal, read-only statistics URL string.
 */
namespace GallaTix.Extensions.Internal
{
    internal interface IStatsUrl : IGallaTixOverridable
    {
        string Url { get; }
    }
}
