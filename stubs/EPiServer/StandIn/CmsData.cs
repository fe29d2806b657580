// Stand-in for the CMS (a plain one that lets the integration run), not the real product.
// The host's in-memory store: pages, categories and files loaded from the data file, and the
// editing operations (publish, delete to the recycle bin, delete, move, save access rights) that
// raise the DataFactory events and ContentSecuritySaved. Tests call it directly.
//
// The data file's format: see cms-data.sample.xml beside the project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using System.Xml.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.Web.Hosting;

namespace EPiServer.StandIn;

public static class CmsData
{
    public const int RootId = 1;
    public const int RecycleBinId = 2;
    static readonly object _lock = new object();
    static readonly Dictionary<int, PageData> _pages = new Dictionary<int, PageData>();
    static readonly Dictionary<string, UnifiedFile> _files = new Dictionary<string, UnifiedFile>(StringComparer.OrdinalIgnoreCase);

    static CmsData() { LoadXml("<cms/>"); }

    // The page template (appSettings "EPiServer:PageTemplate", default ~/Templates/Page.aspx); a page's LinkURL is it with ?id=N.
    public static string TemplatePath => CmsHost.Setting("EPiServer:PageTemplate", "~/Templates/Page.aspx");

    // ---- loading

    public static void LoadFile(string path) { LoadXml(File.ReadAllText(path)); }

    // Replaces all pages, categories and files with those of the XML (the format above).
    public static void LoadXml(string xml)
    {
        var doc = XDocument.Parse(xml).Root;
        lock (_lock)
        {
            _pages.Clear();
            _files.Clear();
            lock (Category.All)
            {
                Category.All.Clear();
                var root = new Category(Category.RootId, "Root", "Root", null);
                Category.All[root.ID] = root;
                foreach (var c in Elements(doc, "categories", "category")) AddCategory(c, root);
            }

            var pagesElement = doc.Element("pages");
            var now = DateTime.Now;
            var rootPage = new PageData { PageLink = new PageReference(RootId), PageName = "Root", UrlSegment = "", StartPublish = now, Saved = now, Changed = now };
            rootPage.ACL = ReadAcl(pagesElement, "Everyone:Read;Administrators:FullAccess");
            _pages[RootId] = rootPage;
            _pages[RecycleBinId] = new PageData
            {
                PageLink = new PageReference(RecycleBinId), ParentLink = rootPage.PageLink, PageName = "Recycle Bin", UrlSegment = "",
                StartPublish = now, Saved = now, Changed = now, ACL = ParseAcl("Administrators:FullAccess")
            };
            if (pagesElement != null)
                foreach (var p in pagesElement.Elements("page")) AddPage(p, rootPage);

            foreach (var d in Elements(doc, "files", "directory"))
            {
                string dirPath = "/" + ((string)d.Attribute("path") ?? "").Trim('/') + "/";
                var dir = new UnifiedDirectory(dirPath.Replace("//", "/"), ReadAcl(d, "Everyone:Read"));
                foreach (var f in d.Elements("file"))
                {
                    var file = new UnifiedFile(dir.VirtualPath + (string)f.Attribute("name"), dir);
                    file.Created = Date(f, "created", now);
                    file.Changed = Date(f, "changed", file.Created);
                    file.Summary.Title = (string)f.Attribute("title") ?? (string)f.Attribute("name");
                    foreach (var s in f.Elements("summary")) file.Summary.Dictionary[(string)s.Attribute("name")] = s.Value;
                    file.Content = (string)f.Element("content") ?? string.Empty;
                    _files[file.VirtualPath] = file;
                }
            }
        }
    }

    static IEnumerable<XElement> Elements(XElement doc, string list, string item)
    {
        var e = doc.Element(list);
        return e == null ? Enumerable.Empty<XElement>() : e.Elements(item);
    }

    static void AddCategory(XElement e, Category parent)
    {
        var c = new Category((int)e.Attribute("id"), (string)e.Attribute("name"), (string)e.Attribute("description"), parent);
        Category.All[c.ID] = c;
        foreach (var child in e.Elements("category")) AddCategory(child, c);
    }

