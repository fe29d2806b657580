/*
 * Removes from a search response every hit the current user may not read. Each result's hits are
 * copied to a list, and each hit is passed to IAccessCheck. HTML hits get a page check and all
 * others get a file check. Any hit whose check throws is collected and then dropped. The response
 * object is changed in place and returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EPiServer.Core;
using GallaTix.Common;
using GallaTix.Domain;
using GallaTix.Extensions;

namespace GallaTix.EPiServer
{
    public class EPiServerAuthorizationFilter : IAuthorizeFilter, ILoggable
    {
        private readonly HttpContextBase _contextBase;
        private readonly IAccessCheck _accessCheck;

        /// <summary>
        /// Must be set before Filter runs, because Filter uses it without a null check.
        /// </summary>
        public IGallaTixLogger Logger { get; set; }

        public EPiServerAuthorizationFilter()
			: this(WebUtility.Context)
		{
		}

        public EPiServerAuthorizationFilter(HttpContextBase contextBase):this(contextBase,new EPiServerAccessCheck())
        {}

        /// <summary>
        /// Lets a different IAccessCheck be supplied; the public constructors use
        /// EPiServerAccessCheck.
        /// </summary>
        internal EPiServerAuthorizationFilter(HttpContextBase contextBase, IAccessCheck accessCheck)
        {
            _contextBase = contextBase;
            _accessCheck = accessCheck;
        }

        public SearchResponse Filter(SearchResponse inputSearchResponse)
        {
            Logger.Debug(string.Format("Number of results: {0}", inputSearchResponse.Results.Count));
            foreach (var searchResult in inputSearchResponse.Results)
            {
                Logger.Debug(string.Format("Filtering result: {0}", searchResult.Name));
                var hitsToRemove = new List<SearchHit>();
                // Reuses the hits when they are already a List; otherwise it materializes them so
                // the sequence is read only once.
                var hits = searchResult.Hits as List<SearchHit>?? searchResult.Hits.ToList();
                Logger.Debug(string.Format("Number of search hits: {0}", hits.Count));

                foreach (var searchHit in hits)
                {
                    try
                    {
                        Logger.Debug(string.Format("Processing hit: {0}", searchHit.OrdinalNumberInResult));
                        // Only FileFormatTypes.Html is treated as a page, and every other format,
                        // including unknown ones, is checked as a file.
                        switch (searchHit.FileFormat)
                        {
                            case FileFormatTypes.Html:
                                _accessCheck.CheckPageAccess(searchHit.Identifier, searchHit.SourceLink);
                                Logger.Debug(string.Format("Finished with CheckPageAccess for hit: {0}", searchHit.OrdinalNumberInResult));
                                break;
                            default:
                                _accessCheck.CheckFileAccess(searchHit.SourceLink);
                                Logger.Debug(string.Format("Finished with CheckFileAccess for hit: {0}", searchHit.OrdinalNumberInResult));
                                break;
                        }
                    }
                    catch (AccessDeniedException)
                    {

                        // Denied hits are collected rather than removed here, because the list is
                        // still being enumerated.
                        hitsToRemove.Add(searchHit);
                        Logger.Debug(string.Format("Added to denied list: hit {0}", searchHit.OrdinalNumberInResult));
                    }
                    catch (System.Exception ex)
                    {
                        // A hit whose rights cannot be checked is not shown.
                        hitsToRemove.Add(searchHit);
                        Logger.Exception(ex);
                    }
                }
                // Except is deferred and set-based, so the hits are filtered when the result is
                // next enumerated and duplicate hits collapse into one.
                searchResult.Hits = hits.Except(hitsToRemove);
                Logger.Debug(string.Format("Finished filtering result: {0}", searchResult.Name));
            }
            return inputSearchResponse;
        }
    }
}
