/*
 * Fetches a cached copy of a search hit's page. The public Fetch packs its arguments into a
 * request with three fixed search parameters. The private Fetch then validates, translates, calls
 * the web service and translates the reply.
 */
using System.Collections.Generic;
using GallaTix.Domain;
using GallaTix.Domain.WebService;
using GallaTix.Extensions.Internal;

namespace GallaTix.Extensions.Default.Internal
{
    public class PageCacheProvider : IPageCacheProvider, IGallaTixOverridable
    {
        // empty protected constructor for those of us who want to inherit from this
        // class, and so the constructor injection of the parameters are required
        protected PageCacheProvider()
        {
        }
        /// <summary>
        /// The private Fetch needs all three services; the protected constructor leaves them null.
        /// </summary>
        public PageCacheProvider(IGallaTixWebService webService, IGallaTixTranslator translator, IGallaTixValidator validator)
        {
            this.webService = webService;
            this.translator = translator;
            this.validator = validator;
        }

        public CachedPage Fetch(string url, int ordinalhitNumber, string userquery, int responseId, string searchPageName)
        {
            // ResponseId and OrdinalHitNumber are passed through unchanged. searchPageName is used
            // both as a request field and as a search parameter.
            return Fetch(new CachedPageRequest
            {
                Url = url,
                UserQuery = userquery,
                OrdinalHitNumber = ordinalhitNumber,
                SearchPageName = searchPageName,
                ResponseId = responseId,
                SearchParameters = BuildParameters(searchPageName, url)
            });
        }

        private CachedPage Fetch(CachedPageRequest cachedPageRequest)
        {
            validator.Validate(cachedPageRequest);

            getCachedPageRequest request = translator.ToCachedPageRequest(cachedPageRequest);
            // The translated request is wrapped in getCachedPageRequest1 before the call.
            getCachedPageResponse response = webService.getCachedPage(new getCachedPageRequest1(request));
            return translator.ToCachedPageResponse(response);
        }

        private IEnumerable<SearchParameter> BuildParameters(string searchPageName, string url)
        {
            // The parameters are SearchPageName, then target set to "_top", then baseUrl set to
            // the hit url.
            const string target = "_top";
            const string baseUrl = "baseUrl";

            SearchParameter searchPageNameParameter = new SearchParameter {key = "SearchPageName", value = searchPageName};
            
            return new List<SearchParameter>{searchPageNameParameter, new SearchParameter{key = "target",value = target}, new SearchParameter{key= baseUrl, value = url}
            };
        }

        private readonly IGallaTixTranslator translator;
        private readonly IGallaTixValidator validator;
        private readonly IGallaTixWebService webService;
    }
}
