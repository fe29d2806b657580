// Stand-in for the CMS (a plain one that lets the integration run), not the real product.
// Friendly URLs, the file system of the CMS (files from the data file), the per-request context
// and the site settings (appSettings "EPiServer:SiteUrl" and "EPiServer:UIUrl").
// The type Global is in EPiServer.Web because EPiServer.Global is a namespace.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.StandIn;

namespace EPiServer.Web
{
    // Turns a page's internal URL (the page template with ?id=N, e.g. "/Templates/Page.aspx?id=5")
    // into its friendly URL (the URL segments of the page and its parents, e.g. "/about-us/team/")
    // and back.
    public class UrlRewriteProvider
    {
        // Friendly URLs have no extension; they end with "/".
        public string FriendlyUrlExtension => string.Empty;

        // Rewrites the URL in place when it is the internal URL of a page that is not in the
        // recycle bin; the page is internalObject (a PageReference) or the URL's id.
        public virtual bool ConvertToExternal(UrlBuilder url, object internalObject, Encoding toEncoding)
        {
            if (!CmsData.IsTemplatePath(url.Path)) return false;
            int id;
            var reference = internalObject as ContentReference;
            if (reference != null) id = reference.ID;
            else if (!int.TryParse(url.QueryCollection["id"], out id)) return false;
            string friendly = CmsData.FriendlyPath(CmsData.Find(id));
            if (friendly == null) return false;
            url.Path = CmsData.ToAbsolutePath("~" + friendly);
            url.QueryCollection.Remove("id");
            return true;
        }

        // True when the URL is a page's: a friendly URL (rewritten in place to the internal one) or
        // the internal URL of an existing page. False for anything else, e.g. a physical page.
        public virtual bool ConvertToInternal(UrlBuilder url, out object internalObject)
        {
            internalObject = null;
            PageData page;
            if (CmsData.IsTemplatePath(url.Path))
            {
                int id;
                page = int.TryParse(url.QueryCollection["id"], out id) ? CmsData.Find(id) : null;
            }
            else
            {
                page = CmsData.FindByFriendlyPath(CmsData.ToAppRelative(url.Path));
                if (page == null) return false;
                url.Path = CmsData.ToAbsolutePath(CmsData.TemplatePath);
                url.QueryCollection["id"] = page.PageLink.ID.ToString();
            }
            if (page == null) return false;
            internalObject = page.PageLink;
            return true;
        }
    }

    public static class Global
    {
        static UrlRewriteProvider _provider = new UrlRewriteProvider();
        public static UrlRewriteProvider UrlRewriteProvider { get { return _provider; } set { _provider = value; } }
    }
}

namespace EPiServer.Global
{
    public static class UrlRewriteProvider
    {
        // The site's provider's ConvertToInternal.
        public static bool ConvertToInternal(UrlBuilder url)
        {
            object internalObject;
            return global::EPiServer.Web.Global.UrlRewriteProvider.ConvertToInternal(url, out internalObject);
        }
    }
}

namespace EPiServer.Web.Hosting
{
    public static class GenericHostingEnvironment
    {
        // The CMS's file system: the files of the data file.
        public static VirtualPathProvider VirtualPathProvider => CmsFileProvider.Instance;
    }

    public class UnifiedFile : VirtualFile
    {
        internal UnifiedFile(string virtualPath, UnifiedDirectory parent) : base(virtualPath)
        {
            Parent = parent;
            Summary = new UnifiedSummary();
            Content = string.Empty;
        }

        public UnifiedSummary Summary { get; private set; }
        public DateTime Changed { get; internal set; }
        public DateTime Created { get; internal set; }
        public UnifiedDirectory Parent { get; private set; }
        internal string Content { get; set; }

        // A file has the access list of its directory.
        public bool QueryDistinctAccess(AccessLevel access) => Parent.ACL.QueryDistinctAccess(access);

        public override Stream Open() => new MemoryStream(Encoding.UTF8.GetBytes(Content));
    }

    public class UnifiedSummary
    {
        public UnifiedSummary() { Dictionary = new Hashtable(); }
        // The file's summary fields by name, e.g. "Author".
        public IDictionary Dictionary { get; private set; }
        public string Title { get; set; }
    }

    public class UnifiedDirectory : VirtualDirectory
    {
        internal UnifiedDirectory(string virtualPath, AccessControlList acl) : base(virtualPath) { ACL = acl; }

        public AccessControlList ACL { get; internal set; }

        public override IEnumerable Files => CmsData.Files().Where(f => f.Parent == this).ToList();
        public override IEnumerable Directories => new UnifiedDirectory[0];
        public override IEnumerable Children => Files;
    }
}

namespace EPiServer.BaseLibrary
{
    // A bag of values for the current request (or the current thread outside a request).
    public class Context
    {
        static readonly Context _current = new Context();
        [ThreadStatic] static Hashtable _threadItems;
        const string Prefix = "EPiServer.BaseLibrary.Context:";

        public static Context Current => _current;

        public object this[string key]
        {
            get
            {
                var http = HttpContext.Current;
                if (http != null) return http.Items[Prefix + key];
                return _threadItems == null ? null : _threadItems[key];
            }
            set
            {
                var http = HttpContext.Current;
                IDictionary items = http != null ? http.Items : (_threadItems ?? (_threadItems = new Hashtable()));
                object name = http != null ? Prefix + key : key;
                if (value == null) items.Remove(name); else items[name] = value;
            }
        }
    }
}

namespace EPiServer.Configuration
{
    public class Settings
    {
        static Settings _instance;

        Settings()
        {
            SiteUrl = new Uri(CmsHost.Setting("EPiServer:SiteUrl", "http://localhost/"));
            string ui = CmsHost.Setting("EPiServer:UIUrl", "~/cms/CMS/");
            UIUrl = new Uri(ui, ui.Contains("://") ? UriKind.Absolute : UriKind.Relative);
        }

        // Read from appSettings once.
        public static Settings Instance => _instance ?? (_instance = new Settings());

        // appSettings "EPiServer:SiteUrl", default http://localhost/.
        public Uri SiteUrl { get; private set; }
        // appSettings "EPiServer:UIUrl", default ~/cms/CMS/ (relative; ToString gives it back).
        public Uri UIUrl { get; private set; }
    }
}
