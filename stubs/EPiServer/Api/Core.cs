// Stand-in for the CMS (a plain one that lets the integration run), not the real product.
// Pages, references and the page data factory. Pages live in memory (EPiServer.StandIn.CmsData);
// the factory reads them and raises the page events when CmsData publishes, deletes or moves one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.StandIn;

namespace EPiServer
{
    public delegate void PageEventHandler(object sender, PageEventArgs e);

    // Reads pages from the in-memory store and raises the page events.
    public class DataFactory : IContentRepository
    {
        static readonly DataFactory _instance = new DataFactory();
        public static DataFactory Instance => _instance;

        public event PageEventHandler PublishedPage;
        public event PageEventHandler DeletingPage;
        public event PageEventHandler MovingPage;
        public event PageEventHandler MovedPage;

        // The page; throws when there is no page with that ID.
        public PageData GetPage(PageReference pageLink)
        {
            var page = CmsData.Find(pageLink == null ? 0 : pageLink.ID);
            if (page == null) throw new KeyNotFoundException("There is no page with ID " + pageLink);
            return page;
        }

        // All pages below the page, at any depth (the recycle bin and its pages included).
        public IList<PageReference> GetDescendents(PageReference pageLink) => CmsData.Descendants(pageLink.ID).Select(p => p.PageLink).ToList();

        public T Get<T>(ContentReference contentLink) where T : IContent
        {
            return (T)(IContent)GetPage(contentLink.ToPageReference());
        }

        internal void OnPublishedPage(PageEventArgs e) => PublishedPage?.Invoke(this, e);
        internal void OnDeletingPage(PageEventArgs e) => DeletingPage?.Invoke(this, e);
        internal void OnMovingPage(PageEventArgs e) => MovingPage?.Invoke(this, e);
        internal void OnMovedPage(PageEventArgs e) => MovedPage?.Invoke(this, e);
    }

    // A URL in parts: an optional scheme and authority, the path and the query.
    public class UrlBuilder
    {
        readonly string _authority; // "http://host:port", or null for a relative URL

        public UrlBuilder(string url)
        {
            url = url ?? string.Empty;
            string query = string.Empty;
            int q = url.IndexOf('?');
            if (q >= 0) { query = url.Substring(q + 1); url = url.Substring(0, q); }
            if (url.Contains("://"))
            {
                var uri = new Uri(url);
                _authority = uri.GetLeftPart(UriPartial.Authority);
                Path = uri.AbsolutePath;
            }
            else Path = url;
            QueryCollection = HttpUtility.ParseQueryString(query);
        }

        public string Path { get; set; }
        public NameValueCollection QueryCollection { get; private set; }
        public string Query => QueryCollection.ToString();

        public Uri Uri
        {
            get { return new Uri(ToString(), _authority == null ? UriKind.Relative : UriKind.Absolute); }
        }

        public override string ToString()
        {
            string query = Query;
            return (_authority ?? string.Empty) + Path + (query.Length > 0 ? "?" + query : string.Empty);
        }
    }

    public static class UriSupport
    {
        // The path under the UI URL of the settings, e.g. "/cms/CMS/" + path.
        public static string ResolveUrlFromUIBySettings(string path)
        {
            var ui = Configuration.Settings.Instance.UIUrl;
            string root = ui.IsAbsoluteUri ? ui.AbsolutePath : ui.OriginalString;
            if (!root.EndsWith("/")) root += "/";
            return CmsData.ToAbsolutePath(root + (path ?? string.Empty).TrimStart('/'));
        }
    }
}

namespace EPiServer.Core
{
    public interface IContent
    {
        bool IsDeleted { get; }
    }

    public interface IContentRepository
    {
        T Get<T>(ContentReference contentLink) where T : IContent;
    }

    // A reference to content by ID, equal by ID.
    public class ContentReference
    {
        public ContentReference(int id) { ID = id; }
        public int ID { get; private set; }
        public PageReference ToPageReference() => this as PageReference ?? new PageReference(ID);
        public override bool Equals(object obj) { var o = obj as ContentReference; return o != null && o.ID == ID; }
        public override int GetHashCode() => ID;
        public override string ToString() => ID.ToString();
    }

    public class PageReference : ContentReference
    {
        public PageReference(int id) : base(id) { }
        public static readonly PageReference EmptyReference = new PageReference(0);
        public static PageReference RootPage => new PageReference(CmsData.RootId);
    }

    public class PageEventArgs : EventArgs
    {
        public PageEventArgs(PageReference pageLink, PageData page)
        {
            PageLink = pageLink;
            Page = page;
            Items = new Hashtable();
        }

        public PageReference PageLink { get; set; }
        public PageData Page { get; set; }
        // For a move, the new parent.
        public PageReference TargetLink { get; set; }
        // Values passed along with the event, e.g. "sourcePage" for a move.
        public IDictionary Items { get; private set; }
    }

    // A page of the site. Read the store's pages, do not change them.
    public class PageData : IContent
    {
        public PageData()
        {
            PageName = LinkURL = CreatedBy = string.Empty;
            LanguageBranch = "en";
            StopPublish = DateTime.MaxValue;
            ACL = new AccessControlList();
            Category = new CategoryList();
            Property = new PropertyDataCollection();
            PageLink = ParentLink = PageReference.EmptyReference;
        }

        public PageReference PageLink { get; set; }
        public PageReference ParentLink { get; set; }
        public string PageName { get; set; }
        public string LinkURL { get; set; }
        public string LanguageBranch { get; set; }
        public string CreatedBy { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime StartPublish { get; set; }
        public DateTime StopPublish { get; set; }
        public DateTime Changed { get; set; }
        public DateTime Saved { get; set; }
        public AccessControlList ACL { get; set; }
        public CategoryList Category { get; set; }
        public PropertyDataCollection Property { get; set; }
        internal string UrlSegment { get; set; }

        // The value of the named property, or null.
        public object this[string name]
        {
            get { var p = Property[name]; return p == null ? null : p.Value; }
        }

        internal PageData Copy()
        {
            var copy = (PageData)MemberwiseClone();
            copy.Property = new PropertyDataCollection();
            foreach (PropertyData p in Property) copy.Property.Add(p);
            return copy;
        }
    }

    public class PropertyData
    {
        public PropertyData(string name, object value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public object Value { get; private set; }
        public override string ToString() => Value == null ? string.Empty : Value.ToString();
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        readonly Dictionary<string, PropertyData> _items = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        // The named property, or null.
        public PropertyData this[string name]
        {
            get { PropertyData p; return name != null && _items.TryGetValue(name, out p) ? p : null; }
        }

        // Adds the property, or replaces the one with its name.
        public void Add(PropertyData property) { _items[property.Name] = property; }
        public IEnumerator<PropertyData> GetEnumerator() => _items.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // The IDs of a page's categories; ToString gives them comma-separated.
    public class CategoryList : IEnumerable<int>
    {
        readonly List<int> _ids;
        public CategoryList() : this(new int[0]) { }
        public CategoryList(IEnumerable<int> ids) { _ids = ids.ToList(); }
        public IEnumerator<int> GetEnumerator() => _ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => string.Join(",", _ids);
    }

    public class AccessDeniedException : Exception
    {
        public AccessDeniedException() : base("Access denied.") { }
    }
}
