/*
 * Counting algorithms: Classic is 0 and Default is 3, so default(CountingAlgorithmTypes) is
 * Classic.
 */
namespace GallaTix.Domain
{
    public enum CountingAlgorithmTypes
    {
        Classic,
        Default = 3,
    }
}
