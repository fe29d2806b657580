/*
 * Fetches the statistics page address from the search service. The translator builds a request
 * from the UI culture's two-letter language, the web service answers, and the URL is unwrapped
 * from the response.
 */
using System.Threading;

namespace GallaTix.Extensions.Default
{
    /// <summary>
    /// Asks the search service for the URL of its statistics page, in the UI language.
    /// </summary>
    public class DefaultStatsProvider : IStatsUrlProvider, IGallaTixOverridable
    {
        private readonly IGallaTixWebService _webService;
        private readonly IGallaTixTranslator _translator;

        public DefaultStatsProvider(IGallaTixWebService webService, IGallaTixTranslator translator)
        {
            _webService = webService;
            _translator = translator;
        }

        public string FetchUrl()
        {
            // Example: under UI culture de-DE, the language passed is "de".
            var request = _translator.ToStatsRequest(Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
            var response = _webService.getStatsAccess(request);
            // A missing response or body yields null instead of throwing.
            return response == null || response.StatsAccessResponse == null ? null : response.StatsAccessResponse.url;
        }
    }
}
