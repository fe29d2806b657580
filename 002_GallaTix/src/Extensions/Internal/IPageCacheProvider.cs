using GallaTix.Domain;
using GallaTix.Extensions;

namespace GallaTix.Extensions.Internal
{
    /// <summary>
    /// Fetch takes the hit's url, ordinalhitNumber, userquery and responseId, as click registration
    /// does.
    /// </summary>
    public interface IPageCacheProvider : IGallaTixOverridable
    {
        /// <summary>
        /// Fetches a Cached Page from a gallatix-crawler.
        /// </summary>
        /// <returns>A Cached Page.</returns>
        CachedPage Fetch(
            string url,
            int ordinalhitNumber,
            string userquery,
            int responseId,
            string searchPageName);
    }
}
