/*
 * Internal click tracking: it starts tracking for a session and records hits, non-interactive
 * clicks, best-bet clicks and conversions, each returning a ClickTrackingResult.
 */
using GallaTix.Domain;
using GallaTix.Extensions;

namespace GallaTix.Extensions.Internal
{
    public interface IClickRegistrator : IGallaTixOverridable
    {
        ClickTrackingResult InitializeClickTracking(string sessionId);

        ClickTrackingResult RegisterClick(
            string url, 
            int positionInSearchResult, 
            int responseId,
            string sessionId);

        /// <summary>
        /// Unlike RegisterClick, takes no position in the search result.
        /// </summary>
        ClickTrackingResult RegisterNoneInteractiveClick(
            string url,
            int responseId,
            string sessionId);

        ClickTrackingResult RegisterBestBetClick(
            string url,
            int positionInSearchResult, 
            int responseId,
            string sessionId);

        /// <summary>
        /// Takes only a URL and session id, with no response id or position.
        /// </summary>
        ClickTrackingResult RegisterConversion(string url, string sessionId);
    }
}
