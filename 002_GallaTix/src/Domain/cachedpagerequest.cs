/*
 * A plain data holder for the inputs needed to fetch a cached page: the URL, the user's query and
 * UI language, the user token, the hit's position, the search page name, the search parameters and
 * the response id.
 */
using System.Collections.Generic;
using GallaTix.Domain.WebService;

namespace GallaTix.Domain
{
    public class CachedPageRequest
    {
        public string Url { get; set; }
        public string UserQuery { get; set; }
        public string UiLanguage { get; set; }
        public string UserToken { get; set; }
        public int OrdinalHitNumber { get; set; }
        public string SearchPageName { get; set; }
        public IEnumerable<SearchParameter> SearchParameters { get; set; }
        public int ResponseId { get; set; }
    }
}