    static void AddPage(XElement e, PageData parent)
    {
        var now = DateTime.Now;
        int id = (int)e.Attribute("id");
        var page = new PageData
        {
            PageLink = new PageReference(id),
            ParentLink = parent.PageLink,
            PageName = (string)e.Attribute("name") ?? string.Empty,
            CreatedBy = (string)e.Attribute("createdBy") ?? string.Empty,
            LanguageBranch = (string)e.Attribute("language") ?? "en",
            LinkURL = LinkUrl(id),
            IsDeleted = parent.IsDeleted,
            ACL = e.Element("acl") != null ? ReadAcl(e, null) : new AccessControlList(parent.ACL.ToRawACEArray()),
            Category = new CategoryList(((string)e.Attribute("categories") ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse)),
        };
        page.UrlSegment = (string)e.Attribute("urlSegment") ?? UniqueSegment(parent.PageLink.ID, page.PageName, id);
        page.Saved = Date(e, "saved", Date(e, "created", now));
        page.Changed = Date(e, "changed", page.Saved);
        page.StartPublish = Date(e, "startPublish", Date(e, "created", page.Saved));
        page.StopPublish = Date(e, "stopPublish", DateTime.MaxValue);
        foreach (var p in e.Elements("property")) page.Property.Add(new PropertyData((string)p.Attribute("name"), p.Value));
        _pages[id] = page;
        foreach (var child in e.Elements("page")) AddPage(child, page);
    }

    static DateTime Date(XElement e, string name, DateTime fallback)
    {
        var a = e.Attribute(name);
        return a == null ? fallback : XmlConvert.ToDateTime(a.Value, XmlDateTimeSerializationMode.Local);
    }

    static AccessControlList ReadAcl(XElement e, string fallback)
    {
        var acl = e == null ? null : e.Element("acl");
        if (acl == null) return ParseAcl(fallback);
        return new AccessControlList(acl.Elements("ace").Select(a => new RawACE((string)a.Attribute("name"), ParseAccess((string)a.Attribute("access")))));
    }

    // "Everyone:Read;WebEditors:Read,Edit,Publish" into an access list.
    public static AccessControlList ParseAcl(string acl) => new AccessControlList((acl ?? "").Split(';', '\n')
        .Where(s => s.Trim().Length > 0).Select(s => s.Split(new[] { ':' }, 2)).Select(p => new RawACE(p[0].Trim(), ParseAccess(p.Length > 1 ? p[1] : "Read"))));

    static AccessLevel ParseAccess(string s) => (AccessLevel)Enum.Parse(typeof(AccessLevel), (s ?? "Read").Replace('|', ',').Replace('+', ','), true);

    // ---- reading

    // The page with the ID, or null.
    public static PageData Find(int id) { lock (_lock) { PageData p; return _pages.TryGetValue(id, out p) ? p : null; } }

    public static List<PageData> Pages() { lock (_lock) return _pages.Values.OrderBy(p => p.PageLink.ID).ToList(); }

    public static List<PageData> Children(int id) { lock (_lock) return _pages.Values.Where(p => p.ParentLink.ID == id && p.PageLink.ID != id).OrderBy(p => p.PageLink.ID).ToList(); }

    // The pages below the page, at any depth, parents before children.
    public static List<PageData> Descendants(int id)
    {
        var result = new List<PageData>();
        foreach (var child in Children(id)) { result.Add(child); result.AddRange(Descendants(child.PageLink.ID)); }
        return result;
    }

    // The page of the current request's "id" (for the page template), or null.
    public static PageData CurrentPage
    {
        get
        {
            int id;
            var context = HttpContext.Current;
            return context != null && int.TryParse(context.Request.QueryString["id"], out id) ? Find(id) : null;
        }
    }

    // The page's friendly path in the site, e.g. "/about-us/team/"; null for the root, the recycle bin and pages in it.
    public static string FriendlyPath(PageData page)
    {
        var segments = new List<string>();
        for (var p = page; p != null && p.PageLink.ID != RootId; p = Find(p.ParentLink.ID))
        {
            if (p.PageLink.ID == RecycleBinId) return null;
            segments.Insert(0, p.UrlSegment);
        }
        return page == null || segments.Count == 0 ? null : "/" + string.Join("/", segments) + "/";
    }

