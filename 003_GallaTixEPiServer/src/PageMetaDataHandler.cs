/*
 * Defines the meta tags written for a CMS page. The constructor names every tag "EPI." plus a
 * suffix and picks the page properties read for title, author, description, keywords and category;
 * all of these are settable afterwards. Configure then registers a value function per tag and adds
 * category tags from the built-in categories and/or a page property. It adds an ACL tag only when
 * PrintACL is on and the current user fits CrawlerUserName. Missing properties and unset dates
 * turn into empty strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;

using GallaTix.Extensions.Default.Internal;
using GallaTix.UI;

namespace GallaTix.EPiServer
{
    public class PageMetaDataHandler : DefaultMetaTagHandler<PageData>
    {
        public string TitleMetaTagName { get; set; }

        public string RevisedMetaTagName { get; set; }

        public string ModifiedMetaTagName { get; set; }

        public string PublishedMetaTagName { get; set; }

        public string IdMetaTagName { get; set; }

        public string AuthorMetaTagName { get; set; }

        public string LanguageMetaTagName { get; set; }

        public string CategoryMetaTagName { get; set; }

        public string ACLMetaTagName { get; set; }

        public string DescriptionTagName { get; set; }

        public string KeywordsTagName { get; set; }

        public string TitlePropertyName { get; set; }

        public string CategoryPropertyName { get; set; }

        public string DescriptionPropertyName { get; set; }

        public string KeywordsPropertyName { get; set; }

        public string AuthorPropertyName { get; set; }

        public bool UseDynamicPropertyForCategories { get; set; }

        public bool UseBuiltInEpiServerCategories { get; set; }

        public string DateFormat { get; set; }

        public bool IncludeParentInTitle { get; set; }

        public string CrawlerUserName { get; set; }

        public bool PrintACL { get; set; }

        public PageMetaDataHandler()
            : base()
        {
            string defaultFormat = "EPI.{0}";
            TitleMetaTagName = string.Format(defaultFormat, "Title");
            RevisedMetaTagName = string.Format(defaultFormat, "Revised");
            ModifiedMetaTagName = string.Format(defaultFormat, "Modified");
            PublishedMetaTagName = string.Format(defaultFormat, "Published");
            IdMetaTagName = string.Format(defaultFormat, "ID");
            AuthorMetaTagName = string.Format(defaultFormat, "Author");
            LanguageMetaTagName = string.Format(defaultFormat, "Language");
            CategoryMetaTagName = string.Format(defaultFormat, "Category");
            ACLMetaTagName = string.Format(defaultFormat, "ACL");
            DescriptionTagName = string.Format(defaultFormat, "Description");
            KeywordsTagName = string.Format(defaultFormat, "Keywords");
            TitlePropertyName = "Heading";
            CategoryPropertyName = "PageCategory";
            DateFormat = "yyyy-MM-ddTHH:mm:sszzz";
            AuthorPropertyName = "MetaAuthor";
            KeywordsPropertyName = "MetaKeywords";
            DescriptionPropertyName = "MetaDescription";
        }

        internal string GetTitle(PageData page)
        {
            try
            {
                string pageInfo = string.Empty;
                // A parent prefix is only considered when asked for and the page has a parent.
                if (IncludeParentInTitle && !page.ParentLink.Equals(PageReference.EmptyReference))
                {
                    var parentPage = DataFactory.Instance.GetPage(page.ParentLink);
                    // No prefix when the parent or the grandparent is the root page; e.g. a page
                    // under "News", which sits under a section below the root, gets "News: ".
                    if (!page.ParentLink.Equals(PageReference.RootPage) &&
                        !parentPage.ParentLink.Equals(PageReference.RootPage) &&
                        parentPage.PageName != string.Empty)
                    {
                        pageInfo = parentPage.PageName + ": ";
                    }
                }

                // The title property wins when it has a value; otherwise PageName is used, e.g.
                // "News: Heading text" or "News: Page name".
                if (TitlePropertyName != string.Empty && GetPropertyValue(TitlePropertyName, page) != string.Empty)
                {
                    return pageInfo + GetPropertyValue(TitlePropertyName, page);
                }

                return pageInfo + page.PageName;
            }
            catch
            {
                // Any failure, such as a parent that cannot be loaded, yields an empty title
                // rather than an exception.
                return string.Empty;
            }
        }

        private string GetPropertyValue(string propertyName, PageData pageData)
        {
            // A missing or null property reads as an empty string, so callers can compare against
            // string.Empty.
            if (pageData[propertyName] == null)
                return string.Empty;
            return pageData.Property[propertyName].ToString();
        }

        public override void Configure(PageData data)
        {
            Add(TitleMetaTagName, GetTitle);
            // DateTime.MinValue marks an unset date and gives an empty value instead of year one.
            Add(RevisedMetaTagName, x => (x.Changed != DateTime.MinValue) ? x.Changed.ToString(DateFormat) : string.Empty);
            Add(ModifiedMetaTagName, x => (x.Saved != DateTime.MinValue) ? x.Saved.ToString(DateFormat) : string.Empty);
            Add(PublishedMetaTagName, x => (x.StartPublish != DateTime.MinValue) ? x.StartPublish.ToString(DateFormat) : string.Empty);
            Add(IdMetaTagName, x => x.PageLink.ID.ToString());
            Add(AuthorMetaTagName, GetAuthor);
            Add(LanguageMetaTagName, x => x.LanguageBranch);
            Add(DescriptionTagName, GetDescription);
            Add(KeywordsTagName, x => GetPropertyValue(KeywordsPropertyName, x));
            // Category and ACL tags are decided once here from the settings and, for built-in
            // categories, from this page.
            GetCategoryData(data);
            GetAclData();
        }

        private string GetDescription(PageData pageData)
        {
            var description = GetPropertyValue(DescriptionPropertyName, pageData);

            // Falls back to the "MainIntro" property when the description property is empty or
            // missing.
            return string.IsNullOrEmpty(description) ? GetPropertyValue("MainIntro", pageData) : description;
            
        }

        private void GetAclData()
        {
            // Because && binds tighter than ||, the ACL tag is added when PrintACL is on and
            // either no crawler name is set or it equals the current principal's name.
            if (PrintACL && CrawlerUserName == PrincipalInfo.Current.Name || 
                  PrintACL && string.IsNullOrEmpty(CrawlerUserName))
            {
                // Lists the principals that hold read access on the page itself.
                Add(ACLMetaTagName, x => Security.GetACL(x.ACL.ToRawACEArray()));
            }
        }

        private void GetCategoryData(PageData data)
        {
            if (UseBuiltInEpiServerCategories)
            {
                // Built-in categories are computed now from this page and added as fixed tags, not
                // as functions.
                MetaTags.AddRange(GetBuiltInEpiserverCategories(data));
            }

            // Both category sources can be on together, giving several tags with the same name.
            if (UseDynamicPropertyForCategories
                && !string.IsNullOrEmpty(CategoryPropertyName))
            {
                Add(CategoryMetaTagName, x =>
                {
                    PropertyData property = x.Property[CategoryPropertyName];
                    return (property == null) ? string.Empty : property.ToString();
                });
            }
        }

        private string GetAuthor(PageData page)
        {
            // Uses the author property when it has a value, else the page's CreatedBy.
            return GetPropertyValue(AuthorPropertyName, page) != string.Empty
                       ? GetPropertyValue(AuthorPropertyName, page)
                       : page.CreatedBy;
        }

        internal IEnumerable<MetaTag<PageData>> GetBuiltInEpiserverCategories(PageData pageData)
        {
            string categories = pageData.Category.ToString();

            // A page with no categories gives an empty list.
            if (string.IsNullOrEmpty(categories))
                return new List<MetaTag<PageData>>();

            List<MetaTag<PageData>> tags = new List<MetaTag<PageData>>();

            foreach (int cat in pageData.Category)
            {
                Category c = Category.Find(cat);
                string parentCat = "";

                // A category below a non-root parent is prefixed with that parent, e.g. "Cars"
                // under "Products" gives "Products; Cars"; both parts are HTML-encoded.
                if (c.Parent.ID != Category.GetRoot().ID)
                {
                    parentCat = HttpUtility.HtmlEncode(c.Parent.LocalizedDescription) + "; ";
                }

                tags.Add(new MetaTag<PageData>(CategoryMetaTagName, string.Format("{0}{1}", parentCat, HttpUtility.HtmlEncode(c.LocalizedDescription))));
            }
            return tags.ToArray();
        }
    }
}
