/*
 * Carries one handler command's response and writes it to the ASP.NET response in Output: status,
 * type, encoding, a text or byte body, and an optional cache flag. Text bodies are gzip-compressed
 * when the client accepts gzip, while byte bodies are written as they are. The far-future cache
 * headers take their Last-Modified date from the file time of the assembly holding this class.
 */
using System;
using System.Net;
using System.Web;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Reflection;

namespace GallaTix.UI
{    
    public class HttpCommandResult
    {
        #region Properties

        public Encoding ContentEncoding { get; set; }
        
        public String ContentType;
        public String StringData;
        public Byte[] BinaryData;
        public HttpStatusCode? StatusCode;
        public Boolean SetFarFutureExpiresHeader;
        public Boolean ReturnNotModifiedSince;

        #endregion


        public void Output(HttpContextWrapper context)
        {
            // Status is set first so that a 304 still reaches the client, even though the method
            // returns before any headers or body are written.
            if (StatusCode.HasValue)
            {
                context.Response.StatusCode = (int)StatusCode;
            }

            // A 304 has no body, so nothing further is written.
            if (StatusCode == HttpStatusCode.NotModified)
            {
                return;
            }

            if (ContentEncoding != null)
                context.Response.ContentEncoding = ContentEncoding;

            if (!String.IsNullOrEmpty(ContentType))
                context.Response.ContentType = ContentType;

            if (SetFarFutureExpiresHeader)
            {
                // Expires is one year ahead and max-age is 30 days; the response is marked public
                // so shared caches may keep it.
                context.Response.Cache.SetExpires(DateTime.Now.AddYears(1));
                context.Response.Cache.SetCacheability(HttpCacheability.Public);
                context.Response.Cache.SetMaxAge(new TimeSpan(30, 0, 0, 0));
                context.Response.AddHeader("Last-Modified", GetLastModifiedAssembly().ToUniversalTime().ToString("R"));
            }


            // Text wins over bytes: when both are set, only StringData is written.
            if (!String.IsNullOrEmpty(StringData))
            {
                // Must run before Write so that the text passes through the gzip filter.
                GZipResponse(context.Request, context.Response);

                context.Response.Write(StringData);
            }
            else if (BinaryData != null && BinaryData.Length > 0)
            {
                context.Response.BinaryWrite(BinaryData);
            }
        }

        internal static DateTime GetLastModifiedAssembly()
        {
            var fileInfo = new FileInfo(Assembly.GetAssembly(typeof (HttpCommandResult)).Location);
            DateTime dt = fileInfo.LastWriteTime;
            // Milliseconds are dropped, leaving whole seconds, the precision an HTTP date can
            // carry.
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, 0);
        }
        
        private void GZipResponse(HttpRequestBase request, HttpResponseBase response)
        {
            var acceptedEncodings = request.ServerVariables["HTTP_ACCEPT_ENCODING"];

            // This is a substring check, so "gzip, deflate" matches; the new filter wraps whatever
            // filter the response already has.
            if (!String.IsNullOrEmpty(acceptedEncodings) &&
                Convert.ToString(request.ServerVariables["HTTP_ACCEPT_ENCODING"]).IndexOf("gzip") > -1)
            {
                response.AddHeader("Content-Encoding", "gzip");
                response.Filter = new GZipStream(response.Filter, CompressionMode.Compress);
            }
        }
    }
}
