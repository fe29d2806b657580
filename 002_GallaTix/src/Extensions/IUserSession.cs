/*
 * Per-session view, marked as a global service: session id, logged-in user, URL, and whether the
 * id shows in URLs.
 */
using GallaTix.Configuration;

namespace GallaTix.Extensions
{
    public interface IUserSession : IGallaTixOverridable, IGlobalService
    {
        string SessionId { get; }
        ILoggedInUser LoggedInUser { get; }
        bool ShowSessionIdInUrl { get; }
        string Url { get; }
    }
}
