/*
 * Serves the metadata of one hosted file as a minimal HTML page whose head holds only meta tags.
 * Execute checks the crawler authenticator first, reads the file path from the query string, loads
 * the file through the virtual path provider and appends the tags produced by the base handler.
 * Configure registers those tag definitions from the file's summary dictionary, its dates and
 * title, and optionally its parent's ACL and a fixed category. Denied access gives 403, a missing
 * query parameter gives 400 and an unknown file gives 404, each raised as an HttpException before
 * any result is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Routing;
using EPiServer.BaseLibrary;
using EPiServer.Web.Hosting;
using GallaTix.Common;
using GallaTix.Extensions;
using GallaTix.Extensions.Default.Internal;
using GallaTix.UI;

namespace GallaTix.EPiServer
{
    public class EPiServerFileMetaDataCommand : DefaultMetaTagHandler<UnifiedFile>, IHttpHandlerCommand, IGallaTixOverridable
    {
        /// <summary>
        /// Decides per request whether the caller may read metadata; Execute consults it before
        /// touching the file.
        /// </summary>
        private readonly ICrawlerAuthenticator _crawlerAuthenticator;
        private string _dateFormat;
        public bool AddDocumentsCategoryMetaTag { get; set; }
        /// <summary>
        /// ACL output is on unless turned off through PrintACL.
        /// </summary>
        private bool _printAcl = true;

        public EPiServerFileMetaDataCommand(ICrawlerAuthenticator crawlerAuthenticator)
        {
            _crawlerAuthenticator = crawlerAuthenticator;
        }

        public override void Configure(UnifiedFile file)
        {
            // Configure resets the format on every call, so a value set through DateFormat
            // beforehand does not survive it.
            DateFormat = "yyyy-MM-ddTHH:mm:sszzz";

            // Every summary entry with a non-null value becomes a tag named "EPI." plus its key,
            // e.g. key "Author" gives "EPI.Author"; null values are skipped so ToString is never
            // called on them.
            file.Summary.Dictionary
                .Cast<DictionaryEntry>()
                .ToList()
                .Where(d => d.Value != null)
                .ToList()
                .ForEach(d => Add("EPI." + d.Key.ToString(), x => d.Value.ToString()));

            Add("EPI.Revised",
                x => x.Changed
                .ToString(DateFormat));

            Add("EPI.Published",
                x => file.Created
                .ToString(DateFormat));

            Add("EPI.Title",
                x => file.Summary.Title);

            // The ACL is read from the file's parent entry, not the file itself, and lists only
            // principals with read access.
            if(PrintACL)
            { Add("EPI.ACL",
                x => Security.GetACL(x.Parent.ACL.ToRawACEArray())); }

            if(AddDocumentsCategoryMetaTag)
            { Add("EPi.Category",
                x => "Documents"); }
        }

        public bool PrintACL
        {
            get { return _printAcl; }
            set { _printAcl = value; }
        }

        private void GenerateEndTag(StringBuilder builder)
        {
            builder.Append("</head>");
            builder.Append("<body></body>");
            builder.Append("</html>");
        }

        private void GenerateStartTag(StringBuilder builder)
        {
            builder.Append("<!DOCTYPE html>");
            builder.Append("<html>");
            builder.Append("<head>");
        }

        internal string GetFileLocation(HttpContextWrapper context)
        {
            var fileName = string.Empty;

            // Keys are lowercased before comparing, so "Path" or "PATH" also match; when several
            // are given, path wins over filename, and filename over url.
            if (context.Request.QueryString.AllKeys.ToList().ConvertAll(s => s == null ? null : s.ToLower()).Contains("path"))
            {
                fileName = GetRelativeUrlFromPath(context.Request.QueryString["path"]);                
            }
            else if (context.Request.QueryString.AllKeys.ToList().ConvertAll(s => s == null ? null : s.ToLower()).Contains("filename"))
            {
                fileName = GetRelativeUrlFromPath(context.Request.QueryString["filename"]);
            }
            else if (context.Request.QueryString.AllKeys.ToList().ConvertAll(s => s == null ? null : s.ToLower()).Contains("url"))
            {
                fileName = GetRelativeUrl(context.Request.QueryString["url"]);
            }
            else
            {
                throw new HttpException((int)HttpStatusCode.BadRequest, string.Format("Query parameter '{0}' or '{1}' is missing", "path", "url"));
            }

            // The query string has already decoded the chosen value.
            return fileName;
        }

        private string GetRelativeUrlFromPath(string path)
        {
            // Ensures a leading slash, e.g. "docs/a.pdf" becomes "/docs/a.pdf".
            if(!path.StartsWith("/"))
            {
                path = string.Format("/{0}", path);
            }

            return path;
        }

        private string GetRelativeUrl(string url)
        {
            if (!url.StartsWith("http"))
            {
                url = "http://" + url;
            }

            var uri = new Uri(url);

            return uri.LocalPath;
        }

        private void CheckHasAccess(CommandData context)
        {
            if (!_crawlerAuthenticator.HasAccess(context))
            {
                throw new HttpException(403, "Access denied by Crawler Authenticator.");
            }
        }

        private UnifiedFile GetFile(string path)
        {
            UnifiedFile file = null;
            
            // Lookups bypass access checks only while this flag is set; the finally block clears
            // it even if GetFile throws, so later work on the same context does not inherit it.
            Context.Current["VirtualPathHandler:BypassAccess"] = true;
            
            try
            {
                file = GenericHostingEnvironment.VirtualPathProvider.GetFile(path) as UnifiedFile;
            }
            finally
            {
                Context.Current["VirtualPathHandler:BypassAccess"] = null;
            }

            if (file == null)
            {
                // A path that resolves to nothing, or to something that is not a UnifiedFile, is
                // reported as 404.
                throw new HttpException((int)HttpStatusCode.NotFound, "File not found.");
            }

            return file;
        }

        public string Meta(string name, DateTime datetime)
        {
            // Uses the round-trip "o" format rather than DateFormat.
            return Meta(name, datetime.ToString("o"), null);
        }

        public string Meta(string name, string content, object htmlAttributes)
        {
            TagBuilder builder = new TagBuilder("meta");
            builder.MergeAttribute("name", name);
            builder.MergeAttribute("content", content);
            // Extra attributes come from the object's properties; merging does not replace
            // existing keys, so the name and content set above win.
            builder.MergeAttributes(new RouteValueDictionary(htmlAttributes));
            return builder.ToString(TagRenderMode.SelfClosing);
        }

        public string DateFormat
        {
            get { return _dateFormat; }
            set { _dateFormat = value; }
        }

        public HttpCommandResult Execute(CommandData commandData)
        {
            var builder = new StringBuilder();
            
            // Runs before anything is built, so a denied request never reads the query string or
            // the file.
            CheckHasAccess(commandData);
            
            GenerateStartTag(builder);

            UnifiedFile file = GetFile(GetFileLocation(commandData.Context));

            builder.Append(GenerateMetaTags(file));

            GenerateEndTag(builder);

            // The page is sent as text/html in UTF-8 without a byte order mark, with status 200.
            return new HttpCommandResult
            {
                StringData = builder.ToString(),
                ContentType = "text/html",
                ContentEncoding = new UTF8Encoding(false),
                StatusCode = HttpStatusCode.OK
            };
        }

        public bool CanExecuteCommand(CommandTypes command)
        {
            // Only the GetFileMetaInformation command is handled.
            return command == CommandTypes.GetFileMetaInformation;
        }
    }
}
