/*
 * Serves the thumbnail image stored with a cached page of a search hit. The page is looked up by
 * index name, hit URL, hit number, query and response id taken from the request.
 */
using System;
using System.Web;
using GallaTix.Common;
using GallaTix.Domain;
using GallaTix.Extensions;
using GallaTix.Extensions.Internal;
using GallaTix.SearchIndexes;

namespace GallaTix.UI
{
    public class ImageHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            HttpRequestBase request = WebUtility.Context.Request;
            string query = request["query"];
            string searchIndex = request["sn"];
            string hitUrl = request["hu"];
            // A missing or non-numeric ohn becomes 0. rid goes through Convert.ToInt32 instead,
            // which gives 0 for a missing value but throws for non-numeric text.
            int ordinalHitNumber = ParameterConv.GetInt(request["ohn"]);
            var responseId = Convert.ToInt32(request["rid"]);
            SearchIndex searchIndexObj = IoC.SearchIndexContainer(searchIndex).Resolve<SearchIndex>();
            string resultPageName = IoC.SearchIndexContainer(searchIndex).Resolve<GallaTixSearchIndexConfiguration>().SearchPageName;
            CachedPage cachedPage = searchIndexObj.GetCachedPage(hitUrl, ordinalHitNumber, query, responseId, resultPageName);
            
            var thumbnail = cachedPage.Thumbnail;
            // Without a thumbnail nothing is written, leaving an empty response.
            if (thumbnail != null)
            {
                WebUtility.Context.Response.ClearHeaders();
                WebUtility.Context.Response.AddHeader("Content-Type", thumbnail.MimeType);
                WebUtility.Context.Response.BinaryWrite(thumbnail.Data);
            }
        }

        public bool IsReusable
        {
            get { return false; }
        }
    }
}