    // The page whose friendly path (in the site, without the application path) this is, or null.
    public static PageData FindByFriendlyPath(string path)
    {
        var segments = (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        PageData page = null;
        int parent = RootId;
        foreach (var segment in segments)
        {
            page = Children(parent).FirstOrDefault(p => p.PageLink.ID != RecycleBinId && string.Equals(p.UrlSegment, HttpUtility.UrlDecode(segment), StringComparison.OrdinalIgnoreCase));
            if (page == null) return null;
            parent = page.PageLink.ID;
        }
        return page;
    }

    public static List<UnifiedFile> Files() { lock (_lock) return _files.Values.ToList(); }

    // The file at the path ("/Documents/a.txt", "~/Documents/a.txt" or with the application path), or null.
    public static UnifiedFile FindFile(string path)
    {
        lock (_lock) { UnifiedFile f; return path != null && _files.TryGetValue(ToAppRelative(path), out f) ? f : null; }
    }

    // ---- editing: each raises the events a real CMS raises

    // Publishes the page with a new name and/or MainBody text (null keeps it) and publish window; raises PublishedPage.
    public static PageData Publish(int id, string name, string text, DateTime? startPublish = null, DateTime? stopPublish = null)
    {
        PageData page;
        lock (_lock)
        {
            page = Editable(id).Copy();
            if (name != null) page.PageName = name;
            if (text != null) page.Property.Add(new PropertyData("MainBody", text));
            page.Changed = page.Saved = DateTime.Now;
            if (startPublish.HasValue) page.StartPublish = startPublish.Value;
            if (stopPublish.HasValue) page.StopPublish = stopPublish.Value;
            _pages[id] = page;
        }
        DataFactory.Instance.OnPublishedPage(new PageEventArgs(page.PageLink, page));
        return page;
    }

    // Creates and publishes a page under the parent (it copies the parent's access list); raises PublishedPage.
    public static PageData Create(int parentId, string name, string text, DateTime? startPublish = null, DateTime? stopPublish = null)
    {
        int id;
        lock (_lock)
        {
            var parent = Find(parentId);
            if (parent == null || parentId == RecycleBinId) throw new ArgumentException("No page " + parentId + " to create a page under.");
            id = _pages.Keys.Max() + 1;
            var now = DateTime.Now;
            _pages[id] = new PageData
            {
                PageLink = new PageReference(id), ParentLink = parent.PageLink, PageName = name ?? "", LinkURL = LinkUrl(id),
                UrlSegment = UniqueSegment(parentId, name, id), CreatedBy = PrincipalInfo.Current.Name, IsDeleted = parent.IsDeleted,
                ACL = new AccessControlList(parent.ACL.ToRawACEArray()), StartPublish = now, Saved = now, Changed = now,
            };
        }
        return Publish(id, null, text ?? "", startPublish, stopPublish);
    }

    // Deletes the page the way editors do: moves it (and its children) to the recycle bin, where it is IsDeleted.
    public static void MoveToRecycleBin(int id) { Move(id, RecycleBinId); }

    // Moves the page under the target; raises MovingPage, then MovedPage with the same args:
    // PageLink, TargetLink, Page (before the move, then after it) and Items["sourcePage"], the page before the move.
    public static void Move(int id, int targetId)
    {
        PageData source;
        lock (_lock)
        {
            source = Editable(id);
            if (Find(targetId) == null || targetId == id || Descendants(id).Any(p => p.PageLink.ID == targetId))
                throw new ArgumentException("Page " + id + " cannot be moved under " + targetId + ".");
        }
        var e = new PageEventArgs(source.PageLink, source) { TargetLink = new PageReference(targetId) };
        e.Items["sourcePage"] = source;
        DataFactory.Instance.OnMovingPage(e);
        lock (_lock)
        {
            var moved = Find(id).Copy();
            moved.ParentLink = new PageReference(targetId);
            _pages[id] = moved;
            bool deleted = FriendlyPath(moved) == null;
            foreach (var p in new[] { moved }.Concat(Descendants(id)).Where(p => p.IsDeleted != deleted).ToList())
            {
                var copy = p.Copy();
                copy.IsDeleted = deleted;
                _pages[copy.PageLink.ID] = copy;
            }
            e.Page = _pages[id];
        }
        DataFactory.Instance.OnMovedPage(e);
    }

    // Deletes the page and its children for good (e.g. from the recycle bin); raises DeletingPage first.
    public static void Delete(int id)
    {
        var page = Editable(id);
        DataFactory.Instance.OnDeletingPage(new PageEventArgs(page.PageLink, page));
        lock (_lock)
        {
            foreach (var p in Descendants(id)) _pages.Remove(p.PageLink.ID);
            _pages.Remove(id);
        }
    }

    // Saves the page's access rights ("Everyone:Read;WebEditors:Read,Edit"); raises ContentSecuritySaved.
    public static void SaveAcl(int id, string acl)
    {
        PageData page;
        lock (_lock)
        {
            page = Editable(id).Copy();
            page.ACL = ParseAcl(acl);
            _pages[id] = page;
        }
        CmsSecurityRepository.Instance.OnSaved(new ContentSecurityEventArg(page.PageLink));
    }

    static PageData Editable(int id)
    {
        var page = Find(id);
        if (page == null || id == RootId || id == RecycleBinId) throw new ArgumentException("No page " + id + " to change.");
        return page;
    }

    static string UniqueSegment(int parentId, string name, int id)
    {
        string slug = Regex.Replace((name ?? "").ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
        if (slug.Length == 0) slug = "page-" + id;
        string segment = slug;
        for (int n = 2; Children(parentId).Any(p => p.PageLink.ID != id && p.UrlSegment == segment); n++) segment = slug + "-" + n;
        return segment;
    }

    // ---- paths

    static string LinkUrl(int id) => ToAbsolutePath(TemplatePath) + "?id=" + id.ToString(CultureInfo.InvariantCulture);

    // "~/x" to "/app/x" (or "/x" outside a web application); other paths unchanged.
    public static string ToAbsolutePath(string path)
    {
        if (path == null || !path.StartsWith("~")) return path;
        return HostingEnvironment.IsHosted ? VirtualPathUtility.ToAbsolute(path) : path.Substring(1);
    }

    // "/app/x" or "~/x" to "/x", the path in the site.
    public static string ToAppRelative(string path)
    {
        if (string.IsNullOrEmpty(path)) return "/";
        if (path.StartsWith("~")) return path.Substring(1);
        string app = HostingEnvironment.IsHosted ? HttpRuntime.AppDomainAppVirtualPath : "/";
        if (app != null && app != "/" && path.StartsWith(app + "/", StringComparison.OrdinalIgnoreCase)) return path.Substring(app.Length);
        return path;
    }

    internal static bool IsTemplatePath(string path) => string.Equals(ToAppRelative(path), ToAppRelative(TemplatePath), StringComparison.OrdinalIgnoreCase);
}

// The CMS's content security repository: CmsData.SaveAcl raises its ContentSecuritySaved.
public class CmsSecurityRepository : IContentSecurityRepository
{
    public static readonly CmsSecurityRepository Instance = new CmsSecurityRepository();
    public event EventHandler<ContentSecurityEventArg> ContentSecuritySaved;
    internal void OnSaved(ContentSecurityEventArg e) => ContentSecuritySaved?.Invoke(this, e);
}

// The CMS's file system (GenericHostingEnvironment.VirtualPathProvider): the data file's files.
public class CmsFileProvider : VirtualPathProvider
{
    public static readonly CmsFileProvider Instance = new CmsFileProvider();
    internal const string BypassAccessKey = "VirtualPathHandler:BypassAccess";

    public override bool FileExists(string virtualPath) => CmsData.FindFile(virtualPath) != null || base.FileExists(virtualPath);

    // The file; throws AccessDeniedException when the current user may not read it, unless
    // BaseLibrary.Context.Current["VirtualPathHandler:BypassAccess"] is true.
    public override VirtualFile GetFile(string virtualPath)
    {
        var file = CmsData.FindFile(virtualPath);
        if (file == null) return base.GetFile(virtualPath);
        if (!true.Equals(BaseLibrary.Context.Current[BypassAccessKey]) && !file.QueryDistinctAccess(AccessLevel.Read))
            throw new AccessDeniedException();
        return file;
    }
}
