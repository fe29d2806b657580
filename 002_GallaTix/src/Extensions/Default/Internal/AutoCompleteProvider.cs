/*
 * Answers an autocomplete query for one language in three steps. The translator turns the query
 * into a request, the web service completes it, and the translator turns the service's response
 * into the string returned.
 */
using GallaTix.Configuration;
using GallaTix.Common;
using GallaTix.Extensions.Internal;

namespace GallaTix.Extensions.Default.Internal
{
    /// <summary>
    /// Default implementation of AutoComplete for autocompleting single search terms.
    /// </summary>
    public class AutoCompleteProvider : IAutoCompleteProvider, IGallaTixOverridable
    {
        internal readonly IGallaTixTranslator translator;
        internal readonly IGallaTixWebService webService;

        public AutoCompleteProvider(IGallaTixTranslator translator, IGallaTixWebService webService)
        {
            this.translator = translator;
            this.webService = webService;
        }

        /// <summary>
        /// The call is an explicit interface member, so it can only be reached through an
        /// IAutoCompleteProvider reference.
        /// </summary>
        string IAutoCompleteProvider.AutoComplete(string query, string language)
        {
            var request = translator.ToAutoCompleteRequest(query, language);
            var response = webService.doQueryCompletion(request);
            return translator.ToAutoCompleteResponse(response);
        }
    }
}
