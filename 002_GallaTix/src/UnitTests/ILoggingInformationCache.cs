using GallaTix.Configuration;

namespace GallaTix.UnitTests
{
    /// <summary>
    /// Remembers which search index the current session used, for the log; global, like the
    /// logger that holds it.
    /// </summary>
    public interface ILoggingInformationCache : IGlobalService
    {
        void Add(string searchIndexName);
        string GetSearchIndexName();
        string GetSessionId();
    }
}
