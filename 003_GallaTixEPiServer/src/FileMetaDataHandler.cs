/*
 * Serves a small HTML page whose head carries meta tags that describe one hosted file. A request
 * first passes the crawler authenticator. The page head is then opened, and the file is located
 * from a query parameter that gives either a path or a full URL. The file is resolved through the
 * virtual path provider, its meta tags are written, and the document is closed. Configure
 * registers tag names with value functions through the inherited Add, and it reads PrintACL and
 * AddDocumentsCategoryMetaTag only at the moment it runs.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Web.Routing;
using System.Web;
using EPiServer.BaseLibrary;
using EPiServer.Web.Hosting;
using GallaTix.Common;
using GallaTix.Extensions;
using GallaTix.Extensions.Default.Internal;
using GallaTix.UI;

namespace GallaTix.EPiServer
{
    public class FileMetaDataHandler : DefaultMetaTagHandler<UnifiedFile>, IFileMetaDataHandler
    {
        private readonly ICrawlerAuthenticator _crawlerAuthenticator;

        public bool AddDocumentsCategoryMetaTag { get; set; }

        public FileMetaDataHandler(ICrawlerAuthenticator crawlerAuthenticator)
        {
            _crawlerAuthenticator = crawlerAuthenticator;
        }

        /// <summary>
        /// Access is checked before anything is written, so a 403 leaves an empty response. A 400
        /// or 404 from locating the file is thrown after the start tag is already written.
        /// </summary>
        public virtual void ProcessRequest(HttpContextBase context)
        {
            CheckHasAccess(context);
            GenerateStartTag(context);
            UnifiedFile file = GetFile(GetFileLocation(context));
            context.Response.Write(GenerateMetaTags(file));
            GenerateEndTag(context);
        }

        public override void Configure(UnifiedFile file)
        {
            DateFormat = "yyyy-MM-ddTHH:mm:sszzz";

            // Each summary entry with a non-null value becomes a tag named "EPI." plus its key, so
            // a key Author gives EPI.Author. Null values are dropped, so ToString never runs on
            // them.
            file.Summary.Dictionary
                .Cast<DictionaryEntry>()
                .ToList().Where(d => d.Value != null).ToList()
                .ForEach(d => Add("EPI." + d.Key.ToString(), f => d.Value.ToString()));
            
            Add("EPI.Revised", f => f.Changed.ToString(DateFormat));
            Add("EPI.Published", f => file.Created.ToString(DateFormat));
            Add("EPI.Title", f => file.Summary.Title);
            if (PrintACL)
                Add("EPI.ACL", f => Security.GetACL(f.Parent.ACL.ToRawACEArray()) );
            if (AddDocumentsCategoryMetaTag)
                Add("EPi.Category", f => "Documents");
        }

        private bool _printAcl = true;
        public bool PrintACL
        {
            get { return _printAcl;  }
            set { _printAcl = value; }
        }

        private static void GenerateEndTag(HttpContextBase context)
        {
            context.Response.Write("</head><body></body></html>");
        }

        private void GenerateStartTag(HttpContextBase context)
        {
            context.Response.ContentType = "text/html";
            context.Response.StatusCode = 200;
            context.Response.Write("<!DOCTYPE html><html><head>");
        }

        internal string GetFileLocation(HttpContextBase context)
        {
            string location = string.Empty;

            // Keys are lowercased before the comparison, and null keys from unnamed query items
            // stay null. When both parameters are present, the path form wins.
            if (context.Request.QueryString.AllKeys.ToList().ConvertAll(s => s == null ? null : s.ToLower()).Contains(UrlParameters.FileHandlerPath))
                location = GetRelativeUrlFromPath(context.Request.QueryString[UrlParameters.FileHandlerPath]);
            else if (context.Request.QueryString.AllKeys.ToList().ConvertAll(s => s == null ? null : s.ToLower()).Contains(UrlParameters.FileHandlerUrl))
                location = GetRelativeUrl(context.Request.QueryString[UrlParameters.FileHandlerUrl]);
            else
                throw new HttpException(400, string.Format("Query parameter '{0}' or '{1}' is missing", UrlParameters.FileHandlerPath, UrlParameters.FileHandlerUrl));

            // The query string has already decoded the value, so it reaches the provider lookup
            // unescaped.
            return location;
        }

        private string GetRelativeUrlFromPath(string path)
        {
            // A path without a leading slash gets one, so "docs/a.pdf" becomes "/docs/a.pdf".
            if (!path.StartsWith("/"))
                path = string.Format("/{0}", path);
            return path;
        }

        private string GetRelativeUrl(string url)
        {
            if (!url.StartsWith("http")) 
                url = "http://" + url;
            var uri = new Uri(url);
            return uri.LocalPath;
        }

        private void CheckHasAccess(HttpContextBase context)
        {
            if (!_crawlerAuthenticator.HasAccess(context))
                throw new HttpException(403, "Access denied by Crawler Authenticator.");
        }

        private UnifiedFile GetFile(string path)
        {
            UnifiedFile file = null;
            // The flag is set only around the lookup. The finally block clears it even if GetFile
            // throws, so it does not stay set in the shared context.
            Context.Current["VirtualPathHandler:BypassAccess"] = true;
            try
            {
                file = GenericHostingEnvironment.VirtualPathProvider.GetFile(path) as UnifiedFile;
            }
            finally
            {
                Context.Current["VirtualPathHandler:BypassAccess"] = null;
            }
            // A missing file, or a result that is not a UnifiedFile, becomes a 404.
            if (file == null)
                throw new HttpException(404, "File not found.");
            return file;
        }

        public static string Meta(string name, DateTime datetime)
        {
            // The "o" format gives the round-trip ISO 8601 form, and no extra attributes are
            // added.
            return Meta(name, datetime.ToString("o"), null);
        }

        public static string Meta(string name, string content, object htmlAttributes)
        {
            var result = new TagBuilder("meta");

            result.MergeAttribute("name", name);
            result.MergeAttribute("content", content);

            // Properties of the anonymous object become extra attributes, and null adds none.
            // MergeAttributes does not replace existing attributes here, so name and content keep
            // their values.
            result.MergeAttributes(new RouteValueDictionary(htmlAttributes));

            return result.ToString(TagRenderMode.SelfClosing);
        }

        /// <summary>
        /// The IHttpHandler entry point wraps the context so that the HttpContextBase overload does
        /// the work.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            var contextBase = new HttpContextWrapper(context);
            ProcessRequest(contextBase);
        }

        public bool IsReusable { get { return false; } }
        public string DateFormat
        {
            get { return _dateFormat;  }
            set { _dateFormat = value;  }
        }
        private string _dateFormat;
    }
}
